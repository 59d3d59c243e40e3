/*
 * Copies every content header from one collection to another, adding each name and its values
 * without header validation.
 */
using System.Net.Http.Headers;

namespace Cyvator.qdex.Core.Extensions.Net.Http
{
    static class HttpHeaderExtensions
    {
        public static void CopyTo(this HttpContentHeaders fromHeaders, HttpContentHeaders toHeaders)
        {
            foreach (var header in fromHeaders)
            {
                toHeaders.TryAddWithoutValidation(header.Key, header.Value);
            }
        }
    }
}

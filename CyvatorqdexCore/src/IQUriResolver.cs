/*
 * Declares opening a stream for a URI given either as a Uri or as a string.
 */
using System;
using System.IO;

namespace Cyvator.qdex.Core
{
    public interface IQUriResolver
    {
        Stream GetStream(Uri uri);

        Stream GetStream(string uri);
    }
}

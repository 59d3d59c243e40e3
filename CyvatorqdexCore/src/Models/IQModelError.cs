/*
 * Declares a single OnError event that carries a String argument.
 */
using System;

namespace Cyvator.qdex.Core.Models
{
    public interface IQModelError
    {
        event Action<String> OnError;
    }
}

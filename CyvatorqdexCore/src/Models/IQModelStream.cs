/*
 * Model that pairs a settable Uri with a read-only QOldStream.
 */
using System;

using Cyvator.qdex.Core.Communications;

namespace Cyvator.qdex.Core.Models
{
    public interface IQModelStream : IQModel
    {
        Uri Uri { get; set; }
        QOldStream Stream { get; }
    }
}

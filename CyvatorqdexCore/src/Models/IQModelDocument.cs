using Cyvator.qdex.Core.Scripting;
using System;

namespace Cyvator.qdex.Core.Models
{
    /// <summary>
    /// Instances of this interface are immediately underneath the <see cref="IQDX"/> instance and represent visual elements.
    /// </summary>
    public interface IQModelDocument : IQModelGroup, IQScriptScope
    {
        /// <summary>
        /// Source the document was loaded from, the URI part of ReferenceString.
        /// </summary>
        string Uri { get; }

        IQModelMetadata Metadata { get; }

        event Action OnDocumentOpened;

        event Action OnDocumentClosed;

        /// <summary>
        /// Lets the host raise the opened and closed events, since an event can only be invoked by
        /// its declaring type.
        /// </summary>
        void FireOnDocumentOpened();

        void FireOnDocumentClosed();
    }
}

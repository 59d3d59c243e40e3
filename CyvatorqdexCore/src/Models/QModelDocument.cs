/*
 * Root document model: a group that also carries its source URI, its metadata, and open and close
 * notifications that the Fire methods raise on demand.
 */
using System;

namespace Cyvator.qdex.Core.Models
{
    /// <summary>
    /// Defines a QML document
    /// </summary>
    public class QModelDocument : QModelGroup, IQModelDocument
    {
        public event Action OnDocumentOpened;
        public event Action OnDocumentClosed;

        public string Uri { get; internal set; }

        public IQModelMetadata Metadata { get; internal set; }

        public QModelDocument(String uri = "")
        {
            Uri = uri;
        }

        public override string ReferenceString
        {
            get
            {
                // When no title is set, this falls back to the name-based string; Metadata itself
                // must be assigned before this getter runs.
                if (Metadata.Title == null)
                    return base.ReferenceString;
                return Metadata.Title.Text;
            }
        }

        public void FireOnDocumentOpened()
        {
            // The event is raised only when a handler is attached.
            if (OnDocumentOpened != null)
                OnDocumentOpened();
        }

        public void FireOnDocumentClosed()
        {
            if (OnDocumentClosed != null)
                OnDocumentClosed();
        }
    }
}

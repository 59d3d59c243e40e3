/*
 * Event data for repository document notifications; it carries no values.
 */
using System;

namespace Cyvator.qdex.Core.Library
{
    public class QRepositoryDocumentsEventArgs : EventArgs
    {
        public QRepositoryDocumentsEventArgs()
        {
        }
    }
}

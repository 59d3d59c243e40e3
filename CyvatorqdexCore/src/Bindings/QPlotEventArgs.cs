using System;

namespace Cyvator.qdex.Core.Bindings
{
    /// <summary>
    /// Carries no data; only the event occurrence matters.
    /// </summary>
    public class QPlotEventArgs : EventArgs
    {
        public QPlotEventArgs()
        {
        }
    }
}

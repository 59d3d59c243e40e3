/*
 * Event data for alerts; it carries nothing beyond the base EventArgs.
 */
using System;

namespace Cyvator.qdex.Core
{
    public class QAlertEventArgs : EventArgs
    {
        public QAlertEventArgs() : base()
        {
        }
    }
}

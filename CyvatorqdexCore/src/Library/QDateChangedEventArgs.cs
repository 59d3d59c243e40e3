/*
 * Carries the previous and new date of a change; either may be null, and both stay settable after
 * construction.
 */
using System;

namespace Cyvator.qdex.Core.Library
{
    public class QDateChangedEventArgs
    {
        public DateTime? OldDate { get; set; }
        public DateTime? NewDate { get; set; }

        public QDateChangedEventArgs(DateTime? oldDate, DateTime? newDate)
        {
            this.OldDate = oldDate;
            this.NewDate = newDate;
        }
    }
}

/*
 * Holds a start and end date in public mutable fields; the parameterless constructor leaves both
 * at DateTime's default.
 */
using System;

namespace Cyvator.qdex.Core
{
    public class QDateRange
    {
        public DateTime StartingDate;
        public DateTime EndingDate;

        #region Constructor

        public QDateRange(DateTime startingDate, DateTime endingDate)
        {
            StartingDate = startingDate;
            EndingDate = endingDate;
        }

        /// <summary>
        /// One date gives a range whose start and end are equal.
        /// </summary>
        public QDateRange(DateTime date)
        {
            StartingDate = date;
            EndingDate = date;
        }

        public QDateRange() { }

        #endregion
    }
}

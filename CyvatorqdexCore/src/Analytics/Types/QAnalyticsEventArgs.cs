/*
 * Holds arguments for analytics file notifications, all carrying the file name. The failure type
 * adds a reason and the flush type adds a count. None of these classes derive from EventArgs. Each
 * constructor stores its values as given, without validation.
 */
using Cyvator.qdex.Core.Analytics;

namespace Cyvator.qdex.Core.Analytics.Types
{
    public class QAnalyticsUploadedEventArgs
    {
        public string AnalyticsFilename { get; set; }

        public QAnalyticsUploadedEventArgs(string analyticsFilename)
        {
            AnalyticsFilename = analyticsFilename;
        }
    }

    public class QAnalyticsUploadFailedEventArgs
    {
        public QAnalyticsUploadFailedReason Reason { get; set; }
        public string AnalyticsFilename { get; set; }

        public QAnalyticsUploadFailedEventArgs(QAnalyticsUploadFailedReason reason, string analyticsFilename)
        {
            Reason = reason;
            AnalyticsFilename = analyticsFilename;
        }
    }

    public class QAnalyticsFlushedToFileEventArgs
    {
        public string AnalyticsFilename { get; set; }
        /// <summary>
        /// Stored exactly as passed in; nothing here checks that it is non-negative.
        /// </summary>
        public int Count { get; set; }

        public QAnalyticsFlushedToFileEventArgs(string analyticsFilename, int count)
        {
            AnalyticsFilename = analyticsFilename;
            Count = count;
        }
    }
}

/*
 * Declares the analytics manager's calls for queueing events, flushing them to file and uploading
 * pending analytics. It raises an event for a completed flush, a completed upload and a failed
 * upload, and exposes the folder and file paths it uses.
 */
using Cyvator.qdex.Core.Account;
using Cyvator.qdex.Core.Analytics;
using System;
using System.Threading.Tasks;
using Cyvator.qdex.Core.Analytics.Types;

namespace Cyvator.qdex.Core
{
    public interface IQAnalyticsManager
    {
        event EventHandler<QAnalyticsUploadedEventArgs> OnPendingAnalyticsUploaded; 
        event EventHandler<QAnalyticsUploadFailedEventArgs> OnAnalyticsUploadFailure;
        event EventHandler<QAnalyticsFlushedToFileEventArgs> OnAnalyticsFlushedToFile;

        Guid AnalyticsId { get; }

        string FullAnalyticsFolderPath { get; }

        string FullCurrentAnalyticsLogFilePath { get; }
        string FullPendingAnalyticsFilePath { get; }

        void Enqueue(QClientAnalyticsEvent analyticsEvent);

        Task UploadPendingAnalytics();

        void FlushAnalyticsToFile();
    }
}

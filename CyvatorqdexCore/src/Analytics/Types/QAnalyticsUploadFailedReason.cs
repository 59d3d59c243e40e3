/*
 * Lists the reasons an analytics upload can fail, from a missing file to a failed upload attempt.
 */
namespace Cyvator.qdex.Core.Analytics.Types
{
    public enum QAnalyticsUploadFailedReason
    {
        FileNotFound,
        NoInternetConnectionAvailable,
        NoSuitableInternetConnectionType,
        UploadAttemptFailed,
    }
}

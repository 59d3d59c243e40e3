/*
 * Identifies individual settings option rows, from usage-data and debug switches to email
 * subscription and feedback reset.
 */
namespace Cyvator.qdex.Play.Core.Settings
{
    public enum QOptionItemType
    {
        SendAnonymousUsageData,
        UploadUsageDataUsingMobileConnection,
        ShowDebugMessages,
        ShowFeedbackDebugMessages,
        AdditionalSessionOptions,
        SubscribeToEmail,
        ResetFeedbackWorkflowState
    }
}

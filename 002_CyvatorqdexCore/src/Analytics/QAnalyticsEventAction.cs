using Cyvator.qdex.Core.Localization;
namespace Cyvator.qdex.Core.Analytics
{
    /// <summary>
    /// Analytics event action codes. None is 0, and the others follow in declaration order. If the
    /// numbers are stored or sent, insert new members at the end so existing codes keep their
    /// values.
    /// </summary>
    public enum QAnalyticsEventAction
    {
        None,
        AboutClosed,
        AboutSelected,
        AboutqdexSelected,
        AccountClosed,
        AccountSelected,
        AppBackgrounded,
        AppForegrounded,
        AppOpened,
        AttributionsSelected,
        CancelSearch,
        CancelContextMenu,
        Changed,
        ChangePassword,
        ClearSearch,
        Closed,
        CloseMenu,
        CloseModule,
        Completed,
        Delete,
        DeleteModule,
        Displayed,
        DownloadModule,
        EditCompleted,
        EditInitiated,
        FeedbackSelected,
        ForgotPasswordSelected,
        GroupSelected,
        InstructorMaterialsSelected,
        Join,
        Leave,
        LogIn,
        LogOut,
        MailClientOpened,
        ManageGroups,
        ManageOptions,
        ManageProfile,
        ModuleDetailsOpened,
        Opening,
        OpenMenu,
        OpenModule,
        OrientationChanged,
        PageChanged,
        Panned,
        Paused,
        Pinched,
        Played,
        PrivacyPolicySelected,
        Refresh,
        Register,
        ResetPassword,
        PerformSearch,
        Selected,
        Seeked,
        SortChanged,
        StartSearch,
        StopDownload,
        Stopped,
        SupportSelected,
        Tapped,
        TimeElapsed,
        UpdateModule,
        /// <summary>
        /// Add new actions after this line.
        /// </summary>
        UpdateName,
    }
}

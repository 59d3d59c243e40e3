using Cyvator.qdex.Core.Localization;

namespace Cyvator.qdex.Core.Analytics
{
    /// <summary>
    /// Analytics entity codes, numbered implicitly from None as 0. If the values are persisted or
    /// uploaded, inserting a member in the middle shifts every later code.
    /// </summary>
    public enum QAnalyticsEventEntity
    {
        None,
        AboutqdexLink,
        Application,
        AttributionsLink,
        BackButton,
        Button,
        CancelButton,
        CancelMenuOption,
        ClearButton,
        Choice,
        CompleteButton,
        DecreaseFontSize,
        DeleteButton,
        DeleteMenuOption,
        DeviceBackButton,
        DownloadButton,
        DownloadIcon,
        DownloadMenuOption,
        EditButton,
        FeedbackNoButton,
        FeedbackOkButton,
        ForgotPasswordLink,
        Group,
        GroupsLink,
        Image,
        IncreaseFontSize,
        InfoMenuOption,
        InstructorMaterialsLink,
        JoinButton,
        Library,
        LoginButton,
        LogInLink,
        LogOutLink,
        Menu,
        MenuButton,
        Module,
        ModuleCell,
        OpenButton,
        OpenIcon,
        OpenMenuOption,
        OptionsLink,
        Page,
        Plot,
        PrivacyLink,
        ProfileLink,
        RefreshButton,
        RegisterButton,
        RegisterLink,
        ResetButton,
        SearchButton,
        SearchField,
        Slider,
        StopButton,
        StopIcon,
        StopMenuOption,
        SupportLink,
        Switch,
        Tab,
        TextInput,
        UpdateButton,
        UpdateIcon,
        UpdateMenuOption,
        /// <summary>
        /// Add new entities after this line.
        /// </summary>
        Video,
    }
}

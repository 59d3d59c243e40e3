/*
 * Mutable application settings saved through the state manager: onboarding, usage-data and consent
 * flags with change dates, library sort, locale, login and font-scale preferences, feedback-prompt
 * tracking, and which management endpoint is in use.
 */
using Cyvator.qdex.Core.Communications;
using Cyvator.qdex.Core.Library;
using System;
using System.Collections.Generic;

namespace Cyvator.qdex.Core.State {

  public interface IQAppState {
    bool ShowOnboarding { get; set; }
    bool SendAnonymousUsageData { get; set; }
    QLibrarySortType CurrentLibrarySortType { get; set; }
    string PreferredLocale { get; set; }
    int AutomaticLoginIndex { get; set; }
    bool DisplayAlternateAutoLoginSettings { get; set; }
    DateTime DateSynchronized { get; set; }
    bool UploadAnalyticsOverMobileConnection { get; set; }
    bool DisplayExceptionMessagesInAlerts { get; set; }
    /// <summary>
    /// A signed byte, so the scale factor ranges from -128 to 127.
    /// </summary>
    sbyte ModuleFontSizeScaleFactor { get; set; }
    bool IsDataConsentGiven { get; set; }
    /// <summary>
    /// Nullable, so a consent change date can be absent.
    /// </summary>
    DateTime? DateDataConsentChanged { get; set; }
    bool IsEmailConsentGiven { get; set; }
    DateTime? DateEmailConsentChanged { get; set; }

    bool IsFeedbackWorkflowComplete { get; set; }
    IList<DateTime> NativeFeedbackWorkflowDisplayedTimestamp { get; set; }
    int ModulesViewed { get; set; }
    DateTime FeedbackPromptLastDisplayed { get; set; }
    bool DisplayFeedbackWorkflowMessages { get; set; }

    bool EnableManageEndpointChange { get; set; }
    string CurrentManageEndpoint { get; set; }
    QManageEndpointType CurrentManageEndpointType { get; set; }
  }

}

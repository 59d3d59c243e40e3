using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Cyvator.qdex.Core.Communications;
using Cyvator.qdex.Core.Library;
using System;
using System.Collections.Generic;

namespace Cyvator.qdex.Core.State
{
    /// <summary>
    /// A learner's preferences, serialized with Newtonsoft.Json under the snake_case names in the
    /// JsonProperty attributes. Those names are the stored and transmitted keys, so renaming one
    /// orphans values already saved under the old key. DateSynchronized is the exception: its key
    /// is the property name itself.
    /// </summary>
    public class QAppState : IQAppState
    {
        /// <summary>
        /// Gets or sets a value indicating whether or not onboarding information will be displayed on the application's first launch
        /// </summary>
        [JsonProperty("show_onboarding")]
        public bool ShowOnboarding { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether or not anonymous data will be sent to Cyvator about the application's use
        /// </summary>
        [JsonProperty("send_anonymous_usage_data")]
        public bool SendAnonymousUsageData { get; set; }

        /// <summary>
        /// Gets or sets the currently selected sorting method for modules in the library
        /// </summary>
        [JsonProperty("library_sort_type")]
        [JsonConverter(typeof(StringEnumConverter))]
        public QLibrarySortType CurrentLibrarySortType { get; set; }

        /// <summary>
        /// Gets or sets the identifier of the user preferred locale for the application. This setting overrides 
        /// the device preferred locale.
        /// </summary>
        [JsonProperty("preferred_locale")]
        public string PreferredLocale { get; set; }

        /// <summary>
        /// Gets or sets the index of the account to auto login, if 'StoreLoginCredentials' is true
        /// </summary>
        [JsonProperty("automatic_login_index")]
        public int AutomaticLoginIndex { get; set; }

        /// <summary>
        /// Gets or sets a value to indicate whether the alternative auto login settings (version control) should be displayed
        /// </summary>
        [JsonProperty("display_alternate_auto_login_settings")]
        public bool DisplayAlternateAutoLoginSettings { get; set; }
        
        /// <summary>
        /// Gets or sets the date when the app state was last saved to the local device or on the server
        /// </summary>
        [JsonProperty("DateSynchronized")]
        public DateTime DateSynchronized { get; set; }

        /// <summary>
        /// Gets or sets a value specifying whether analytics data should be uploaded over a mobile connection or if it should 
        /// be held until a wi-fi connection is established.
        /// </summary>
        [JsonProperty("upload_analytics_over_mobile_connection")]
        public bool UploadAnalyticsOverMobileConnection { get; set; }

        /// <summary>
        /// Gets or sets a value specifying whether an an alert dialog should be displayed to user when an exception occured
        /// </summary>
        [JsonProperty("display_exception_messages_in_alerts")]
        public bool DisplayExceptionMessagesInAlerts { get; set; }

        /// <summary>
        /// Gets or sets a value specifying if the user provided explicit consent for data collection and usage.
        /// </summary>
        [JsonProperty("is_data_consent_given")]
        public bool IsDataConsentGiven { get; set; }

        /// <summary>
        /// Gets or sets when was the last time the user changed the data consent. Might be null if user never had a chance to express his choice.
        /// </summary>
        [JsonProperty("date_data_consent_changed")]
        public DateTime? DateDataConsentChanged { get; set; }

        /// <summary>
        /// Gets or sets a value specifying if the user provided explicit consent for contact by email.
        /// </summary>
        [JsonProperty("is_email_consent_given")]
        public bool IsEmailConsentGiven { get; set; }

        /// <summary>
        /// Gets or sets when was the last time the user changed the email consent. Might be null if user never had a chance to express his choice.
        /// </summary>
        [JsonProperty("date_email_consent_changed")]
        public DateTime? DateEmailConsentChanged { get; set; }

        /// <summary>
        /// Gets or sets a value specifying if the user has completed the feedback workflow or not
        /// </summary>
        [JsonProperty("is_feedback_workflow_complete")]
        public bool IsFeedbackWorkflowComplete { get; set; }

        /// <summary>
        /// Gets or Sets a list of timestamps containing the times that the native feedback dialog was displayed
        /// </summary>
        [JsonProperty("native_feedback_workflow_displayed_timestamp")]
        public IList<DateTime> NativeFeedbackWorkflowDisplayedTimestamp { get; set; }

        /// <summary>
        /// Gets or sets the number of modules the user has viewed within the app
        /// </summary>
        [JsonProperty("modules_viewed")]
        public int ModulesViewed { get; set; }

        /// <summary>
        /// Gets or Sets the last time the feedback prompt was displayed
        /// </summary>
        [JsonProperty("feedback_prompt_last_displayed")]
        public DateTime FeedbackPromptLastDisplayed { get; set; }

        /// <summary>
        /// Gets or sets a value specifying whether messages relating to the feedback workflow should be displayed to the user
        /// </summary>
        [JsonProperty("display_feedback_workflow_messages")]
        public bool DisplayFeedbackWorkflowMessages { get; set; }

        /// <summary>
        /// Gets or sets a scale factor between [-6, + 6] which represents the difference between this device's preferred font size and the desired font size in pixels for learning module content
        /// </summary>
        [JsonProperty("module_font_size_scale_factor")]
        public sbyte ModuleFontSizeScaleFactor { get; set; }
        
        /// <summary>
        /// Gets or Sets a value specifying if the game manage endpoint can be changed by the user
        /// </summary>
        [JsonProperty("enable_manage_endpoint_change")]
        public bool EnableManageEndpointChange { get; set; }

        /// <summary>
        /// Gets or Sets the current manage endpoint overwrite
        /// </summary>
        [JsonProperty("current_manage_endpoint")]
        public string CurrentManageEndpoint { get; set; }

        /// <summary>
        ///  Gets or Sets the current manage endpoint type
        /// </summary>
        [JsonProperty("current_manage_endpoint_type")]
        public QManageEndpointType CurrentManageEndpointType { get; set; }
        
        /// <summary>
        /// Defaults for a learner who has no saved state yet. Newtonsoft.Json runs this constructor
        /// before applying stored values, so any key absent from saved JSON keeps the default set
        /// here.
        /// </summary>
        public QAppState() {
            ShowOnboarding = true;
            SendAnonymousUsageData = true;
            CurrentLibrarySortType = QLibrarySortType.Default;
            // The locale starts as a placeholder string rather than null, so readers of
            // PreferredLocale always get a non-null string until a real locale is chosen.
            PreferredLocale = "??-??";
            AutomaticLoginIndex = 0;
            DisplayAlternateAutoLoginSettings = false;
            // MinValue means never synchronized and never displayed; comparing any real timestamp
            // against it treats the state as older.
            DateSynchronized = DateTime.MinValue;
            UploadAnalyticsOverMobileConnection = true;
            DisplayExceptionMessagesInAlerts = false;
            IsDataConsentGiven = false;
            IsEmailConsentGiven = false;
            IsFeedbackWorkflowComplete = false;
            // Created here so callers can append timestamps without a null check. A saved JSON
            // null for this key would still replace it with null.
            NativeFeedbackWorkflowDisplayedTimestamp = new List<DateTime>();
            ModulesViewed = 0;
            FeedbackPromptLastDisplayed = DateTime.MinValue;
            EnableManageEndpointChange = false;
            // An empty string, not null, means no endpoint override is set.
            CurrentManageEndpoint = string.Empty;
            CurrentManageEndpointType = QManageEndpointType.Default;
        }
    }
}

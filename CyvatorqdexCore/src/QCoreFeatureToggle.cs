namespace Cyvator.qdex.Core
{
	/// <summary>
	/// Temporary switch to disable (true) or enable (false) features.
	/// </summary>
	public static class QCoreFeatureToggle
	{
		// When set to true, the qdex app will automatically login with the pair of login information provided in the array below. 
		// Keep this flag set to false to show the actual login screen.
		public const bool AutomaticLogin = true;
		// qDEX can operate in three operations which can be disabled/enabled with the following variables:
		//
		// Mode	1 : 	- Server Communication
		//			        - Sync with the cloud
		//			        - Usage Analytics
		//
		//	 									EnableServerCommunication	|   EnableGlobalAnalytics
		//		Full Access to the Server		True 						      | True (recommended. Allows the appcenter analytics to create a crash report with clear error messages for dev) 
		//        Crash Reports		    False 						      | False (Developer can use their own analytics tool) or True (Advice against it in case of load test, Throttling...)

		// EnableServerCommunication controls:
		// AutoLogin feature
		// Access to company server for updates
		// Version wide sync
		// Cloud Ready QR code to show up on front page
		public const bool EnableServerCommunication = false;

		// EnableGlobalAnalytics toggles on/off the global analytics for appcenter.
		//		This allows developers to use their own analytics engine while sending crash reports.
		public const bool EnableGlobalAnalytics = true;

		// AutoUpdateContent automatically updates the qDEX app with the status from the download url provided when logging in
		public const bool AutoUpdateContent = false;

		// DisplayEmbeddedModules will display/hide the modules embedded into the qdex app
		public const bool DisplayEmbeddedModules = true;

		// When ShowRecentModules is true, the most recently opened modules are shown on the first page of the QR code scanner user interface
		// when ShowRecentModules is false, the library modules are shown instead of recent modules
		public const bool ShowRecentModules = false;

		// The default credentials
		// When (QCoreFeatureToggle.AutomaticLogin = true) and the first value does not work, the app will look at the next available pair etc.
		// Login information for autologin
		public readonly static string[] AutomaticLoginUsername = { "autologin@company.example", "demo@company.example" };
		/// <summary>
		/// The username and password arrays are paired by index, so both must keep the same length
		/// and order.
		/// </summary>
		public readonly static string[] AutomaticLoginPassword = { "PASSWORD_PLACEHOLDER_1", "PASSWORD_PLACEHOLDER_2" };

		// Server-side app state
		public const bool EnableCloudAppStateSync = true;
		/// <summary>
		/// These switches are mutable at runtime, unlike the const toggles, which are fixed when
		/// the code is compiled.
		/// </summary>
		public static bool SyncCurrentLibrarySortTypeToCloud = false;
		public static bool SyncCurrentLibrarySortTypeFromCloud = false;
		public static bool SyncSendAnonymousUsageDataToCloud = false;
		public static bool SyncSendAnonymousUsageDataFromCloud = true;
		public static bool SyncUploadAnalyticsOverMobileConnectionToCloud = false;
		public static bool SyncUploadAnalyticsOverMobileConnectionFromCloud = true;
		public static bool SyncDisplayAlternateAutoLoginSettingsToCloud = false;
		public static bool SyncDisplayAlternateAutoLoginSettingsFromCloud = false;

		/// <summary>
		/// Both values are const, so code that uses them is compiled with the value baked in;
		/// changing one needs a rebuild of every dependent assembly.
		/// </summary>
		public const bool EnableFeedbackModule = true;
		public const bool EnableEmptyLibraryModule = false;

		// Default settings
		public const bool DisplayDemoModules = false;

		/// <summary>
		/// Remote data handling configuration - Tokens and local state are kept when the IAM refresh token expires
		/// </summary>
		public static bool KeepLocalStateAfterRefreshTokenExpires = true;
	}
}

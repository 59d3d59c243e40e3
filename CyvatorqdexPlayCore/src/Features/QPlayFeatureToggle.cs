/*
 * Compile-time switches and values that turn optional Play behaviour on or off: opening and
 * updating modules, library screen and menu elements, single-module launch, login-token handling,
 * the local API server and account country selection. Every member is a const, so the C# compiler
 * copies each value into the code that reads it, and callers in other assemblies keep the old
 * value until they are rebuilt. Several text and id values sit right after the boolean switch they
 * go with. The keys section holds one value per platform for each of three environments.
 */
namespace Cyvator.qdex.Play.Core.Features
{
    /// <summary>
    /// Static with only const members, so it holds no state, needs no setup and cannot be changed
    /// at run time; code reads the values directly, as in QPlayFeatureToggle.EnableAPIServer.
    /// </summary>
    public static class QPlayFeatureToggle
    {
        #region Global app settings

        /// <summary>
        /// TEST_9.0.5", "Update on open", enabled from new opens(not cached)
        /// </summary>
		public const bool UpdateOnOpen = false;

        /// <summary>
        /// TEST_9.0.5", "Refresh in background mode", Module content is downloaded and install in background after main info have been download and show to user
        /// </summary>
        public const bool DownloadAndOpen = true;

        #endregion

        #region Feature-specific settings

        /// <summary>
        /// Display custom text in the library header
        /// </summary>
		public const bool UseLibraryHeaderText = false;

        /// <summary>
        /// Display page numbers for modules
        /// </summary>
		public const bool UseModulePageNumbering = true;

        /// <summary>
        /// Display the groups menu section
        /// </summary>
		public const bool DisplayLibraryMenuGroupsSection = true;

        /// <summary>
        /// Display the sort menu section
        /// </summary>
		public const bool DisplayLibraryMenuSortSection = false;

        /// <summary>
        /// Display the settings menu section - manage account
        /// </summary>
		public const bool DisplayLibraryMenuSettingsSection_ManageAccount = false;

        /// <summary>
        /// Display module version numbers in the additional details section
        /// </summary>
		public const bool DisplayModuleDetails = false;

        /// <summary>
        /// Display module group info in the additional details section
        /// </summary>
		public const bool DisplayGroupDetails = false;

        /// <summary>
        /// Display the module status icon (download state: on details screen or on module cell)
        /// </summary>
		public const bool DisplayModuleStateIcon = false;

        /// <summary>
        /// Display the library module cell context menu
        /// </summary>
		public const bool DisplayLibraryCellContextMenu = false;

        /// <summary>
        /// Display text for the library screen back button
        /// </summary>
		public const bool DisplayAlternativeLibraryBackButtonText = false;

        /// <summary>
        /// Goes with DisplayAlternativeLibraryBackButtonText just above, which is false as set
        /// here; change both together when turning on the alternative label.
        /// </summary>
        public const string AlternateLibraryBackButtonText = "qdex";

        /// <summary>
        /// Display alt text for the library screen "groups" menu group
        /// </summary>
		public const bool DisplayAlternativeLibraryMenuGroupText = false;

        /// <summary>
        /// Goes with DisplayAlternativeLibraryMenuGroupText just above, which is false as set here;
        /// change both together when turning on the alternative group heading.
        /// </summary>
        public const string AlternateLibraryMenuGroupText = "Categories";

        /// <summary>
        /// Enable alternative auto login mode (ignore login supported list)
        /// </summary>
        public const bool EnableAlternativeAutoLogin = false;

        /// <summary>
        /// Enable single module mode (launch Play in single module mode, where the library menu is skipped)
        /// </summary>
		public const bool EnableSingleModuleMode = false;

        /// <summary>
        /// Goes with EnableSingleModuleMode above; give a module id here when turning that switch
        /// on.
        /// </summary>
        public const string SingleModuleId = "";

        /// <summary>
        /// Enable the library refresh button and pull-to-refresh
        /// </summary>
        public const bool EnableLibraryRefreshButtonAndLibraryPullToRefresh = false;

        /// <summary>
        /// Enable the feature to clean the login token on app launch (this will trigger a logout
        /// the first time the app is opened)
        /// </summary>
        public const bool ClearLoginTokenOnFirstTimeLaunch = false;

        /// <summary>
        /// Enable the local API server.
        /// </summary>
        public const bool EnableAPIServer = false;

        #endregion

        #region Constants

        // Production keys
        public const string MSAppCenterSecretProductionIOS = "YOUR_APPCENTER_SECRET_PRODUCTION_IOS";

        /// <summary>
        /// Android counterpart of the production iOS key above; keep each environment's pair
        /// together.
        /// </summary>
        public const string MSAppCenterSecretProductionDroid = "YOUR_APPCENTER_SECRET_PRODUCTION_ANDROID";

        // Staging keys
        public const string MSAppCenterSecretStagingIOS = "YOUR_APPCENTER_SECRET_STAGING_IOS";

        /// <summary>
        /// Android counterpart of the staging iOS key above.
        /// </summary>
        public const string MSAppCenterSecretStagingDroid = "YOUR_APPCENTER_SECRET_STAGING_ANDROID";

        // Testing keys
        public const string MSAppCenterSecretTestingIOS = "YOUR_APPCENTER_SECRET_TESTING_IOS";

        /// <summary>
        /// Android counterpart of the testing iOS key above.
        /// </summary>
        public const string MSAppCenterSecretTestingDroid = "YOUR_APPCENTER_SECRET_TESTING_ANDROID";

        #endregion

        #region Account preferences section

        /// <summary>
        /// Enable showing the user account country selection preference
        /// </summary>
        public const bool EnableUserAccountCountrySelection = false;

        #endregion
    }
}

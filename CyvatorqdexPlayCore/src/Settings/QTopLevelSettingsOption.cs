/*
 * Describes one section of the top-level settings screen and supplies the static item lists that
 * fill its Account, Defaults and Hidden sections. Each list is rebuilt on every property read, so
 * it reflects the login state and resources at that moment. The account list switches between
 * register and login links and the logged-in profile actions, depending on the account manager's
 * login status. Items without a destination are actions rather than links. The base URL for
 * embedded pages is resolved once from the dependency container when the type is first used.
 */
using Cyvator.qdex.Core;
using Cyvator.qdex.Core.Account;
using Cyvator.qdex.Core.Communications;
using System.Collections.Generic;
using Unity;

namespace Cyvator.qdex.Play.Core.Settings
{
    /// <summary>
    /// Options contained in each section. Each description corresponds to a drilldown view to a particular section
    /// </summary>
    public class QTopLevelSettingsOption
    {
        #region Properties

        /// <summary>
        /// Resolved once, during type initialization, through the Unity container; if resolution
        /// throws, every later use of this type fails with a type initialization error. The
        /// attributions link is built by plain concatenation, so any trailing separator must
        /// already be part of this value.
        /// </summary>
        private static readonly string embeddedBaseUrl = QContext.Container.Resolve<IQBaseUrl>().Get();

        /// <summary>
        /// Section title in your presentation
        /// </summary>
        /// <value>The section title.</value>
        public string SectionTitle { get; set; }

        /// <summary>
        /// Gets the option items.
        /// </summary>
        /// <value>The option items.</value>
        public List<QTopLevelSettingsOptionItem> OptionItems { get; set; }

        internal static IEnumerable<QTopLevelSettingsOptionItem> Account
        {
            get
            {
                var listOfOptions = new List<QTopLevelSettingsOptionItem>();

                // Logged out: two web links, registration then login, which puts the login entry
                // at index 1 as AuthenticationOptionIndex expects.
                if (QContext.AccountManager.LoginStatus != QAccountLoginStatus.LoggedIn)
                {
                    var registerOption = new QTopLevelSettingsOptionItem(CoreResources.Registration, QHttpEndpoints.RegistrationUrl);
                    listOfOptions.Add(registerOption);
                    var loginOption = new QTopLevelSettingsOptionItem(CoreResources.Login, QHttpEndpoints.AuthenticationUrl);
                    listOfOptions.Add(loginOption);
                }
                else
                {
                    // Logged in: five entries, the first showing the logout text followed by the
                    // user name from the token response. Only manage profile carries a URL; the
                    // other four have a null destination.
                    var userProfile = new QTopLevelSettingsOptionItem(CoreResources.LogoutVerbose + QContext.AccountManager.TokenEndpointResponse.Username);
                    listOfOptions.Add(userProfile);
                    var addLogoutOptions = new QTopLevelSettingsOptionItem(CoreResources.SettingsMoreLogoutOptions);
                    listOfOptions.Add(addLogoutOptions);
                    var manageProfile = new QTopLevelSettingsOptionItem(CoreResources.ManageProfile, QHttpEndpoints.ViewProfileUrl);
                    listOfOptions.Add(manageProfile);

                    var accountOptions = new QTopLevelSettingsOptionItem(CoreResources.ManageOptions);
                    listOfOptions.Add(accountOptions);
                    var deleteAccountOption = new QTopLevelSettingsOptionItem(CoreResources.DeleteAccount);
                    listOfOptions.Add(deleteAccountOption);
                }
                return listOfOptions;
            }
        }

        internal static IEnumerable<QTopLevelSettingsOptionItem> Defaults
        {
            get
            {
                // The URL entries go through the string constructor, which parses into a Uri, so
                // an empty or malformed resource value throws here.
                var defaultsList = new List<QTopLevelSettingsOptionItem>()
                {
                    new QTopLevelSettingsOptionItem(string.Format(CoreResources.SettingsAbout_AppName, CoreResources.LibraryTitle)),
                    new QTopLevelSettingsOptionItem(CoreResources.SettingsTechnicalSupport, CoreResources.TechnicalSupportUrl),
                    new QTopLevelSettingsOptionItem(CoreResources.SettingsPrivacyPolicy, CoreResources.PrivacyPolicyUrl),
                    new QTopLevelSettingsOptionItem(CoreResources.SettingsAttributions, embeddedBaseUrl + "attributions.html")
                };

                // The guard keeps an empty instructor URL from reaching Uri parsing. Inserting at
                // 1 places the entry right after about, giving about, instructor materials,
                // support, privacy, attributions.
                if (!string.IsNullOrWhiteSpace(CoreResources.InstructorMaterialsUrl))
                {
                    defaultsList.Insert(1, new QTopLevelSettingsOptionItem(CoreResources.SettingsInstructorMaterials, CoreResources.InstructorMaterialsUrl));
                }

                return defaultsList;
            }
        }

        internal static IEnumerable<QTopLevelSettingsOptionItem> Hidden
        {
            get
            {
                // Four entries, none with a destination; the last two use literal titles rather
                // than resources.
                return new[]
                {
                    new QTopLevelSettingsOptionItem(CoreResources.EnableSalesLogin),
                    new QTopLevelSettingsOptionItem(CoreResources.DownloadAllDocuments),
                    new QTopLevelSettingsOptionItem("EnableEnvironmentChange"),
                    new QTopLevelSettingsOptionItem("ChangeEnvironment")
                };
            }
        }

        /// <summary>
        /// "Login" or "Logout" actionable link in the webview depending if their status
        /// </summary>
        /// <returns>The option index.</returns>
        public static int AuthenticationOptionIndex
        {
            // Returns 0 when logged in and 1 otherwise, matching the position of the logout-text
            // entry or the login entry in the Account list.
            get
            {
                if (QContext.AccountManager.LoginStatus == QAccountLoginStatus.LoggedIn)
                {
                    return 0;
                }
                return 1;
            }   
        }
        #endregion Properties

    }

}

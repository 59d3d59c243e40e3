/*
 * Builds fixed catalogues of settings sections, each grouping QOptionItem entries under a titled
 * QOptionSection. The parameterless constructor produces the general option set, and the typed
 * constructor produces only an account section. Most titles come from resource strings, so the
 * shown text follows whatever those resources hold. Consumers read everything through Sections, in
 * insertion order.
 */
using Newtonsoft.Json;
using Cyvator.qdex.Core;
using System.Collections.Generic;

namespace Cyvator.qdex.Play.Core.Settings
{
    public class QOptionItemList
    {
        public List<QOptionSection> Sections { get; set; }

        #region Method

        /// <summary>
        /// Sections ends up in the order of the Add calls below, so a view indexing by position
        /// sees email preferences at 0, privacy at 1 and debug at 2.
        /// </summary>
        public QOptionItemList()
        {
            Sections = new List<QOptionSection>();

            //Email Preferences
            QOptionSection section1 = new QOptionSection
            {
                Type = QOptionSectionType.EmailPreferences,
                SectionTitle = PlayCoreResources.EmailPreferencesLabel,
                Items = new List<QOptionItem>()
                {
                    new QOptionItem()
                    {
                        Type = QOptionItemType.SubscribeToEmail,
                        Title = PlayCoreResources.SubscribeToEmailMessage
                    }
                }
            };

            QOptionSection section2 = new QOptionSection
            {
                Type = QOptionSectionType.Privacy,
                SectionTitle = PlayCoreResources.PrivacyLabel,
                Items = new List<QOptionItem>()
                {
                    new QOptionItem()
                    {
                        Type = QOptionItemType.SendAnonymousUsageData,
                        Title = CoreResources.OptionSendAnonymousUsageDataText
                    },
                    new QOptionItem()
                    {
                        Type = QOptionItemType.UploadUsageDataUsingMobileConnection,
                        Title = CoreResources.OptionUploadUsageDataUsingMobileConnectionText
                    }
                }
            };

            QOptionSection section3 = new QOptionSection
            {
                Type = QOptionSectionType.Debug,
                SectionTitle = PlayCoreResources.DebugLabel,
                Items = new List<QOptionItem>()
                {
                    new QOptionItem()
                    {
                        Type = QOptionItemType.ShowDebugMessages,
                        Title = CoreResources.OptionDisplayDebugMessagesText
                    },
                }
            };

            // After these two appends, the debug section holds three items in this order: display
            // debug messages, feedback debug messages, then reset feedback state.
            section3.Items.Add(new QOptionItem() { Type = QOptionItemType.ShowFeedbackDebugMessages, Title = CoreResources.OptionDisplayDebugFeedbackMessagesText });
            section3.Items.Add(new QOptionItem() { Type = QOptionItemType.ResetFeedbackWorkflowState, Title = CoreResources.OptionDisplayDebugResetFeedbackStateText });

            Sections.Add(section1);
            Sections.Add(section2);
            Sections.Add(section3);

        }

        /// <summary>
        /// Only QOptionSectionType.Account produces content; for any other value Sections is never
        /// assigned and stays null, so callers must check it before iterating.
        /// </summary>
        public QOptionItemList(QOptionSectionType type)
        {
            if (type == QOptionSectionType.Account)
            {
                Sections = new List<QOptionSection>();

                // The account section's title is the enum member name itself rather than a
                // resource string, and its single item has an empty title.
                QOptionSection section = new QOptionSection
                {
                    Type = QOptionSectionType.Account,
                    SectionTitle = QOptionSectionType.Account.ToString(),
                    Items = new List<QOptionItem>()
                {
                    new QOptionItem()
                    {
                        Type = QOptionItemType.AdditionalSessionOptions,
                        Title = string.Empty
                    }
                }
                };

                Sections.Add(section);
            }
        }
        #endregion Method



    }
}

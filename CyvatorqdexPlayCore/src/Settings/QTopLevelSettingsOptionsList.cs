/*
 * Assembles the ordered list of top-level settings sections from the static item lists, honoring
 * two visibility flags. Both constructors set the flags and then call Update, which discards and
 * rebuilds OptionsList. Callers that change a flag or the login state must call Update again to
 * see the change.
 */
using Cyvator.qdex.Core;
using System.Collections.Generic;
using System.Linq;

namespace Cyvator.qdex.Play.Core.Settings
{
    public class QTopLevelSettingsOptionsList
    {
        #region Properties

        /// <summary>
        /// List of the sections we have to show on the settings screens
        /// </summary>
        /// <value>The options list.</value>
        public List<QTopLevelSettingsOption> OptionsList { get; set; }

        /// <summary>
        /// Gets the number of sections.
        /// </summary>
        /// <value>The number of sections.</value>
        public int NumOfSections => OptionsList.Count;

        /// <summary>
        /// Read only inside Update; setting either flag has no effect on OptionsList until Update
        /// runs.
        /// </summary>
        public bool ShouldShowAbout { get; set; }
        public bool ShouldShowAccount { get; set; }

        #endregion Properties

        #region Method

        public QTopLevelSettingsOptionsList()
        {
            ShouldShowAbout = true;
            ShouldShowAccount = true;
            Update();
        }

        public QTopLevelSettingsOptionsList(bool shouldShowAbout, bool shouldShowAccount)
        {
            ShouldShowAbout = shouldShowAbout;
            ShouldShowAccount = shouldShowAccount;
            Update();
        }

        public void Update()
        {
            // A new list on each call, so repeated updates never accumulate sections.
            OptionsList = new List<QTopLevelSettingsOption>();

            // The account section comes first, as the settings screen's headers put it.
            if (ShouldShowAccount)
            {
                var accountSection = new QTopLevelSettingsOption
                {
                    OptionItems = QTopLevelSettingsOption.Account.ToList(),
                    SectionTitle = TopLevelSectionsExtension.GetDescription(QTopLevelSettingsOptionSection.Account)
                };
                OptionsList.Add(accountSection);
            }

            // With both flags true, the result is account then defaults, plus hidden when the app
            // state allows it: two or three sections.
            if (ShouldShowAbout)
            {
                var section = new QTopLevelSettingsOption
                {
                    OptionItems = QTopLevelSettingsOption.Defaults.ToList(),
                    SectionTitle = TopLevelSectionsExtension.GetDescription(QTopLevelSettingsOptionSection.Defaults)
                };
                OptionsList.Add(section);

                // The hidden section depends on both ShouldShowAbout and the app state flag, so
                // with about turned off it never appears.
                if (QContext.StateManager.CurrentAppState.DisplayAlternateAutoLoginSettings)
                {
                    var hiddenSection = new QTopLevelSettingsOption
                    {
                        OptionItems = QTopLevelSettingsOption.Hidden.ToList(),
                        SectionTitle = TopLevelSectionsExtension.GetDescription(QTopLevelSettingsOptionSection.Hidden)
                    };
                    OptionsList.Add(hiddenSection);
                }
            }
        }

        public List<string> GetOptionTitles
        {
            get
            {
                // Titles come out in the same order as OptionsList, so index i names section i.
                return OptionsList.Select(x => x.SectionTitle).ToList();
            }
        }
        #endregion Method
    }
}

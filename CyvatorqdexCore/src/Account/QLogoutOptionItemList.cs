/*
 * Builds the list of logout choices a settings screen can show, pairing each QLogoutOption with a
 * localized title from CoreResources. The list is filled once, in the constructor.
 * QLogoutOptionItem also carries an IsSelected flag for a view to set.
 */
using System;
using System.Collections.Generic;

namespace Cyvator.qdex.Core.Account
{
    public class QLogoutOptionItemList
    {
        public List<QLogoutOptionItem> Items { get; set; }

        public QLogoutOptionItemList()
        {
            // Builds four items in a fixed order, and QLogoutOption.None is not offered. The
            // application-sessions title is formatted with QContext.Device.ApplicationName, so
            // QContext.Device must be set before this constructor runs.
            Items = new List<QLogoutOptionItem>
            {
                new QLogoutOptionItem
                {
                    Type = QLogoutOption.CurrentSession,
                    Title = CoreResources.SettingsMoreLogoutOptionsCurrentSessionText
                },
                new QLogoutOptionItem
                {
                    Type = QLogoutOption.AllOtherSessions,
                    Title = CoreResources.SettingsMoreLogoutOptionsAllOtherSessionsText
                },
                new QLogoutOptionItem
                {
                    Type = QLogoutOption.ApplicationSessions,
                    Title = string.Format(CoreResources.SettingsMoreLogoutOptionsApplicationSessionsText, QContext.Device.ApplicationName)
                },
                new QLogoutOptionItem
                {
                    Type = QLogoutOption.AllSessions,
                    Title = CoreResources.SettingsMoreLogoutOptionsAllSessionsText
                }
            };
        }
    }

    public class QLogoutOptionItem
    {
        public QLogoutOption Type { get; set; }

        public string Title { get; set; }

        /// <summary>
        /// The list's constructor does not set this, so each item starts unselected (false).
        /// </summary>
        public bool IsSelected { get; set; }
    }
}

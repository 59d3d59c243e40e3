/*
 * Supplies the title and message for the placeholder shown when the library is empty, chosen by
 * login and session state from the account and library managers. Both managers are resolved from
 * QContext.Container at construction. The library manager's repository-update event is re-raised
 * as StateChanged so views can re-read Show, Title and Message.
 */
using Cyvator.qdex.Core.Account;
using System;
using System.Linq;
using Unity;

namespace Cyvator.qdex.Core.Library
{
    public class QEmptyLibraryManager : IQEmptyLibraryManager, IQInlineGroupManager
    {
        /// <summary>
        /// Guards lazy creation of the shared instance so concurrent first reads create only one
        /// through Instance. The public constructor can still make others.
        /// </summary>
        private static readonly object instanceLock = new object();
        private static QEmptyLibraryManager instance = null;

        private IQAccountManager accountManager = null;
        private IQLibraryManager libraryManager = null;

        public static QEmptyLibraryManager Instance
        {
            get
            {
                lock (instanceLock)
                {
                    if (instance == null)
                    {
                        instance = new QEmptyLibraryManager();
                    }
                    return instance;
                }
            }
        }

        /// <summary>
        /// QContext.Container must already have IQAccountManager and IQLibraryManager registered,
        /// or Resolve fails here.
        /// </summary>
        public QEmptyLibraryManager()
        {
            accountManager = QContext.Container.Resolve<IQAccountManager>();

            libraryManager = QContext.Container.Resolve<IQLibraryManager>();
            libraryManager.OnRepositoryDocumentsUpdated += LibraryManager_OnRepositoryDocumentsUpdated;
        }

        public event EventHandler StateChanged;

        public bool Show
        {
            get
            {
                // True when every group is either the EmptyLibrary type or a demo group. Example:
                // [EmptyLibrary, demo] gives true, and adding one ordinary group gives false. With
                // no groups at all, Any is false, so the result is true.
                return !libraryManager.Groups.Where((g) => { return (g.GroupType != QLearningModuleGroupType.EmptyLibrary) && !g.IsDemoGroup; }).Any();
            }
        }

        public int Position
        {
            get
            {
                // Always 0, so the placeholder sits at the first position.
                return 0;
            }
        }

        public string Title
        {
            get
            {
                // A current session is checked before a pending one, so if both exist the
                // current-session text wins. Message uses the same order so title and message stay
                // paired.
                if (accountManager.LoginStatus == Cyvator.qdex.Core.Account.QAccountLoginStatus.LoggedIn)
                {
                    if (libraryManager.HasCurrentSession)
                    {
                        return CoreResources.EmptyLibraryModuleCurrentSessionTitle;
                    }
                    else if (libraryManager.HasPendingSession)
                    {
                        return CoreResources.EmptyLibraryModulePendingSessionTitle;
                    }
                    else
                    {
                        return CoreResources.EmptyLibraryModuleNoSessionTitle;
                    }
                }
                else
                {
                    return CoreResources.EmptyLibraryModuleLoginTitle;
                }
            }
        } 

        public string Message
        {
            get
            {
                if (accountManager.LoginStatus == Cyvator.qdex.Core.Account.QAccountLoginStatus.LoggedIn)
                {
                    if (libraryManager.HasCurrentSession)
                    {
                        return CoreResources.EmptyLibraryModuleCurrentSessionMessage;
                    }
                    else if (libraryManager.HasPendingSession)
                    {
                        return CoreResources.EmptyLibraryModulePendingSessionMessage;
                    }
                    else
                    {
                        return CoreResources.EmptyLibraryModuleNoSessionMessage;
                    }
                }
                else
                {
                    return CoreResources.EmptyLibraryModuleLoginMessage;
                }
            } 
        }

        private void LibraryManager_OnRepositoryDocumentsUpdated(object sender, QLibraryEventArgs e)
        {
            // Passes on the library manager's sender and QLibraryEventArgs unchanged rather than
            // this.
            StateChanged?.Invoke(sender, e);
        }
    }
}

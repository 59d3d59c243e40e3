/*
 * Declares the library's enums and two contracts: a library manager and a collection view. The
 * manager exposes its local modules, groups, sessions and a Guid-keyed module map as read-only
 * views. It also offers asynchronous operations to refresh from a remote source, to download,
 * update and delete documents, to check whether an update is available, and to load documents.
 * Local and repository refreshes each have a three-event set: an -ing event, an -ed event and an
 * ActionCompleted event, all carrying QLibraryEventArgs. The download, delete, update and open
 * actions each have the same three-event set.
 */
using Cyvator.qdex.Core.Communications;
using Cyvator.qdex.Core.Diagnostics;
using Cyvator.qdex.Core.Files;
using Cyvator.qdex.Core.Library;
using Cyvator.qdex.Core.Parser;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using System.Collections.Concurrent;

using Newtonsoft.Json;
using Unity;

namespace Cyvator.qdex.Core.Library
{
    public enum QLibraryState
    {
        Downloadable,
        Processing,
        Stopping,
        Downloaded,
        Updateable,
        DemoEmbedded,
        DemoUndownloadable
    }

    public enum QRefreshType
    {
        AutomaticRefresh,
        PullToRefresh,
        RefreshButton
    }

    public enum QLibrarySortType
    {
        Default,
        Alphabetical,
        ReverseAlphabetical,
        DatePublished,
        DateUpdated
    }

    public enum QLearningModuleGroupType
    {
        Featured,
        Recent,
        Mine,
        Public,
        General,
        Feedback,
        EmptyLibrary
    }

    /// <summary>
    /// Settable flags and section titles sit beside read-only state such as IsEmpty, the four
    /// session flags and IsFirstUpdateCompletedSuccessfully.
    /// </summary>
    public interface IQLibraryManager
    {
        bool IsRepositoryEnabled { get; set; }
        bool IsActionsEnabled { get; set; }
        bool IsActive { get; set; }
        bool IsEmpty { get; }
        Assembly[] Assemblies { get; set; }

        string LocalDocumentsSectionTitle { get; set; }
        string RepositoryDocumentsSectionTitle { get; set; }

        /// <summary>
        /// These are IReadOnly views, so callers can read modules, groups and sessions through them
        /// but cannot add or remove items through these references.
        /// </summary>
        IReadOnlyDictionary<Guid, QLearningModule> ModuleMap { get; }

        IReadOnlyList<QLearningModule> LocalModules { get; }
        IReadOnlyList<QLibraryLearningModuleGroup> Groups { get; }
        IReadOnlyList<QSessionDetails> Sessions { get; }

        /// <summary>
        /// Returns a mutable IList, unlike the read-only collections above.
        /// </summary>
        IList<QLearningModule> GetModules(QLibraryLearningModuleGroup group);

        bool HasCurrentSession { get; }
        bool HasPendingSession { get; }
        bool HasExpiredSession { get; }
        bool HasAnySession { get; }

        /// <summary>
        /// ignoreTokenStatus is optional and is false when omitted.
        /// </summary>
        Task<bool> UpdateFromRemoteAsync(bool ignoreTokenStatus = false);
        string FullDownloadedDocumentsPath { get; }

        bool IsFirstUpdateCompletedSuccessfully { get; }

        event EventHandler<QLibraryEventArgs> OnLocalDocumentsUpdating;
        event EventHandler<QLibraryEventArgs> OnLocalDocumentsUpdated;
        event EventHandler<QLibraryEventArgs> OnLocalDocumentsUpdateActionCompleted;

        event EventHandler<QLibraryEventArgs> OnRepositoryDocumentsUpdating;
        event EventHandler<QLibraryEventArgs> OnRepositoryDocumentsUpdated;
        event EventHandler<QLibraryEventArgs> OnRepositoryDocumentsUpdateActionCompleted;

        event EventHandler<QLibraryEventArgs> OnDocumentDownloading;
        event EventHandler<QLibraryEventArgs> OnDocumentDownloaded;
        event EventHandler<QLibraryEventArgs> OnDocumentDownloadActionCompleted;

        event EventHandler<QLibraryEventArgs> OnDocumentDeleting;
        event EventHandler<QLibraryEventArgs> OnDocumentDeleted;
        event EventHandler<QLibraryEventArgs> OnDocumentDeleteActionCompleted;

        event EventHandler<QLibraryEventArgs> OnDocumentUpdating;
        event EventHandler<QLibraryEventArgs> OnDocumentUpdated;
        event EventHandler<QLibraryEventArgs> OnDocumentUpdateActionCompleted;

        event EventHandler<QLibraryEventArgs> OnDocumentOpening;
        event EventHandler<QLibraryEventArgs> OnDocumentOpened;
        event EventHandler<QLibraryEventArgs> OnDocumentOpenActionCompleted;

        /// <summary>
        /// Download progress uses its own QLibraryDownloadProgressEventArgs instead of
        /// QLibraryEventArgs. Disk-full errors have a single event, with no -ing or completed
        /// counterpart.
        /// </summary>
        event EventHandler<QLibraryDownloadProgressEventArgs> OnModuleDownloadProgressChanged;

        event EventHandler<QLibraryEventArgs> OnDiskFullError;

        /// <summary>
        /// Reset returns Task&lt;bool&gt;, while UpdateDocumentsAsync returns a plain Task with no
        /// result.
        /// </summary>
        Task<bool> Reset();
        Task UpdateDocumentsAsync();

        /// <summary>
        /// The overload that takes a record is synchronous. The Guid overloads are asynchronous and
        /// take forceDownload, and one of them also takes a referenced model string.
        /// </summary>
        QDocumentRoot LoadDocument(QLearningModule documentRecord);
        Task<QDocumentRoot> LoadDocument(Guid documentId, bool forceDownload);
        Task<QDocumentRoot> LoadDocument(Guid documentId, bool forceDownload, string referencedModel);

        /// <summary>
        /// The record overload returns a bool, while the Guid overload returns a QLearningModule.
        /// </summary>
        Task<bool> DownloadDocumentAsync(QLearningModule documentRecord);
        Task<QLearningModule> DownloadDocumentAsync(Guid documentId);
        Task<bool> DownloadAllModulesAsync();

        Task<bool> DeleteDocumentAsync(QLearningModule documentRecord);

        Task<bool> UpdateDocumentAsync(QLearningModule documentRecord);

        Task<bool> IsUpdateAvailable(QLearningModule module);

        /// <summary>
        /// Takes a QDocumentRecord rather than the QLearningModule used by the other document
        /// methods.
        /// </summary>
        string GetDocumentName(QDocumentRecord documentRecord);

        /// <summary>
        /// Returns a new List of groups, whereas SortLibraryGroups and the group-removal methods
        /// return void.
        /// </summary>
        List<QLibraryLearningModuleGroup> SearchLibraryGroups(string searchQuery);

        void SortLibraryGroups(QLibrarySortType sortType);

        void RemoveLearningModuleGroup(QLibraryLearningModuleGroup group);

        void UpdateLearningModuleGroupWithoutRemote();
    }

    /// <summary>
    /// Collection view events: RefreshLibrary uses plain EventArgs, and the module events use
    /// QLibraryEventArgs.
    /// </summary>
    public interface IQLibraryCollectionView
    {
        event EventHandler RefreshLibrary;
        event EventHandler<QLibraryEventArgs> LocalModulesUpdated;
        event EventHandler<QLibraryEventArgs> RemoteModulesUpdated;
        event EventHandler<QLibraryEventArgs> ModuleDownloaded;
        event EventHandler<QLibraryEventArgs> ModuleUpdated;
        event EventHandler<QLibraryEventArgs> ModuleDeleted;
    }

    public enum QDocumentAccessLevel
    {
        Public,
        Private,
        Group
    }

    public enum QLibraryDocumentSource
    {
        Local,
        Repository
    }
}

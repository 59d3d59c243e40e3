using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using System.Xml;
using System.Text;
using System.Collections.Immutable;
using System.Net;
using System.Reflection;
using Newtonsoft.Json;
using System.IO;
using Cyvator.qdex.Core.Account;
using Cyvator.qdex.Core.Parser;
using Cyvator.qdex.Core.State;
using Cyvator.qdex.Core.Files;
using Cyvator.qdex.Core.Services;
using Cyvator.qdex.Core.Utilities;
using Cyvator.qdex.Core.Style;
using Unity;

namespace Cyvator.qdex.Core.Library
{
    internal class QLibraryManager : IQLibraryManager
    {
        enum LibraryDocumentOperation
        {
            Download,
            Updat,
        }

        const int MaxRecentModules = 10;

        // http://msdn.microsoft.com/en-us/library/windows/desktop/ms681382(v=vs.85).aspx
        const int ErrorDiskFull = 112;                                              // The disk is full.
        const int ErrorHandleDiskFull = 39;                                         // The disk is full. 

        // Local folder to hold all the downloaded learning modules.
        const string LocalDocumentsFolder = "Downloaded Documents/";                // Relative to the Documents folder

        // Embedded content
        const string EmbeddedDocumentsFileName = "embedded_documents.txt";
        const string DocumentEmbeddedUriScheme = "resource://";
        const string DocumentEmbeddedUriHost = "qdex.Play.Core";
        const string DocumentEmbeddedResourceIdentifier = "Cyvator.qdex.Play.Core.Embedded.Modules.";
        const string GroupEmbeddedResourceIdentifier = "Cyvator.qdex.Play.Core.Embedded.Groups.";
        const string EmbeddedContentFileName = "embedded_content.json";

        // Default localized names for library sections (these can be modified by client applications).
        static readonly string DefaultLocalDocumentsSectionTitle = CoreResources.LocalDocumentsSectionTitle;
        static readonly string DefaultRepositoryDocumentsSectionTitle = CoreResources.RepositoryDocumentsSectionTitle;

        // Allocate a QLibraryManger singleton only when needed.
        static readonly Lazy<QLibraryManager> instance = new Lazy<QLibraryManager>(() => new QLibraryManager
        {
            firstUpdate = true,
            processEmbeddedChanges = true,

            IsActive = true,
        });

        // Used to invalidate preloaded images for embedded content.
        // Represents all the module IDs that are requested to be embedded via QAssemblyMap.Assemblies.
        static readonly IReadOnlyList<string> embeddedModuleIds = QAssembly.GetResourceNames(DocumentEmbeddedUriHost, true)
            .Where(r => r.StartsWith(DocumentEmbeddedResourceIdentifier, StringComparison.OrdinalIgnoreCase))
            .Select(r =>
            {
                return Path.GetFileNameWithoutExtension(r.Substring(DocumentEmbeddedResourceIdentifier.Length));
            })
            .ToList()
            .AsReadOnly();

        // Map of module ids to weak remote caches
        readonly Dictionary<Guid, QDocumentRecord> remoteModuleCache = new Dictionary<Guid, QDocumentRecord>();

        readonly Lazy<IQFeedbackManager> feedbackManager;
        readonly Lazy<IQEmptyLibraryManager> emptyLibraryManager;
        readonly IQDirectory directory;
        readonly IQFile file;
        readonly IQZipFile zipFile;
        readonly IQStateManager stateManager;

        ConcurrentDictionary<Guid, LibraryDocumentOperation> operationInProgressDocuments;
        bool firstUpdate;
        bool processEmbeddedChanges;
        string relativeDownloadedDocumentsFolderPath;

        // Singleton
        public static QLibraryManager Instance => instance.Value;

        // Headless behaviours
        public bool IsRepositoryEnabled { get; set; }
        public bool IsActionsEnabled { get; set; }
        public bool IsActive { get; set; } // For cancelling operations that may take multiple steps.
        public bool IsEmpty => !Groups.Any();

        // Used to extract the embedded content from an assembly.
        public Assembly[] Assemblies { get; set; }

        // Library section titles.
        public string LocalDocumentsSectionTitle { get; set; }
        public string RepositoryDocumentsSectionTitle { get; set; }

        // Library data
        public IReadOnlyDictionary<Guid, QLearningModule> ModuleMap => libraryData.ModuleMap.ToImmutableDictionary();
        public IReadOnlyList<QLearningModule> LocalModules => ModuleMap.Values.Where(m => m.IsDownloaded).ToImmutableList();
        public IReadOnlyList<QLibraryLearningModuleGroup> Groups => libraryData.Groups.ToImmutableList();
        public IReadOnlyList<QSessionDetails> Sessions => libraryData.Sessions.ToImmutableList();

        public IList<QLearningModule> GetModules(QLibraryLearningModuleGroup group)
        {
            var moduleMap = ModuleMap;

            var modules = new List<QLearningModule>();
            foreach (var moduleId in group.ModuleIds)
            {
                if (moduleMap.ContainsKey(moduleId))
                {
                    modules.Add(moduleMap[moduleId]);
                }
            }

            return modules;
        }

        public bool HasCurrentSession => Sessions.Any(s => s.IsCurrent);
        public bool HasPendingSession => Sessions.Any(s => s.IsPending);
        public bool HasExpiredSession => Sessions.Any(s => s.IsExpired);
        public bool HasAnySession => Sessions.Any();

        string FullDownloadedDocumentsFolderPath => Path.Combine((QContext.FileManager
            ?? QContext.Container.Resolve<IQFileManager>()).WorkingDirectory, relativeDownloadedDocumentsFolderPath);
        string FullEmbeddedDocumentListFilePath => Path.Combine((QContext.FileManager
            ?? QContext.Container.Resolve<IQFileManager>()).WorkingDirectory, LocalDocumentsFolder, EmbeddedDocumentsFileName);
        public string FullDownloadedDocumentsPath => Path.Combine((QContext.FileManager
            ?? QContext.Container.Resolve<IQFileManager>()).WorkingDirectory, LocalDocumentsFolder);

        public bool IsFirstUpdateCompletedSuccessfully { get; private set; }

        QLibraryData libraryData = new QLibraryData();

        #region Notification methods

        public event EventHandler<QLibraryEventArgs> OnLocalDocumentsUpdating;
        public event EventHandler<QLibraryEventArgs> OnLocalDocumentsUpdated;
        public event EventHandler<QLibraryEventArgs> OnLocalDocumentsUpdateActionCompleted;

        public event EventHandler<QLibraryEventArgs> OnRepositoryDocumentsUpdating;
        public event EventHandler<QLibraryEventArgs> OnRepositoryDocumentsUpdateActionCompleted;
        public event EventHandler<QLibraryEventArgs> OnRepositoryDocumentsUpdated;

        public event EventHandler<QLibraryEventArgs> OnDocumentDownloading;
        public event EventHandler<QLibraryEventArgs> OnDocumentDownloaded;
        public event EventHandler<QLibraryEventArgs> OnDocumentDownloadActionCompleted;

        public event EventHandler<QLibraryEventArgs> OnDocumentDeleting;
        public event EventHandler<QLibraryEventArgs> OnDocumentDeleted;
        public event EventHandler<QLibraryEventArgs> OnDocumentDeleteActionCompleted;

        public event EventHandler<QLibraryEventArgs> OnDocumentUpdating;
        public event EventHandler<QLibraryEventArgs> OnDocumentUpdated;
        public event EventHandler<QLibraryEventArgs> OnDocumentUpdateActionCompleted;

        public event EventHandler<QLibraryEventArgs> OnDocumentOpening;
        public event EventHandler<QLibraryEventArgs> OnDocumentOpened;
        public event EventHandler<QLibraryEventArgs> OnDocumentOpenActionCompleted;

        public event EventHandler<QLibraryDownloadProgressEventArgs> OnModuleDownloadProgressChanged;

        public event EventHandler<QLibraryEventArgs> OnDiskFullError;
        void NotifyLocalDocumentsUpdating()
        {
            var handler = OnLocalDocumentsUpdating;
            handler?.Invoke(this, new QLibraryEventArgs(null, null));
        }

        void NotifyLocalDocumentsUpdated()
        {
            SortLibraryGroups(stateManager.CurrentAppState.CurrentLibrarySortType);
            var handler = OnLocalDocumentsUpdated;
            handler?.Invoke(this, new QLibraryEventArgs(null, null));
        }

        void NotifyLocalDocumentsUpdateActionCompleted()
        {
            var handler = OnLocalDocumentsUpdateActionCompleted;
            handler?.Invoke(this, new QLibraryEventArgs(null, null));
        }

        void NotifyRepositoryDocumentsUpdating()
        {
            var handler = OnRepositoryDocumentsUpdating;
            handler?.Invoke(this, new QLibraryEventArgs(null, null));
        }

        void NotifyRepositoryDocumentsUpdated()
        {
            SortLibraryGroups(stateManager.CurrentAppState.CurrentLibrarySortType);
            var handler = OnRepositoryDocumentsUpdated;
            handler?.Invoke(this, new QLibraryEventArgs(null, null));
        }

        void NotifyRepositoryDocumentsUpdateActionCompleted()
        {
            var handler = OnRepositoryDocumentsUpdateActionCompleted;
            handler?.Invoke(this, new QLibraryEventArgs(null, null));
        }

        void NotifyDocumentDownloading(QLearningModule module)
        {
            var handler = OnDocumentDownloading;
            handler?.Invoke(this, new QLibraryEventArgs(module, null));
        }

        void NotifyDocumentDownloaded(QLearningModule module)
        {
            var handler = OnDocumentDownloaded;
            handler?.Invoke(this, new QLibraryEventArgs(module, null));
        }

        void NotifyDocumentDownloadActionCompleted(QLearningModule module)
        {
            var handler = OnDocumentDownloadActionCompleted;
            handler?.Invoke(this, new QLibraryEventArgs(module, null));
        }

        void NotifyDocumentDeleting(QLearningModule module)
        {
            var handler = OnDocumentDeleting;
            handler?.Invoke(this, new QLibraryEventArgs(module, null));
        }

        void NotifyDocumentDeleted(QLearningModule module)
        {
            var handler = OnDocumentDeleted;
            handler?.Invoke(this, new QLibraryEventArgs(module, null));
        }

        void NotifyDocumentDeleteActionCompleted(QLearningModule module)
        {
            var handler = OnDocumentDeleteActionCompleted;
            handler?.Invoke(this, new QLibraryEventArgs(module, null));
        }

        void NotifyDocumentUpdating(QLearningModule module)
        {
            var handler = OnDocumentUpdating;
            handler?.Invoke(this, new QLibraryEventArgs(module, null));
        }

        void NotifyDocumentUpdated(QLearningModule module)
        {
            var handler = OnDocumentUpdated;
            handler?.Invoke(this, new QLibraryEventArgs(module, null));
        }

        void NotifyDocumentUpdateActionCompleted(QLearningModule module)
        {
            var handler = OnDocumentUpdateActionCompleted;
            handler?.Invoke(this, new QLibraryEventArgs(module, null));
        }

        void NotifyDocumentOpening(QLearningModule module)
        {
            var handler = OnDocumentOpening;
            handler?.Invoke(this, new QLibraryEventArgs(module, null));
        }

        void NotifyDocumentOpened(QLearningModule module)
        {
            var handler = OnDocumentOpened;
            handler?.Invoke(this, new QLibraryEventArgs(module, null));
        }

        void NotifyDocumentOpenActionCompleted(QLearningModule module)
        {
            var handler = OnDocumentOpenActionCompleted;
            handler?.Invoke(this, new QLibraryEventArgs(module, null));
        }

        void NotifyModuleDownloadProgressChanged(int currentValue, int maximumValue)
        {
            var handler = OnModuleDownloadProgressChanged;
            handler?.Invoke(this, new QLibraryDownloadProgressEventArgs(currentValue, maximumValue));
        }

        void NotifyDiskFullError(QLearningModule module, Action action)
        {
            var handler = OnDiskFullError;
            handler?.Invoke(this, new QLibraryEventArgs(module, action));
        }
        #endregion

        // One and only singleton instance.
        QLibraryManager()
        {
            // Allow repository and document actions by default.
            IsRepositoryEnabled = true;
            IsActionsEnabled = true;

            LocalDocumentsSectionTitle = DefaultLocalDocumentsSectionTitle;
            RepositoryDocumentsSectionTitle = DefaultRepositoryDocumentsSectionTitle;

            file = QContext.Container.Resolve<IQFile>();
            directory = QContext.Container.Resolve<IQDirectory>();
            zipFile = QContext.Container.Resolve<IQZipFile>();
            stateManager = QContext.Container.Resolve<IQStateManager>();

            stateManager.PerformMigrations();
            QContext.Container.Resolve<IQAccountManager>().PerformMigrations();

            operationInProgressDocuments = new ConcurrentDictionary<Guid, LibraryDocumentOperation>();

            CreateDownloadedDocumentsDirectory();
            CreateEmbeddedDocumentListFile();

            feedbackManager = QContext.Container.Resolve<Lazy<IQFeedbackManager>>();

            emptyLibraryManager = new Lazy<IQEmptyLibraryManager>(() => QContext.Container.Resolve<IQEmptyLibraryManager>());
        }

        void SaveLibraryData()
        {
            stateManager.SaveLibraryData(libraryData);
        }

        void LoadLibraryData()
        {
            // Set initial state
            libraryData = stateManager.LoadLibraryData();

            // For state migration. Set LibraryState if LocalDateModified is set.
            foreach (var module in LocalModules)
            {
                if (module.LocalDateModified != null)
                {
                    module.LibraryState = QLibraryState.Downloaded;
                }
            }
        }

        public async Task<bool> Reset()
        {
            // Restore the Public group to its known state
            var publicGroup = Groups.FirstOrDefault(g => g.GroupType == QLearningModuleGroupType.Public);
            if (publicGroup != null)
            {
                libraryData.Groups = new List<QLibraryLearningModuleGroup> { publicGroup };
                libraryData.ModuleMap =
                    ModuleMap.Where(pair => publicGroup.ModuleIds.Contains(pair.Key)).ToDictionary(x => x.Key, x => x.Value);
            }
            // Nothing to restore, clear everything
            else
            {
                libraryData.ModuleMap.Clear();
                libraryData.Groups.Clear();
            }

            // Just whack the Sessions
            libraryData.Sessions.Clear();

            // Update
            await UpdateDocumentsAsync();

            return true;
        }

        async Task PreloadCoverImage(Guid moduleId, string coverImageUrl)
        {
            if (string.IsNullOrWhiteSpace(coverImageUrl))
                return;

            var imageParameters = new QImageParameters
            {
                ReferenceId = moduleId.ToString(),

                UseErrorPlaceholder = true,

                RoundedCornerRadius = (10f * (float)QContext.Device.ScreenDensity),//This is an std of 10dp we use for everything
                RoundTopLeftCorner = true,
                RoundTopRightCorner = true
            };

            var imageService = QContext.ImageService ?? QContext.Container.Resolve<IQImageService>();
            await imageService.PreloadImageAsync(coverImageUrl, imageParameters);
        }

        async Task InvalidateImageCacheEntries(string path)
        {
            var imageService = QContext.ImageService ?? QContext.Container.Resolve<IQImageService>();

            var paths = Directory.GetFiles(path, "*.*", System.IO.SearchOption.AllDirectories);

            foreach (var p in paths)
            {
                var ext = System.IO.Path.GetExtension(p);

                switch (ext)
                {
                    case ".gif":
                    case ".png":
                    case ".jpeg":
                    case ".jpg":
                    case ".bmp":
                    case ".tif":
                    case ".tiff":
                        await imageService.InvalidateUrlAsync(p, true);
                        break;

                    default:
                        break;
                }
            }
        }

        #region Embedded content

        async Task LoadEmbeddedContentAsync()
        {
            var resourceText = await QAssembly.GetResourceStringAsync(DocumentEmbeddedUriHost, GroupEmbeddedResourceIdentifier + EmbeddedContentFileName, true);
            if (resourceText == null)
            {
                QAlertService.Show("Embedded content is requested but no content listing is available.", "Embedding Error", false, null);
                return;
            }

            var response = JsonConvert.DeserializeObject<QLearningModuleGroupsResponse>(
                JsonConvert.DeserializeObject<Dictionary<string, object>>(resourceText)["data"].ToString()
            );

            var modules = response.Modules.Select(m => new QLearningModule(m)).ToImmutableDictionary(k => k.ID.ToString(), v => v);

            // Set the default LocalDateModified
            modules.ForEach(m => m.Value.LocalDateModified = m.Value.DateModified);

            var moduleMap = ModuleMap;
            foreach (var module in modules.Values)
            {
                var moduleId = module.ID;

                if (moduleMap.ContainsKey(moduleId))
                {
                    var localModule = moduleMap[moduleId];

                    var remoteModuleUpdated = module.DateModified;
                    if (remoteModuleUpdated != null)
                    {
                        var localModuleUpdated = localModule.DateModified;
                        if (localModuleUpdated != null
                            && remoteModuleUpdated > localModuleUpdated)
                        {
                            localModule.Synchronize(module);
                            localModule.BundleUrl = module.BundleUrl;
                            localModule.CoverImageUrl = module.CoverImageUrl;
                            localModule.LibraryState = QLibraryState.Downloaded;
                        }
                    }
                }
                else
                {
                    libraryData.ModuleMap.Add(moduleId, module);
                    module.LibraryState = QLibraryState.Downloaded;
                }
            }

            libraryData.Groups = response.Groups.Select(g => new QLibraryLearningModuleGroup().Synchronize(g, ModuleMap)).ToList();

            SaveLibraryData();

            // Check for errors
            var requestedButNotLoadedIds = modules.Keys.Except(embeddedModuleIds);
            var loadedButNotRequestedIds = embeddedModuleIds.Except(modules.Keys);

            if (requestedButNotLoadedIds.Any())
                QAlertService.Show("There are modules requested by the embedded content list that are not embedded in the app:\n" + string.Join(",\n", requestedButNotLoadedIds), "Embedding Error", false, null);

            if (loadedButNotRequestedIds.Any())
                QAlertService.Show("There are modules embedded in the app that are not used:\n" + string.Join(",\n", loadedButNotRequestedIds), "Embedding Warning", false, null);
        }

        #endregion

        public async Task UpdateDocumentsAsync()
        {
            try
            {
                if (firstUpdate)
                {
                    LoadLibraryData();

                    //Load embedded content
                    if (processEmbeddedChanges)
                    {
                        processEmbeddedChanges = false;
                        await LoadEmbeddedContentAsync();
                    }
                }

                bool success;
                try
                {
                    // Automatic login occurs during the first update.
                    if (firstUpdate)
                    {
                        firstUpdate = false;

                        // This should likely be handled somewhere in QApp
                        if (!Groups.Any() &&
                            QContext.Device.IsNetworkAvailable)
                        {
                            await QContext.AccountManager.AutomaticLogin();
                        }
                    }

                    success = await UpdateFromRemoteAsync(true);
                }
                catch (Exception e)
                {
                    success = false;
                    QLog.Write(this, e.Message + e.StackTrace, QLogLevel.Error);
                }

                // Combine demo content with remote content and offline content
                SynchronizeSpecialGroups();
                SynchronizeDemoContent();

                // If the remote content succeeded mark setup as successful
                if (success)
                {
                    IsFirstUpdateCompletedSuccessfully = true;
                }

                // Save library data if the update from the server succeeded.
                if (success == true)
                {
                    SaveLibraryData();
                }
            }
            catch (Exception e)
            {
                QLog.Write(this, e.Message + e.StackTrace, QLogLevel.Error);
            }
            finally
            {
                NotifyRepositoryDocumentsUpdated();
                NotifyRepositoryDocumentsUpdateActionCompleted();
            }
        }

        void VerifyLocalModules()
        {
            var downloadsPath = Path.Combine(QContext.FileManager.WorkingDirectory, LocalDocumentsFolder);
            var downloadsDir = directory.GetDirectoryInfo(downloadsPath);
            downloadsDir.Refresh();
            if (!downloadsDir.Exists)
                return;
            var dirs = downloadsDir.EnumerateDirectories("*", QSearchOption.TopDirectoryOnly);

            // Get the list of the local modules.
            var localModels = LocalModules;

            // Local modules that have not yet been matched to a directory.
            var localModelsToRemove = new List<QLearningModule>(localModels);

            // Go through all the directories, verifying if there's a corresponding module.
            foreach (var dir in dirs)
            {
                Guid moduleId;
                if (Guid.TryParse(dir.Name, out moduleId))
                {
                    var matchingModule = localModels.FirstOrDefault(m => m.ID == moduleId);
                    if (matchingModule == null)
                    {
                        // All files and directories in a directory are deleted, as well as
                        // the directory itself
                        dir.Delete(true);
                    }
                    else
                    {
                        localModelsToRemove.Remove(matchingModule);
                    }
                }
                else
                {
                    // The files in this directory can't be mapped to a module.
                    // All files and directories in a directory are deleted, as well as
                    // the directory itself
                    dir.Delete(true);
                }
            }

            // Any learning modules left in localModelsToRemove don't have a directory associated with them and should
            // have their downloaded state cleared.
            foreach (var m in localModelsToRemove)
            {
                m.DateLastOpened = null;
                m.LocalDateModified = null;
                m.LibraryState = QLibraryState.Downloadable;
            }
        }

        public async Task<bool> UpdateFromRemoteAsync(bool ignoreTokenStatus = false)
        {
            try
            {
                // Notify that the local list has been updated.
                NotifyRepositoryDocumentsUpdating();

                var device = QContext.Device
                    ?? QContext.Container.Resolve<IQDevice>();
                var accountManager = QContext.Container.Resolve<IQAccountManager>();

                if (!device.IsNetworkAvailable ||
                    !ignoreTokenStatus &&
                    (accountManager.LoginStatus == QAccountLoginStatus.ExpiredRefreshToken ||
                     accountManager.LoginStatus == QAccountLoginStatus.AccessTokenNeedsRefreshing)
                    )
                {
                    return false;
                }

                // First, let's fetch all the available documents.
                var repositoryClient = QContext.Container.Resolve<IQRepositoryClient>();
                var response = await repositoryClient.GetLearningModuleGroupsResponseAsync().ConfigureAwait(false);
                if (response.Value == null)
                {
                    var reason = GenerateUserFacingMessage(response.Error);
                    QLog.Write(this, string.Format(CoreResources.GenericCannotRetrieveRepositoryGroups_Reason, reason), QLogLevel.Error);
                    throw new QException(string.Format(CoreResources.CannotRetrieveRepositoryGroupsAlertMessage_Info_Message, CoreResources.RepositoryRequestFailed, reason));
                }

                // Match document records to learning modules, create missing learning modules
                SynchronizeModuleData(response.Value.Modules);

                // Given modules, populate groups with modules, create/delete any missing/extra groups
                SynchronizeGroupData(response.Value.Groups);

                // Synchronize session data
                SynchronizeSessionData(response.Value.Sessions);

                return true;
            }
            catch (Exception e)
            {
                QLog.LogException(this, e, QLogLevel.Error);
                return false;
            }
            finally
            {
                NotifyRepositoryDocumentsUpdated();
            }
        }

        void SynchronizeModuleData(IEnumerable<QDocumentRecord> remoteModules)
        {
            var moduleMap = ModuleMap;

            // Extract new modules from the repository response into QLearningModule objects while synchronizing existing modules
            var newModules = new List<QLearningModule>();
            foreach (var remoteModule in remoteModules)
            {
                if(IsActive == false)
                {
                    return;
                }
                if (moduleMap.ContainsKey(remoteModule.ID))
                {
                    // Synchronize QDocumentRecord data into its corresponding QLearningModule. The QLearningModule won't be added to
                    // LibraryData until we see that it should be added to a group.
                    var synchronizedModule = moduleMap[remoteModule.ID];
                    synchronizedModule.Synchronize(remoteModule);
                    if (string.IsNullOrEmpty((synchronizedModule).BundleUrl))
                    {
                        synchronizedModule.BundleUrl = remoteModule.BundleUrl;
                    }
                }
                else
                {
                    var newModule = new QLearningModule(remoteModule);
                    newModule.BundleUrl = remoteModule.BundleUrl;
                    newModules.Add(newModule);

                    libraryData.ModuleMap[newModule.ID] = newModule;
                }
            }

            var remoteModuleIds = remoteModules.Select(m => m.ID);
            var missingModuleIds = moduleMap.Keys.Except(remoteModuleIds);

            // Remove modules that are missing from the repository if they don't exist in the file system.
            foreach (var moduleId in missingModuleIds)
            {
                if(IsActive == false)
                {
                    return;
                }
                var learningModule = moduleMap[moduleId];
                if (!learningModule.IsDownloaded)
                {
                    // MODULE MAP WAS CHANGED TO REFLECT ONLY LIBRARY MODULES
                    libraryData.ModuleMap.Remove(learningModule.ID);
                }
            }

            // Write to disk
            SaveLibraryData();
        }

        void SynchronizeGroupData(IEnumerable<QLearningModuleGroup> remoteGroups)
        {
            var synchronizedGroups = new List<QLibraryLearningModuleGroup>();

            var moduleMap = ModuleMap;
            var currentGroups = Groups;

            foreach (var remoteGroup in remoteGroups) {
                // Look for a preexisting library group
                if(IsActive == false)
                {
                    return;
                }

                var synchronizedGroup = currentGroups.FirstOrDefault(g => g.Id == remoteGroup.Id);
                if (synchronizedGroup == null)
                {
                    synchronizedGroup = new QLibraryLearningModuleGroup();
                }

                // Synchronize and update cached group
                synchronizedGroup.Synchronize(remoteGroup, moduleMap);

                // Only groups with modules should be added to the library.
                if (synchronizedGroup.ModuleIds.Any())
                {
                    synchronizedGroups.Add(synchronizedGroup);
                }
            }

            // Add remaining local-only groups to the new groups
            var localOnlyGroups = currentGroups.Except(synchronizedGroups);
            foreach (var localOnlyGroup in localOnlyGroups)
            {
                // Reset the module IDs so only downloaded modules are available in this group
                localOnlyGroup.ModuleIds = moduleMap.Where(entry => localOnlyGroup.ModuleIds.Contains(entry.Key) && entry.Value.IsDownloaded).Select(entry => entry.Key).ToList();
                
                // If the group has modules, add the group.
                if (localOnlyGroup.ModuleIds.Any())
                {
                    synchronizedGroups.Add(localOnlyGroup);
                }
            }

            libraryData.Groups = synchronizedGroups;
        }

        // Put the special groups first in a specified order
        void SynchronizeSpecialGroups()
        {
            var currentGroups = new List<QLibraryLearningModuleGroup>(Groups);
            var prioritizedGroups = new List<QLibraryLearningModuleGroup>();

            var emptyLibraryGroup = currentGroups.FirstOrDefault(g => g.GroupType == QLearningModuleGroupType.EmptyLibrary);
            var featuredGroup = currentGroups.FirstOrDefault(g => g.GroupType == QLearningModuleGroupType.Featured);
            var recentGroup = currentGroups.FirstOrDefault(g => g.GroupType == QLearningModuleGroupType.Recent);
            var myGroup = currentGroups.FirstOrDefault(g => g.GroupType == QLearningModuleGroupType.Mine);
            var publicGroup = currentGroups.FirstOrDefault(g => g.GroupType == QLearningModuleGroupType.Public);
            var feedbackGroup = currentGroups.FirstOrDefault(g => g.GroupType == QLearningModuleGroupType.Feedback);

            if(emptyLibraryGroup != null) { currentGroups.Remove(emptyLibraryGroup); }
            if(featuredGroup != null) { currentGroups.Remove(featuredGroup); }
            if(recentGroup != null) { currentGroups.Remove(recentGroup); }
            if(myGroup != null) { currentGroups.Remove(myGroup); }
            if(publicGroup != null) { currentGroups.Remove(publicGroup); }
            if(feedbackGroup != null) { currentGroups.Remove(feedbackGroup); }

            // Featured is always first
            if (featuredGroup != null) { prioritizedGroups.Add(featuredGroup); }
            if (myGroup != null) { prioritizedGroups.Add(myGroup); }
            if (publicGroup != null) { prioritizedGroups.Add(publicGroup); }

            currentGroups = prioritizedGroups.Concat(currentGroups).ToList();

            // Add feedback group at its position
            if (feedbackManager.Value.ShouldDisplayPrompt)
            {
                // Only add the feedback document to the module map if it doesn't already exist
                var FEEDBACK_DOCUMENT_ID = new Guid("AD3D4DC9-0565-462E-B0FC-EDC58C528C57");
                if (!ModuleMap.ContainsKey(FEEDBACK_DOCUMENT_ID))
                {
                    libraryData.ModuleMap[FEEDBACK_DOCUMENT_ID] = new QFeedbackModule();
                }

                // Create the feedback group is it doesn't exist
                if (feedbackGroup == null) {
                    feedbackGroup = new QLibraryLearningModuleGroup
                    {
                        GroupType = QLearningModuleGroupType.Feedback,
                        Id = Guid.Parse("F9B32459-925A-410E-A16E-B7B0C6A5DA7E"),
                        ModuleIds = new List<Guid> { FEEDBACK_DOCUMENT_ID },
                        DefaultModuleOrder = new List<Guid> { FEEDBACK_DOCUMENT_ID }
                    };
                }

                var feedbackPosition = feedbackManager.Value.Position;
                if(currentGroups.Count > feedbackPosition)
                {
                    currentGroups.Insert(feedbackPosition, feedbackGroup);
                }
                else
                {
                    currentGroups.Add(feedbackGroup);
                }
            }

            libraryData.Groups = currentGroups;
        }

        void SynchronizeSessionData(IEnumerable<QSessionDetails> remoteSessions)
        {
            libraryData.Sessions = remoteSessions.ToList();
        }

        void SynchronizeRecentGroup()
        {
        }

        void SynchronizeDemoContent()
        {
        }

        /// <summary>
        /// Downloads a module in background. No notifications are sent for this type of download.
        /// </summary>
        /// <returns>True if successful, false otherwise.</returns>
        async Task<bool> DownloadModuleSilentlyAsync(QLearningModule module)
        {
            try
            {
                if (!operationInProgressDocuments.TryAdd(module.ID, LibraryDocumentOperation.Download))
                    return false;

                // Attempt to download the document.
                var repositoryClient = QContext.Container.Resolve<IQRepositoryClient>();
                var response = await repositoryClient.DownloadDocumentAsync(module);

                // Setup the module.
                var outputPath = GetDownloadedDocumentsOutputPath(response.Value);
                if (ExtractAndInstallDocument(module, response.Value, outputPath))
                {
                    // Invalidate the cache
                    var fullOutputPath = GetFullOutputPath(outputPath);

                    await InvalidateImageCacheEntries(fullOutputPath);

                    return true;
                }
            }
            catch (IOException ex)
            when ((ex.HResult & 0x0000FFFF) == ErrorDiskFull || (ex.HResult & 0x0000FFFF) == ErrorHandleDiskFull)
            {
                // We're at the point where the disk is full, so there's no point in download any more tests.
                throw ex;
            }
            catch (Exception ex)
            {
                QLog.LogException(this, ex, QLogLevel.Error);
            }
            finally
            {
                LibraryDocumentOperation removedOperation;
                operationInProgressDocuments.TryRemove(module.ID, out removedOperation);
            }

            return false;
        }

        /// <summary>
        /// Updates a module in background. No notifications are sent for this type of update.
        /// </summary>
        async Task<bool> UpdateModuleSilentlyAsync(QLearningModule module)
        {
            try
            {
                if (!operationInProgressDocuments.TryAdd(module.ID, LibraryDocumentOperation.Updat))
                    return false;
                
                // Attempt to download the document.
                var repositoryClient = QContext.Container.Resolve<IQRepositoryClient>();
                var response = await repositoryClient.DownloadDocumentAsync(module);
                var updateOutputPath = GetFullOutputPath(GetDownloadedDocumentsOutputPath(response.Value));

                var temporaryExtractionPath = Path.Combine(QContext.FileManager.TemporaryDirectory, Path.Combine(relativeDownloadedDocumentsFolderPath, Path.GetFileNameWithoutExtension(response.Value)));
                if (ExtractAndInstallDocument(module, response.Value, temporaryExtractionPath))
                {
                    // Move any relevant data over
                    try
                    {
                        // Delete compressed file
                        file.Delete(response.Value);

                        // Delete uncompressed file
                        if (directory.Exists(updateOutputPath))
                        {
                            directory.Delete(updateOutputPath, true);
                        }

                        // Move to final location
                        var destDirectory = Path.Combine(FullDownloadedDocumentsFolderPath, Path.GetFileNameWithoutExtension(response.Value));
                        directory.Move(temporaryExtractionPath, destDirectory);

                        await InvalidateImageCacheEntries(destDirectory);

                        // Update the cover image path - otherwise QImage will generate errors while preloading...
                        if (module.CoverImageUrl != null)
                        {
                            module.CoverImageUrl = module.CoverImageUrl.Replace(temporaryExtractionPath, destDirectory);
                        }

                        return true;
                    }
                    catch (Exception ex)
                    {
                        QLog.LogException(this, ex, QLogLevel.Error);
                    }
                }
            }
            finally
            {
                LibraryDocumentOperation removedOperation;
                operationInProgressDocuments.TryRemove(module.ID, out removedOperation);
            }

            return false;
        }

        /// <summary>
        /// Deletes a module in background. No notifications are sent for this type of update.
        /// </summary>
        bool DeleteModuleSilently(QLearningModule module)
        {
            try
            {
                var downloadedDirectory = directory.GetDirectoryInfo(GetFullLocalPath(module.BundleUrl));
                downloadedDirectory.Refresh();
                if (!downloadedDirectory.Exists)
                    return true;

                var updatePath = GetFullLocalPath(module.BundleUrl);
                if (directory.Exists(updatePath))
                {
                    directory.Delete(GetFullLocalPath(module.BundleUrl), true);
                }
                
                return true;
            }
            catch (Exception ex)
            {
                QLog.LogException(this, ex, QLogLevel.Error);
            }

            return false;
        }

        /// <summary>
        /// Loads a document from the library.
        /// </summary>
        /// <param name="documentId">the Module ID of the document.</param>
        /// <param name="forceDownload">whether the document should be downloaded if it cannot be found locally.</param>
        /// <returns>The learning module root or null.</returns>
        public async Task<QDocumentRoot> LoadDocument(Guid documentId, bool forceDownload)
        {
            try
            {
                var learningModule = await GetLearningModule(documentId, forceDownload);

                // Everything good.
                var root = LoadDocument(learningModule);
                root.LearningModuleId = learningModule.ID;
                return root;
            }
            catch (Exception ex)
            {
                QLog.Write(this, $"Failed to load document with ID {documentId}. Reason: {ex.Message}", QLogLevel.Error);
                QAlertService.Show(string.Format(CoreResources.CannotOpenDocument_Id, documentId));
                return null;
            }
        }

        async Task<QLearningModule> GetLearningModule(Guid documentId, bool forceDownload)
        {
            // A flag to indicate if the first update and if the automatic login happened.
            var wasFirstUpdate = false;
            if (firstUpdate)
            {
                firstUpdate = false;
                wasFirstUpdate = true;

                if (!LocalModules.Any() &&
                     QContext.Device.IsNetworkAvailable &&
                     QContext.AccountManager.LoginStatus != QAccountLoginStatus.LoggedIn)
                { 
                    await QContext.AccountManager.AutomaticLogin();
                }
            }

            // Document was already fetched and stored, so we can just load it and return it.
            var learningModule = LocalModules.FirstOrDefault(m => m.ID == documentId);
            if (learningModule == null)
            {
                QLog.Write(this, $"Document with ID {documentId} was not found in the list of local documents.", QLogLevel.Information);

                // Learning module isn't cached.

                // Exit if the learning module is not downloadable.
                if (!forceDownload)
                {
                    return null;
                }

                // Attempt the download the learning module.
                QLog.Write(this, $"Attempting to download the document with ID {documentId}.", QLogLevel.Information);
                var module = await DownloadDocumentAsync(documentId);

                if (module == null)
                {
                    // Cannot download document.
                    return null;
                }

                // Get the new learning module.
                learningModule = module;

                // Save the module downloaded on firstupdate
                if (wasFirstUpdate && !ModuleMap.ContainsKey(learningModule.ID))
                {
                    libraryData.ModuleMap.Add(learningModule.ID, learningModule);
                    SaveLibraryData();
                }
            }

            return learningModule;
        }

        public async Task<QDocumentRoot> LoadDocument(Guid documentId, bool forceDownload, string referencedModel)
        {
            try
            {
                if (string.IsNullOrEmpty(referencedModel))
                {
                    throw new ArgumentNullException();
                }

                // Give authentication priority over preserved ModuleMap behaviour
                QLearningModule learningModule = null;
                if (ModuleMap.ContainsKey(documentId))
                {
                    learningModule = ModuleMap[documentId];
                }

                if(learningModule == null || !learningModule.IsDownloaded)
                {
                    learningModule = await GetLearningModule(documentId, forceDownload);
                }

                // Everything good. Hop into our model
                var path = FindPathToDocumentXML(GetFullOutputPath(learningModule.BundleUrl));
                var fileInfoModel = file.GetFileInfo(path);
                fileInfoModel.Refresh();
                if (!fileInfoModel.Exists)
                {
                    throw new QException(string.Format(CoreResources.DocumentRecordLocalPathInvalid_Id_Path, learningModule.ID, learningModule.BundleUrl));
                }

                XmlDocument innerDoc = new XmlDocument();
                innerDoc.XmlResolver = null;
                innerDoc.Load(path);

                var referencedElements = referencedModel.Split(new char[] { '.' });
     
                var xPath = new StringBuilder();
                
                foreach (var element in referencedElements)
                {
                    xPath.Append($"//*[@name='{element}']");
                }
                
                // Modules only work in the doc body
                var rootNode = innerDoc.SelectSingleNode(xPath.ToString()) as XmlElement;
                if (rootNode == null)
                {
                    throw new XmlException(CoreResources.XmlElementNotFoundMessage);
                }

                var moduleNodeStyleAttr = rootNode.GetAttributeNode("style");
                if (moduleNodeStyleAttr != null)
                {
                    moduleNodeStyleAttr.Value = QVisibility.Visible.ToString().ToLowerInvariant();
                }

                // Build a new document with the source metadata and the speicfic module node
                XmlElement outerRoot = innerDoc.DocumentElement;
                var metaDataNode = outerRoot["metadata"];
                var docName = outerRoot.GetAttribute("name");

                var newDocument = $@"<?xml version=""1.0"" encoding=""utf-8""?>
                    <document xmlns=""http://resources.learningapps.example/schema/v1/QDocument.xsd"" name=""{docName}"" id=""G{learningModule.ID.ToString().ToUpper().Replace("-", "_")}"">
                        {metaDataNode.OuterXml}
                        <sectionNoTitle>
                            {rootNode.OuterXml}
                        </sectionNoTitle>
                    </document>";

                var root = LoadDocumentFromXmlString(path, newDocument);
                root.LearningModuleId = learningModule.ID;

                return root;
            }
            catch (Exception ex)
            {
                QLog.Write(this, $"Failed to load document with ID {documentId}. Reason: {ex.Message}", QLogLevel.Error);
                QAlertService.Show(string.Format(CoreResources.CannotOpenDocument_Id, documentId));
                return null;
            }
        }

        static QDocumentRoot LoadDocumentFromXmlString(string uri, string content)
        {
            QDocumentRoot root = null;

            var parser = (QDocumentParser)QContext.Container.Resolve(typeof(IQParser));

            using (TextReader reader = new StringReader(content))
            {
                root = parser.Parse(reader, null, null, uri);
            }

            if (root != null)
            {
                root.Open();
            }

            return root;
        }

        QDocumentRoot LoadDocumentXML(string documentFilePath)
        {
            QDocumentRoot learningModuleRoot = null;

            // Exit if there is no path.
            if (string.IsNullOrEmpty(documentFilePath))
            {
                return learningModuleRoot;
            }

            var parser = (IQParser)QContext.Container.Resolve(typeof(IQParser));
            var documentFileUrl = new Uri(documentFilePath);
            learningModuleRoot = parser.Parse(documentFileUrl, null);

            if (learningModuleRoot != null)
                learningModuleRoot.Open();

            return learningModuleRoot;
        }

        /// <summary>
        /// Loads a document from the library.
        /// </summary>
        /// <param name="documentRecord">the document record of the document</param>
        /// <returns>The learning module root or null.</returns>
        public QDocumentRoot LoadDocument(QLearningModule documentRecord)
        {
            QDocumentRoot root = null;

            if (documentRecord == null)
            {
                return root;
            }

            try
            {
                NotifyDocumentOpening(documentRecord);

                // Get the path to the learning module file.
                string documentFilePath;

                try
                {
                    if (documentRecord.BundleUrl == null)
                    {
                        throw new QException(string.Format(CoreResources.MissingDocumentRecordLocalPath_Id, documentRecord.ID));
                    }

                    if (documentRecord.BundleUrl.StartsWith(DocumentEmbeddedUriScheme, StringComparison.Ordinal))
                    {
                        // embedded document, attempt to extract and install
                        if (!ExtractAndInstallDocument(documentRecord, documentRecord.BundleUrl, GetDownloadedDocumentsOutputPath(documentRecord.BundleUrl), false))
                        {
                            throw new QException(string.Format(CoreResources.DocumentRecordLocalPathInvalid_Id_Path, documentRecord.ID, documentRecord.BundleUrl));
                        }

                        var localModule = LocalModules.FirstOrDefault(m => m.ID == documentRecord.ID);
                        if (localModule != null)
                        {
                            localModule.BundleUrl = documentRecord.BundleUrl;
                        
                            SaveLibraryData();
                        }
                    }
                    documentFilePath = FindPathToDocumentXML(GetFullOutputPath(documentRecord.BundleUrl));
                    var fileInfo = file.GetFileInfo(documentFilePath);
                    fileInfo.Refresh();
                    if (!fileInfo.Exists)
                    {
                        throw new QException(string.Format(CoreResources.DocumentRecordLocalPathInvalid_Id_Path, documentRecord.ID, documentRecord.BundleUrl));
                    }
                }
                catch (Exception ex)
                {
                    QLog.Write(this, string.Format(CoreResources.GenericCannotLoadLocalDocument_Id_Path_Reason, documentRecord.ID, documentRecord.BundleUrl ?? string.Empty, ex.Message), QLogLevel.Error);
                    var failTitle = string.Format(CoreResources.CannotLoadLocalDocumentAlertTitle_LocalSectionTitle, CoreResources.LocalDocumentsSectionTitle);
                    QAlertService.Show(string.Format(CoreResources.CannotLoadLocalDocumentAlertMessage_Title, documentRecord.Title), failTitle);
                    return root;
                }

                try
                {
                    // Load the document from a learning model path
                    root = LoadDocumentXML(documentFilePath);
                    root.LearningModuleId = documentRecord.ID;
                }
                catch (QException ex)
                {
                    QLog.Write(this, string.Format(CoreResources.GenericCannotLoadLocalDocument_Id_Path_Reason, documentRecord.ID, documentRecord.BundleUrl, ex.Message), QLogLevel.Error);
                    var failTitle = string.Format(CoreResources.CannotLoadLocalDocumentParsingErrorAlertMessage_Title, GetDocumentName(documentRecord));
                    QException.Alert(new QException(this, failTitle, ex) { AlertMessage = failTitle }, false);
                    return root;
                }
                catch (Exception ex)
                {
                    QLog.Write(this, string.Format(CoreResources.GenericCannotLoadLocalDocument_Id_Path_Reason, documentRecord.ID, documentRecord.BundleUrl, ex.Message), QLogLevel.Error);
                    var failTitle = string.Format(CoreResources.CannotLoadLocalDocumentAlertTitle_LocalSectionTitle, CoreResources.LocalDocumentsSectionTitle);
                    QAlertService.Show(string.Format(CoreResources.CannotLoadLocalDocumentAlertMessage_Title, GetDocumentName(documentRecord)), failTitle);
                    return root;
                }

                // We log the last opened date for all type of documents.
                documentRecord.DateLastOpened = DateTime.Now;
                SaveLibraryData();
                NotifyRepositoryDocumentsUpdated();
                NotifyDocumentOpened(documentRecord);

                return root;
            }
            finally
            {
                NotifyDocumentOpenActionCompleted(documentRecord);
            }
        }

        public async Task<bool> DownloadDocumentAsync(QLearningModule documentRecord)
        {
            // Exit if no document record was provided.
            if (documentRecord == null)
            {
                return false;
            }

            // Ensure we have network
            if (!QContext.Device.IsNetworkAvailable)
            {
                QAlertService.Show(CoreResources.InternetConnectionRequiredMessage, CoreResources.InternetConnectionRequiredTitle, true, null); //QREQINT-79
                return false;
            }

            // Set document availability state to processing.
            documentRecord.LibraryState = QLibraryState.Processing;
            NotifyDocumentDownloading(documentRecord);

            try
            {
                if (!operationInProgressDocuments.TryAdd(documentRecord.ID, LibraryDocumentOperation.Download))
                {
                    LibraryDocumentOperation currentOperation = LibraryDocumentOperation.Download;
                    operationInProgressDocuments.TryGetValue(documentRecord.ID, out currentOperation);

                    var failTitle = string.Format(CoreResources.CannotDownloadRepositoryDocumentAlertTitle_RepositorySectionTitle, CoreResources.RepositoryDocumentsSectionTitle);
                    var message = string.Format(CoreResources.DocumentOperationInProgress_Title_Operation, documentRecord.Title, currentOperation.ToString().ToLower());

                    QAlertService.Show(message, failTitle);
                    QLog.Write(this, string.Format(CoreResources.GenericCannotDownloadRepositoryDocument_Url_Reason, documentRecord.BundleUrl, message), QLogLevel.Error);
                    return false;
                }

                if (documentRecord == null)
                {
                    return false;
                }

                if (string.IsNullOrEmpty(documentRecord.BundleUrl))
                {
                    QLog.Write(this, string.Format(CoreResources.GenericCannotDownloadRepositoryDocument_Url_Reason, documentRecord.BundleUrl, string.Format(CoreResources.MissingDocumentRecordPackageUrl_Id, documentRecord.ID)), QLogLevel.Error);
                    var failTitle = string.Format(CoreResources.CannotDownloadRepositoryDocumentAlertTitle_RepositorySectionTitle, CoreResources.RepositoryDocumentsSectionTitle);
                    QAlertService.Show(string.Format(CoreResources.CannotDownloadRepositoryDocumentAlertMessage), failTitle, true);
                    return false;
                }

                var repositoryClient = QContext.Container.Resolve<IQRepositoryClient>();
                var response = await repositoryClient.DownloadDocumentAsync(documentRecord);

                var cts = QContext.TaskService.GetCancellationTokenSource(documentRecord.ID.ToString());
                if(cts != null && cts.IsCancellationRequested)
                {
                    LibraryDocumentOperation removedOperation;
                    operationInProgressDocuments.TryRemove(documentRecord.ID, out removedOperation);
                    cts.ThrowAndCleanUpIfCancellationRequested(documentRecord.ID.ToString());
                }

                if (response == null)
                {
                    QLog.Write(this, CoreResources.CannotDownloadRepositoryDocumentAlertMessage, QLogLevel.Error);
                    var failTitle = string.Format(CoreResources.CannotDownloadRepositoryDocumentAlertTitle_RepositorySectionTitle, CoreResources.RepositoryDocumentsSectionTitle);
                    QAlertService.Show(CoreResources.CannotDownloadRepositoryDocumentAlertMessage, failTitle, true);
                    return false;
                }
                else if (response.Value == null)
                {
                    var reason = GenerateUserFacingMessage(response.Error);
                    QLog.Write(this, string.Format(CoreResources.GenericCannotDownloadRepositoryDocument_Url_Reason, documentRecord.BundleUrl, reason), QLogLevel.Error);
                    var failTitle = string.Format(CoreResources.CannotDownloadRepositoryDocumentAlertTitle_RepositorySectionTitle, CoreResources.RepositoryDocumentsSectionTitle);
                    QAlertService.Show(string.Format(CoreResources.CannotDownloadRepositoryDocumentAlertMessage_Info_Message, CoreResources.RepositoryRequestFailed, reason), failTitle, true);
                    return false;
                }

                var outputPath = GetDownloadedDocumentsOutputPath(response.Value);
                if (ExtractAndInstallDocument(documentRecord, response.Value, outputPath))
                {

                    // Mark this document as being the synchronized date modified version
                    documentRecord.LocalDateModified = documentRecord.DateModified;

                    // Invalidate the cache
                    var fullOutputPath = GetFullOutputPath(outputPath);

                    await InvalidateImageCacheEntries(fullOutputPath);

                    NotifyDocumentDownloaded(documentRecord);
                    NotifyLocalDocumentsUpdated();
                    SaveLibraryData();
                    return true;
                }
            }
            finally
            {
                LibraryDocumentOperation removedOperation;
                operationInProgressDocuments.TryRemove(documentRecord.ID, out removedOperation);
                documentRecord.LibraryState = documentRecord.GetCachedLibraryState();

                // We'll notify that we're done downloading, although we might not have done it successfully.
                NotifyDocumentDownloaded(documentRecord);
                NotifyDocumentDownloadActionCompleted(documentRecord);
            }

            return false;
        }

        public async Task<QLearningModule> DownloadDocumentAsync(Guid documentId)
        {
            // Ensure we have network
            if (!QContext.Device.IsNetworkAvailable)
            {
                QAlertService.Show(CoreResources.InternetConnectionRequiredMessage, 
                                   CoreResources.InternetConnectionRequiredTitle, 
                                   true, null); //QREQINT-79
                return null;
            }

            var cts = QContext.TaskService.GetCancellationTokenSource(documentId.ToString());
            cts.ThrowAndCleanUpIfCancellationRequested(documentId.ToString());
            var repositoryClient = QContext.Container.Resolve<IQRepositoryClient>();
            var response = await repositoryClient.GetDocumentAsync(documentId);
            cts.ThrowAndCleanUpIfCancellationRequested(documentId.ToString());

            if (response.Value == null)
            {
                var reason = GenerateUserFacingMessage(response.Error);
                QLog.Write(this, string.Format(CoreResources.GenericCannotGetRepositoryDocument_Url_Reason, documentId, reason), QLogLevel.Error);
                var failTitle = string.Format(CoreResources.CannotGetRepositoryDocumentAlertTitle_RepositorySectionTitle, CoreResources.RepositoryDocumentsSectionTitle);
                QAlertService.Show(CoreResources.CannotDownloadRepositoryDocumentAlertMessage, failTitle);
                return null;
            }

            cts.ThrowAndCleanUpIfCancellationRequested(documentId.ToString());

            QLearningModule learningModule;

            if (ModuleMap.ContainsKey(documentId))
            {
                learningModule = ModuleMap[documentId];
            }
            else
            {
                learningModule = new QLearningModule(response.Value);
            }

            return await DownloadDocumentAsync(learningModule) ? learningModule : null;
        }

        public async Task<bool> DownloadAllModulesAsync()
        {
            var modulesToDownload = ModuleMap.Values.Where(module => !module.IsDownloaded);
            var total = modulesToDownload.Count();

            var current = 0;
            foreach (var module in modulesToDownload)
            {
                if (await DownloadDocumentAsync(module))
                    NotifyModuleDownloadProgressChanged(++current, total);
            }

            return current == total;
        }

        bool ExtractAndInstallDocument(QLearningModule documentRecord, string filename, string extractPath, bool deleteTemporaryFiles = true)
        {
            try
            {
                var outputPath = GetFullOutputPath(extractPath);
                try
                {
                    zipFile.ExtractToDirectory(filename, outputPath);
                }
                catch (Exception ex)
                {
                    QLog.LogException(this, ex, QLogLevel.Error);
                    var failTitle = CoreResources.CannotExtractDocumentAlertTitle;
                    QAlertService.Show(string.Format(CoreResources.CannotExtractDocumentAlertMessage), failTitle);
                    return false;
                }

                // Convert the output path to a project path.
                var path = GetRelativeLocalPath(extractPath);

                // Set the path in the document record.
                documentRecord.BundleUrl = path;

                // Transfer cover image
                QDocumentRecord cachedRemoteDocument;
                if(remoteModuleCache.TryGetValue(documentRecord.ID, out cachedRemoteDocument) 
                    && !string.IsNullOrWhiteSpace(cachedRemoteDocument.CoverImageUrl))
                {
                    var documentPath = FindPathToDocumentXML(outputPath);
                    var coverImagePath = FindPathToCoverImage(documentPath);
                    documentRecord.CoverImageUrl = coverImagePath;
                }

                if (deleteTemporaryFiles)
                {
                    // Delete the downloaded file.
                    file.Delete(filename);
                }
            }
            catch (QParserException ex)
            {
                QLog.LogException(this, ex, QLogLevel.Error);
                var failTitle = CoreResources.CannotInstallDocumentAlertTitle;
                QAlertService.Show(string.Format(CoreResources.CannotInstallDocumentAlertMessage_AppName, CoreResources.AppName), failTitle);
                return false;
            }
            catch (Exception ex)
            {
                QLog.LogException(this, ex, QLogLevel.Error);
                QLog.Write(this, string.Format(CoreResources.GenericCannotExtractAndInstallDownloadedDocument_Title_Reason, documentRecord.Title, ex.Message), QLogLevel.Error);
                var failTitle = CoreResources.CannotExtractAndInstallDownloadedDocumentAlertTitle;
                QAlertService.Show(string.Format(CoreResources.CannotExtractAndInstallDownloadedDocumentAlertMessage_Info_Message, failTitle, ex.Message), failTitle);
                return false;
            }

            return true;
        }

        void CreateDownloadedDocumentsDirectory()
        {
            // Create the relative path.
            relativeDownloadedDocumentsFolderPath = LocalDocumentsFolder;

            var dir = directory.GetDirectoryInfo(FullDownloadedDocumentsFolderPath);
            dir.Refresh();
            if (!dir.Exists)
            {
                directory.CreateDirectory(FullDownloadedDocumentsFolderPath);
            }
        }

        void CreateEmbeddedDocumentListFile()
        {
            // Create an empty text file with no content.
            if (!file.Exists(FullEmbeddedDocumentListFilePath))
            {
                var stream = file.Create(FullEmbeddedDocumentListFilePath);
                stream?.Dispose();
            }
        }

        string GetDownloadedDocumentsOutputPath(string archivePath)
        {
            return Path.Combine(relativeDownloadedDocumentsFolderPath, Path.GetFileNameWithoutExtension(archivePath));
        }

        string GetFullOutputPath(string relativeOutputPath)
        {
            return Path.Combine(QContext.FileManager.WorkingDirectory, relativeOutputPath);
        }

        string GetRelativeLocalPath(string relativeOutputPath)
        {
            // The extracted document should have a document.xml.
            var fileXmlPath = FindPathToDocumentXML(GetFullOutputPath(relativeOutputPath));
            if (string.IsNullOrEmpty(fileXmlPath))
            {
                throw new QException(string.Format(CoreResources.DocumentMissingDocumentXML_DocumentXML, QDocumentRecord.DOCUMENT_XML));
            }
            var localPath = Path.GetDirectoryName(fileXmlPath);
            return GetRelativeLocalPathFromFullLocalPath(localPath);
        }

        string FindPathToDocumentXML(string startPath)
        {
            return QLocalizationUtilities.GetLocalizedResourcePath(QDocumentRecord.DOCUMENT_XML, startPath, stateManager.CurrentAppState.PreferredLocale);
        }

        static string FindPathToCoverImage(string documentPath)
        {
            string path = null;

            using (var document = new XmlTextReader(documentPath))
            {
                document.XmlResolver = null;

                while (document.Read())
                {
                    if (document.NodeType == XmlNodeType.Element)
                    {
                        if (document.Name == "coverImage")
                        {
                            path = document.GetAttribute("src");

                            if (string.IsNullOrWhiteSpace(path))
                                break;
                            
                            path = Path.Combine(Path.GetDirectoryName(documentPath), path);
                            
                            break;
                        }
                    }
                }
            }

            return path;
        }

        string GetFullLocalPath(string relativeLocalPath)
        {
            return Path.Combine(QContext.FileManager.WorkingDirectory, relativeLocalPath);
        }

        string GetRelativeLocalPathFromFullLocalPath(string fullLocalPath)
        {
            return fullLocalPath.Replace(QContext.FileManager.WorkingDirectory.TrimEnd(directory.DirectorySeparatorChar) +
                                         directory.DirectorySeparatorChar,
                                         string.Empty)
                                .Replace(QContext.FileManager.TemporaryDirectory.TrimEnd(directory.DirectorySeparatorChar) +
                                         directory.DirectorySeparatorChar,
                                         String.Empty)
                                ;
        }

        public async Task<bool> DeleteDocumentAsync(QLearningModule documentRecord)
        {
            // Exit if no document record was provided or if we're not
            // authorized to conduct actions on local documents.
            if (documentRecord == null || !IsActionsEnabled)
            {
                return false;
            }

            NotifyDocumentDeleting(documentRecord);

            try
            {
                if (documentRecord.BundleUrl == null || string.IsNullOrEmpty(documentRecord.BundleUrl))
                {
                    throw new QException(string.Format(CoreResources.MissingDocumentRecordLocalPath_Id, documentRecord.ID));
                }

                var documentDirectory = directory.GetDirectoryInfo(GetFullLocalPath(documentRecord.BundleUrl));
                documentDirectory.Refresh();
                if (!documentDirectory.Exists)
                {
                    // Deletion should still work
                    QLog.Write(this, string.Format(CoreResources.DocumentRecordLocalPathInvalid_Id_Path, documentRecord.ID, documentRecord.BundleUrl), QLogLevel.Information);
                }
            }
            catch (Exception ex)
            {
                QLog.Write(this, string.Format(CoreResources.GenericCannotDeleteLocalDocument_Id_Path_Reason, documentRecord.ID, documentRecord.BundleUrl ?? string.Empty, ex.Message), QLogLevel.Error);
                var failTitle = string.Format(CoreResources.CannotDeleteLocalDocumentAlertTitle_LocalSectionTitle, CoreResources.LocalDocumentsSectionTitle);
                QAlertService.Show(string.Format(CoreResources.CannotDeleteLocalDocumentAlertMessage_Title, documentRecord.Title), failTitle);
                NotifyDocumentDeleteActionCompleted(documentRecord);
                return false;
            }

            try
            {
                var updatePath = GetFullLocalPath(documentRecord.BundleUrl);
                if (directory.Exists(updatePath))
                {
                    directory.Delete(GetFullLocalPath(documentRecord.BundleUrl), true);
                }

                documentRecord.LocalDateModified = null;
                documentRecord.DateLastOpened = null;
                documentRecord.LibraryState = QLibraryState.Downloadable;

                // Update the learning modules
                var moduleId = documentRecord.ID;
                var moduleMap = ModuleMap;
                if (moduleMap.ContainsKey(moduleId))
                {
                    var module = moduleMap[moduleId];
                    module.LocalDateModified = null;
                    module.DateLastOpened = null;
                    module.LibraryState = QLibraryState.Downloadable;
                }

                SaveLibraryData();
                NotifyDocumentDeleted(documentRecord);
                NotifyLocalDocumentsUpdated();

                var moduleTitle = string.IsNullOrEmpty(documentRecord.Title)
                    ? QContext.LibraryManager.GetDocumentName(documentRecord)
                    : documentRecord.Title;

                QAlertService.ShowNotification(string.Format(CoreResources.LibraryDocumentTitleDeleted, moduleTitle));
            }
            catch (Exception ex)
            {
                QLog.Write(this, string.Format(CoreResources.GenericCannotDeleteLocalDocument_Id_Path_Reason, documentRecord.ID, documentRecord.BundleUrl, ex.Message), QLogLevel.Error);
                var failTitle = string.Format(CoreResources.CannotDeleteLocalDocumentAlertTitle_LocalSectionTitle, CoreResources.LocalDocumentsSectionTitle);
                QAlertService.Show(string.Format(CoreResources.CannotDeleteLocalDocumentAlertMessage_Title, documentRecord.ID), failTitle);
                return false;
            }
            finally
            {
                NotifyDocumentDeleteActionCompleted(documentRecord);
            }
            return true;
        }

        public async Task<bool> UpdateDocumentAsync(QLearningModule documentRecord)
        {
            // Exit if no document record was provided.
            if (documentRecord == null)
            {
                return false;
            }

            // Ensure we have network
            if (!QContext.Device.IsNetworkAvailable)
            {
                QAlertService.Show(CoreResources.InternetConnectionRequiredMessage, CoreResources.InternetConnectionRequiredTitle, true, null); //QREQINT-79
                return false;
            }

            // Set document availability state to processing.
            documentRecord.LibraryState = QLibraryState.Processing;
            NotifyDocumentUpdating(documentRecord);

            try
            {
                // Check if this operation is already taking place on this document.
                if (!operationInProgressDocuments.TryAdd(documentRecord.ID, LibraryDocumentOperation.Updat))
                {
                    LibraryDocumentOperation currentOperation = LibraryDocumentOperation.Updat;
                    operationInProgressDocuments.TryGetValue(documentRecord.ID, out currentOperation);

                    var failTitle = string.Format(CoreResources.CannotDownloadRepositoryDocumentAlertTitle_RepositorySectionTitle, CoreResources.RepositoryDocumentsSectionTitle);
                    var message = string.Format(CoreResources.ModuleUpdateOperationInProgress_Title, documentRecord.Title);

                    QAlertService.Show(message, failTitle);
                    QLog.Write(this, string.Format(CoreResources.GenericCannotDownloadRepositoryDocument_Url_Reason, documentRecord.BundleUrl, message), QLogLevel.Error);
                    return false;
                }

                // Do we have an internet connection and write access to the local library?
                if (documentRecord == null || !IsRepositoryEnabled || !this.IsActionsEnabled)
                {
                    return false;
                }

                // Try to download the new version.
                var repositoryClient = QContext.Container.Resolve<IQRepositoryClient>();
                var response = await repositoryClient.DownloadDocumentAsync(documentRecord);
                if (string.IsNullOrEmpty(response.Value))
                {
                    var reason = GenerateUserFacingMessage(response.Error);
                    QLog.Write(this, string.Format(CoreResources.GenericCannotDownloadRepositoryDocument_Url_Reason, documentRecord.BundleUrl, reason), QLogLevel.Error);
                    var failTitle = string.Format(CoreResources.CannotDownloadRepositoryDocumentAlertTitle_RepositorySectionTitle, CoreResources.RepositoryDocumentsSectionTitle);
                    QAlertService.Show(string.Format(CoreResources.CannotDownloadRepositoryDocumentAlertMessage), failTitle, true);
                    return false;
                }

                // Remove the archive and existing version of the document (if it exists).
                var updateOutputPath = GetFullOutputPath(GetDownloadedDocumentsOutputPath(response.Value));

                var temporaryExtractionPath = Path.Combine(QContext.FileManager.TemporaryDirectory, Path.Combine(relativeDownloadedDocumentsFolderPath, Path.GetFileNameWithoutExtension(response.Value)));
                if (ExtractAndInstallDocument(documentRecord, response.Value, temporaryExtractionPath))
                {
                    // Move any relevant data over
                    try
                    {
                        // Delete compressed file
                        file.Delete(response.Value);

                        // Delete uncompressed file
                        if (directory.Exists(updateOutputPath))
                        {
                            directory.Delete(updateOutputPath, true);
                        }

                        // Move to final location
                        var destDirectory = Path.Combine(FullDownloadedDocumentsFolderPath, Path.GetFileNameWithoutExtension(response.Value));
                        directory.Move(temporaryExtractionPath, destDirectory);

                        // Update synchronized modules
                        var updatedModule = LocalModules.FirstOrDefault(m => m.ID == documentRecord.ID);
                        if (updatedModule != null)
                        {
                            updatedModule.LocalDateModified = documentRecord.DateModified;
                        }

                        // Update document record
                        documentRecord.LocalDateModified = documentRecord.DateModified;
                        documentRecord.LibraryState = QLibraryState.Downloaded;

                        await InvalidateImageCacheEntries(destDirectory);

                        // Update the cover image path - otherwise QImage will generate errors while preloading...
                        if (documentRecord.CoverImageUrl != null)
                        {
                            documentRecord.CoverImageUrl = documentRecord.CoverImageUrl.Replace(temporaryExtractionPath, destDirectory);
                        }

                        NotifyLocalDocumentsUpdated();
                        SaveLibraryData();
                    }
                    catch (Exception ex)
                    {
                        QLog.Write(this, string.Format(CoreResources.GenericCannotUpdateLocalDocument_Name_Reason, GetDocumentName(documentRecord), ex.Message), QLogLevel.Error);
                        var failTitle = string.Format(CoreResources.CannotUpdateLocalDocumentAlertTitle_LocalSectionTitle, CoreResources.LocalDocumentsSectionTitle);
                        QAlertService.Show(string.Format(CoreResources.CannotUpdateLocalDocumentAlertMessage_Info_Message, CoreResources.LocalDocumentUpdateFailed, ex.Message), failTitle);
                        return false;
                    }

                    documentRecord.LibraryState = QLibraryState.Downloaded;
                    return true;
                }
            }
            finally
            {
                LibraryDocumentOperation removedOperation;
                operationInProgressDocuments.TryRemove(documentRecord.ID, out removedOperation);
                documentRecord.LibraryState = documentRecord.GetCachedLibraryState();

                NotifyDocumentUpdated(documentRecord);
                NotifyDocumentUpdateActionCompleted(documentRecord);
            }

            return false;
        }

        public async Task<bool> IsUpdateAvailable(QLearningModule module)
        {
            var cts = QContext.TaskService.GetCancellationTokenSource(module.ID.ToString());
            cts.ThrowAndCleanUpIfCancellationRequested(module.ID.ToString());
            if (module.IsUpdateAvailable)
            {
                module.LibraryState = QLibraryState.Updateable;
                return true;
            }

            if (!QContext.Device.IsNetworkAvailable)
                return false;

            var repositoryClient = QContext.Container.Resolve<IQRepositoryClient>();
            var responses = await repositoryClient.GetDocumentAsync(module.ID);

            if (responses.Value == null)
            {
                // This won't happen if the server returns a http status code. We may need to add additional handling here for error objects.
                return false;
            }

            cts.ThrowAndCleanUpIfCancellationRequested(module.ID.ToString());
            module.Synchronize(responses.Value);

            return module.IsUpdateAvailable;
        }

        public string GetDocumentName(QDocumentRecord documentRecord)
        {
            return documentRecord?.Title ?? string.Empty;
        }

        string GenerateUserFacingMessage(Exception e)
        {
            if (e == null || e.Message == null)
                return string.Empty;
                
            if (e is WebException && ((WebException)e).Status == WebExceptionStatus.NameResolutionFailure)
            {
                return CoreResources.ConnectFailure;
            }

            if (e is WebException && ((WebException)e).Status == WebExceptionStatus.ConnectFailure)
            {
                return CoreResources.ConnectFailure;
            }
            
            if (e is TaskCanceledException)
            {
                return CoreResources.ConnectFailure;
            }

            if (e.Message.Contains(Convert.ToString((int)HttpStatusCode.InternalServerError)))
            {
                return string.Format(CoreResources.InternalServerError_RepositorySectionTitle, CoreResources.RepositoryDocumentsSectionTitle);
            }

            if (e.Message.Contains(Convert.ToString((int)HttpStatusCode.ServiceUnavailable)))
            {
                return string.Format(CoreResources.ServiceCurrentlyUnavailable_RepositorySectionTitle, CoreResources.RepositoryDocumentsSectionTitle);
            }

            if (e.Message.Contains(Convert.ToString((int)HttpStatusCode.BadRequest)))
            {
                return string.Format(CoreResources.BadRequest_RepositorySectionTitle, CoreResources.RepositoryDocumentsSectionTitle);
            }

            if (e.Message.Contains(Convert.ToString((int)HttpStatusCode.NotFound)))
            {
                return string.Format(CoreResources.NotFound_RepositorySectionTitle, CoreResources.RepositoryDocumentsSectionTitle);
            }

            if (e.Message.Contains(Convert.ToString((int)HttpStatusCode.Forbidden)))
            {
                return string.Format(CoreResources.ForbiddenNotAuthorized_RepositorySectionTitle_Login, CoreResources.RepositoryDocumentsSectionTitle, CoreResources.Login);
            }

            return e.Message;
        }

        public List<QLibraryLearningModuleGroup> SearchLibraryGroups(string searchQuery)
        {
            var results = new List<QLibraryLearningModuleGroup>();

            if (string.IsNullOrEmpty(searchQuery))
            {
                return Groups.ToList();
            }

            foreach (var group in Groups)
            {
                IList<Guid> moduleIds = GetModules(group).Where(m => m.Title.ContainsCaseInsensitive(searchQuery)).Select(m => m.ID).ToList();

                if (moduleIds.Any())
                {
                    // Need a deep copy here
                    var searchedGroup = group.Copy();
                    searchedGroup.ModuleIds = moduleIds;

                    results.Add(searchedGroup);
                }
            }

            return results;
        }

        public void SortLibraryGroups(QLibrarySortType sortType)
        {
            switch (sortType)
            {
                case QLibrarySortType.Default:
                    foreach (var group in Groups)
                    {
                        group.ModuleIds = group.DefaultModuleOrder.ToList();
                    }
                    break;
                case QLibrarySortType.Alphabetical:
                    foreach (var group in Groups)
                    {
                        var modules = GetModules(group).ToList();
                        modules.Sort((x, y) => String.Compare(x.Title, y.Title, StringComparison.CurrentCultureIgnoreCase));
                        group.ModuleIds = modules.Select(m => m.ID).ToList();
                    }
                    break;
                case QLibrarySortType.ReverseAlphabetical:
                    foreach (var group in Groups)
                    {
                        var modules = GetModules(group).ToList();
                        modules.Sort((x, y) => String.Compare(x.Title, y.Title, StringComparison.CurrentCultureIgnoreCase));
                        modules.Reverse();
                        group.ModuleIds = modules.Select(m => m.ID).ToList();
                    }
                    break;
                case QLibrarySortType.DatePublished:
                    foreach (var group in Groups)
                    {
                        var modules = GetModules(group).ToList();
                        modules.Sort((x, y) => -DateTime.Compare(x.DatePublished ?? DateTime.MinValue, y.DatePublished ?? DateTime.MinValue));
                        group.ModuleIds = modules.Select(m => m.ID).ToList();
                    }
                    break;
                case QLibrarySortType.DateUpdated:
                    foreach (var group in Groups)
                    {
                        var modules = GetModules(group).ToList();
                        modules.Sort((x, y) => -DateTime.Compare(x.DateModified ?? DateTime.MinValue, y.DateModified ?? DateTime.MinValue));
                        group.ModuleIds = modules.Select(m => m.ID).ToList();
                    }
                    break;
            }
        }

        public void RemoveLearningModuleGroup(QLibraryLearningModuleGroup group)
        {
            libraryData.Groups.Remove(group);
            SaveLibraryData();
            NotifyRepositoryDocumentsUpdated();
        }

        public void UpdateLearningModuleGroupWithoutRemote()
        {
            NotifyRepositoryDocumentsUpdated();
        }

        void RemoveLearningModuleGroupWithoutUpdatingTable(QLibraryLearningModuleGroup dynamicGroup)
        {
            // Remove library group representation
            libraryData.Groups.Remove(dynamicGroup);
        }
    }
}

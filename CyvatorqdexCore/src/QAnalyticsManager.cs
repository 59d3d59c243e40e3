/*
 * Collects client analytics events in memory, writes them to disk as JSON batches and uploads
 * those batches later. Enqueue adds an event when anonymous usage data is allowed, mirrors it to
 * App Center, and starts a flush once 25 events are queued. Flushes also run every 30 seconds and
 * after a successful login or logout. Each flush writes one file per batch and appends its name to
 * a pending-list file. Uploads run at start-up and every 60 seconds, posting each listed file in
 * turn. The success and file-not-found handlers then delete files and prune the pending list, and
 * two static locks guard the files and the queue.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Newtonsoft.Json;
using Cyvator.qdex.Core.Account;
using Cyvator.qdex.Core.Analytics;
using Cyvator.qdex.Core.Analytics.Types;
using Cyvator.qdex.Core.Communications;
using Cyvator.qdex.Core.Files;
using Cyvator.qdex.Core.State;
using Cyvator.qdex.Core.Timing;
using Unity;

namespace Cyvator.qdex.Core
{
    public class QAnalyticsManager : IQAnalyticsManager
    {
        #region Constants

        // input constants
        private static readonly String ANALYTICS_FOLDER = "Analytics";
        private static readonly String ANALYTICS_FILE_EXTENSION = ".json";
        /// <summary>
        /// 30,000 ms: the recurring flush timer fires every 30 seconds, but it flushes only when
        /// the queue holds events.
        /// </summary>
        private static readonly Int32 FLUSH_TO_DISK_TIMER_INTERVAL = 30000;
        /// <summary>
        /// Text file listing, one per line, the batch files still waiting for upload; the second
        /// constructor can replace this name.
        /// </summary>
        private readonly String pendingAnalyticsFileName = "pending_analytics.txt";
        /// <summary>
        /// 60,000 ms: every minute the upload timer tries to send all pending batch files.
        /// </summary>
        private static readonly Int32 UPLOAD_ANALYTICS_TIMER_INTERVAL = 60000;
        /// <summary>
        /// Batch size. Enqueue starts a flush when the queue reaches 25 events, and each flush
        /// writes at most 25 events per file, so 60 queued events become files of 25, 25 and 10.
        /// </summary>
        private const Int32 ANALYTICS_ENTRY_THRESHOLD = 25;

        #endregion

        #region Static Fields

        /// <summary>
        /// Static, so shared by every instance: guards the batch files, the pending list and
        /// uploadIsInProgress, and is held for the whole of a flush.
        /// </summary>
        private static readonly Object fileLock = new Object();
        /// <summary>
        /// Static lock for analyticsQueue; it is only taken alone or nested inside fileLock.
        /// </summary>
        private static readonly Object collectionLock = new Object();

        #endregion

        #region Static Properties

        /// <summary>
        /// Lazy builds one shared instance on first access of Instance; the public constructors can
        /// still create others, which share the static locks.
        /// </summary>
        private static Lazy<QAnalyticsManager> instance = new Lazy<QAnalyticsManager>(() => { return new QAnalyticsManager(); });
        public static QAnalyticsManager Instance => instance.Value;

        #endregion

        #region Fields

        /// <summary>
        /// Events not yet written to disk; guarded by collectionLock, and an event leaves it only
        /// after its batch file has been written.
        /// </summary>
        private List<QClientAnalyticsEvent>     analyticsQueue;
        /// <summary>
        /// QContext.FileManager is read when the folder path is first needed, which is during
        /// CreateAnalyticsDirectory in Initialize.
        /// </summary>
        private Lazy<IQFileManager>             fileManager;
        private IQFile                          file;
        private IQDirectory                     directory;
        private IQStateManager                  stateManager;
        private IQDevice                        device;
        private IQHttpClient                    httpClient;
        private IQAccountManager                accountManager;
        private IQTimer                         flushToFileTimer;
        private IQTimer                         uploadAnalyticsTimer;
        /// <summary>
        /// File that the next flushed batch goes to; a new name is generated after each batch is
        /// written.
        /// </summary>
        private String                          currentAnalyticsLogFileName;
        /// <summary>
        /// Set to the Analytics folder by CreateAnalyticsDirectory; every full path below depends
        /// on it being set first.
        /// </summary>
        private String                          relativeAnalyticsFolderPath;
        /// <summary>
        /// Set and tested under fileLock so only one upload pass runs at a time.
        /// </summary>
        private Boolean                         uploadIsInProgress;
        private Boolean                         flushToFileIsInProgress;
        /// <summary>
        /// Cached by AnalyticsSource after its first build.
        /// </summary>
        private QClientAnalyticsSource          analyticsSource;

        #endregion

        #region Events

        /// <summary>
        /// Also handled inside this class: the uploaded file is deleted and its name removed from
        /// the pending list.
        /// </summary>
        public event EventHandler<QAnalyticsUploadedEventArgs>          OnPendingAnalyticsUploaded;
        /// <summary>
        /// Also handled inside this class: a FileNotFound failure drops the name from the pending
        /// list, while other reasons leave it there for the next upload pass.
        /// </summary>
        public event EventHandler<QAnalyticsUploadFailedEventArgs>      OnAnalyticsUploadFailure;
        public event EventHandler<QAnalyticsFlushedToFileEventArgs>     OnAnalyticsFlushedToFile;

        #endregion

        #region Properties

        /// <summary>
        /// Analytics folder under the file manager's working directory; relativeAnalyticsFolderPath
        /// must already be set.
        /// </summary>
        public String FullAnalyticsFolderPath
        {
            get
            {
                String workingDirectory = fileManager.Value.WorkingDirectory;
                return System.IO.Path.Combine(workingDirectory, relativeAnalyticsFolderPath);
            }
        }

        public String FullCurrentAnalyticsLogFilePath => System.IO.Path.Combine(FullAnalyticsFolderPath, currentAnalyticsLogFileName);
        public String FullPendingAnalyticsFilePath => System.IO.Path.Combine(FullAnalyticsFolderPath, pendingAnalyticsFileName);
        /// <summary>
        /// Anonymous Guid from the current anon state; used both as the source Id and as the prefix
        /// of every batch file name.
        /// </summary>
        public Guid AnalyticsId => stateManager.CurrentAnonState.AnonymousId;

        protected QClientAnalyticsSource AnalyticsSource
        {
            get
            {
                // Built on first access and then reused, so device details and preferred locale
                // are the values read at that moment; a later locale change is not picked up.
                if (null == analyticsSource)
                {
                    analyticsSource = new QClientAnalyticsSource()
                    {
                        Id = this.AnalyticsId,
                        DeviceId = this.device.DeviceId,
                        DeviceBrand = this.device.Manufacturer,
                        DeviceModel = this.device.Model,
                        ClientName = this.device.ApplicationName,
                        ClientVersion = this.device.ApplicationVersion,
                        OsName = this.device.OSName,
                        OsVersion = this.device.OSVersion,
                        OsLocales = this.device.OSLocales,
                        PreferredLocale = this.stateManager.CurrentAppState.PreferredLocale
                    };
                }

                return analyticsSource;
            }
        }

        #endregion

        #region Constructor(s)

        public QAnalyticsManager()
        {
            Initialize();
        }

        /// <summary>
        /// The field initializer runs first and is then overwritten here, before Initialize uses
        /// the pending-list name.
        /// </summary>
        public QAnalyticsManager(String pendingAnalyticsFileName)
        {
            this.pendingAnalyticsFileName = pendingAnalyticsFileName;
            Initialize();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Wires the internal handlers to this class's own upload events, to login and logout, and
        /// to both timers; RemoveEvents undoes exactly these subscriptions.
        /// </summary>
        private void AddEvents()
        {
            this.OnAnalyticsUploadFailure += Handle_OnAnalyticsUploadFailure;
            this.OnPendingAnalyticsUploaded += Handle_OnPendingAnalyticsUploaded;
            this.accountManager.OnUserLoggedIn += AccountManager_OnUserLoggedIn;
            this.accountManager.OnUserLoggedOut += AccountManager_OnUserLoggedOut;
            this.flushToFileTimer.OnTimerExpired += FlushToFileTimer_OnTimerExpired;
            this.uploadAnalyticsTimer.OnTimerExpired += UploadAnalyticsTimer_OnTimerExpired;
        }

        private void RemoveEvents()
        {
            this.OnAnalyticsUploadFailure -= Handle_OnAnalyticsUploadFailure;
            this.OnPendingAnalyticsUploaded -= Handle_OnPendingAnalyticsUploaded;
            this.accountManager.OnUserLoggedIn -= AccountManager_OnUserLoggedIn;
            this.accountManager.OnUserLoggedOut -= AccountManager_OnUserLoggedOut;
            this.flushToFileTimer.OnTimerExpired -= FlushToFileTimer_OnTimerExpired;
            this.uploadAnalyticsTimer.OnTimerExpired -= UploadAnalyticsTimer_OnTimerExpired;
        }

        /// <summary>
        /// Checks run in order. With no pending list there is nothing to do, and a mobile
        /// connection with mobile uploads disabled, or no network at all, raises a failure with an
        /// empty file name and stops. Otherwise each listed file is uploaded one after another.
        /// </summary>
        private async Task DoUploadPendingAnalytics()
        {
            if (!file.Exists(FullPendingAnalyticsFilePath))
                return;

            if (!stateManager.CurrentAppState.UploadAnalyticsOverMobileConnection &&
                device.CurrentConnectionType == QNetworkConnection.Mobile)
            {
                OnAnalyticsUploadFailure?.Invoke(this, new QAnalyticsUploadFailedEventArgs(QAnalyticsUploadFailedReason.NoSuitableInternetConnectionType, String.Empty));
                return;
            }

            if (!device.IsNetworkAvailable)
            {
                OnAnalyticsUploadFailure?.Invoke(this, new QAnalyticsUploadFailedEventArgs(QAnalyticsUploadFailedReason.NoInternetConnectionAvailable, String.Empty));
                return;
            }

            String[] pendingAnalytics;
            // The list is read once as a snapshot, so the handlers that rewrite the pending file
            // during the loop do not change which files this pass tries.
            lock (fileLock)
                pendingAnalytics = file.ReadAllLines(FullPendingAnalyticsFilePath);

            if (!pendingAnalytics.Any())
                return;

            foreach (String analyticsFileName in pendingAnalytics)
                await UploadAnalytics(analyticsFileName);
        }

        /// <summary>
        /// Callers include the timer and the start-up task; a call made while a pass runs returns
        /// at once without waiting for that pass.
        /// </summary>
        public async Task UploadPendingAnalytics()
        {
            lock (fileLock)
            {
                if (this.uploadIsInProgress)
                    return;

                this.uploadIsInProgress = true;
            }

            try
            {
                await DoUploadPendingAnalytics();
            }
            finally
            {
                // The flag is cleared outside the lock, in a finally block, so later calls still
                // run after DoUploadPendingAnalytics throws.
                this.uploadIsInProgress = false;
            }
        }

        /// <summary>
        /// Posts one batch file as UTF-8 JSON. Only status 200 counts as success; any other status,
        /// such as 201 or 500, and any exception raise UploadAttemptFailed and keep the file
        /// pending. A missing file raises FileNotFound, which prunes its name from the list.
        /// </summary>
        private async Task UploadAnalytics(String analyticsFileName)
        {
            if (!file.Exists(GetFullAnalyticsFilePath(analyticsFileName)))
            {
                OnAnalyticsUploadFailure?.Invoke(this, new QAnalyticsUploadFailedEventArgs(QAnalyticsUploadFailedReason.FileNotFound, analyticsFileName));
                return;
            }

            String analytics;
            lock (fileLock)
                analytics = file.ReadAllText(GetFullAnalyticsFilePath(analyticsFileName));

            StringContent content = new StringContent(analytics, Encoding.UTF8, "application/json");

            try
            {
                HttpResponseMessage responseMessage = await httpClient.PostAsync(QHttpEndpoints.AnalyticsCollectUrl, content, true);
                if (responseMessage.StatusCode == HttpStatusCode.OK)
                {
                    OnPendingAnalyticsUploaded?.Invoke(this, new QAnalyticsUploadedEventArgs(analyticsFileName));
                    return;
                }

                OnAnalyticsUploadFailure?.Invoke(this, new QAnalyticsUploadFailedEventArgs(QAnalyticsUploadFailedReason.UploadAttemptFailed, analyticsFileName));
            }
            catch (Exception ex)
            {
                OnAnalyticsUploadFailure?.Invoke(this, new QAnalyticsUploadFailedEventArgs(QAnalyticsUploadFailedReason.UploadAttemptFailed, analyticsFileName));
                // Logged at Information level and not rethrown, so one failed file does not stop
                // the loop over the rest.
                QLog.Write(this, "Error uploading analytics: " + ex.ToString(), QLogLevel.Information);
            }
        }

        private String GetFullAnalyticsFilePath(String analyticsFileName)
        {
            return System.IO.Path.Combine(FullAnalyticsFolderPath, analyticsFileName);
        }

        /// <summary>
        /// Sets relativeAnalyticsFolderPath before FullAnalyticsFolderPath is built, then creates
        /// the folder only when absent; Refresh makes Exists reflect the disk at this moment.
        /// </summary>
        private void CreateAnalyticsDirectory()
        {
            relativeAnalyticsFolderPath = ANALYTICS_FOLDER;

            var dirInfo = directory.GetDirectoryInfo(FullAnalyticsFolderPath);
            dirInfo.Refresh();
            if (!dirInfo.Exists)
                directory.CreateDirectory(FullAnalyticsFolderPath);
        }

        /// <summary>
        /// When SendAnonymousUsageData is off the event is dropped, reaching neither the queue nor
        /// App Center.
        /// </summary>
        public void Enqueue(QClientAnalyticsEvent analyticsEvent)
        {
            if (!stateManager.CurrentAppState.SendAnonymousUsageData)
                return;

            lock (collectionLock)
            {
                analyticsQueue.Add(analyticsEvent);
                // Sends the same event to App Center on a background task when App Center is
                // enabled. The name is ViewName and Action joined by a plus, so ViewName "Home"
                // with no Action becomes "Home+"; ModuleId, Entity and Value are added only when
                // not empty.
                Task.Run(async () =>
                {
                    var isAnalyticsEnabled = await AppCenter.IsEnabledAsync();
                    if (isAnalyticsEnabled)
                    {
                        Dictionary<String, String> properties = new Dictionary<String, String>();
                        if(analyticsEvent.ModuleId != null)
                        {
                            if (!String.IsNullOrEmpty(analyticsEvent.ModuleId.ToString()))
                                properties.Add("ModuleId", analyticsEvent.ModuleId.ToString());
                        }
                        if (!String.IsNullOrEmpty(analyticsEvent.Entity))
                            properties.Add("Entity", analyticsEvent.Entity);
                        if (!String.IsNullOrEmpty(analyticsEvent.Value))
                            properties.Add("Value", analyticsEvent.Value);
                        Microsoft.AppCenter.Analytics.Analytics.TrackEvent(String.Format("{0}+{1}", analyticsEvent.ViewName, 
                            String.IsNullOrEmpty(analyticsEvent.Action) ? String.Empty : analyticsEvent.Action), properties);
                    }
                    return;
                });
            }

            // At 25 or more events a flush starts on a background task; if a flush is running it
            // waits for fileLock and then writes whatever remains.
            if (analyticsQueue.Count >= ANALYTICS_ENTRY_THRESHOLD)
            {
                Task.Run(() =>
                {
                    FlushAnalyticsToFile();
                });
            }
        }

        /// <summary>
        /// Writes the queue to disk in batches of up to 25 while holding fileLock. Each batch is
        /// serialized with AnalyticsSource, written to the current file and appended to the pending
        /// list. OnAnalyticsFlushedToFile is raised with the lock still held, a new file name is
        /// made, and only then are the batch's events removed. Errors are logged as warnings, and
        /// events not yet removed wait for a later flush.
        /// </summary>
        public void FlushAnalyticsToFile()
        {
            lock (fileLock)
            {
                try
                {
                    // The whole body holds fileLock, so this flag only stops a re-entrant call on
                    // the same thread, for example from an OnAnalyticsFlushedToFile handler.
                    if (this.flushToFileIsInProgress)
                        return;

                    this.flushToFileIsInProgress = true;

                    while (analyticsQueue.Any())
                    {
                        IReadOnlyList<QClientAnalyticsEvent> analyticsToFlush;
                        lock (collectionLock)
                            analyticsToFlush = analyticsQueue.Take(ANALYTICS_ENTRY_THRESHOLD).ToImmutableList();
                        if (!analyticsToFlush.Any())
                            break;

                        QPostAnalyticsRequest analyticsRequest = new QPostAnalyticsRequest()
                        {
                            Source = this.AnalyticsSource,
                            Events = analyticsToFlush.ToList()
                        };

                        String jsonStr = JsonConvert.SerializeObject(analyticsRequest);
                        file.WriteAllText(this.FullCurrentAnalyticsLogFilePath, jsonStr);

                        file.AppendAllText(FullPendingAnalyticsFilePath, currentAnalyticsLogFileName + '\n');
                        this.OnAnalyticsFlushedToFile?.Invoke(this, new QAnalyticsFlushedToFileEventArgs(currentAnalyticsLogFileName, analyticsToFlush.Count));
                        // The next batch gets a freshly generated file name rather than reusing
                        // this one.
                        GenerateNewAnalyticsFileName();

                        lock (collectionLock)
                        {
                            foreach (QClientAnalyticsEvent loggedEvent in analyticsToFlush)
                            {
                                // Events are removed by Id, not by position, so events enqueued
                                // during the write stay queued; an Id no longer present is
                                // skipped.
                                QClientAnalyticsEvent trackedEvent = analyticsQueue.FirstOrDefault(x => x.Id == loggedEvent.Id);
                                if (null != trackedEvent)
                                    analyticsQueue.Remove(trackedEvent);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    QLog.Write(this, ex.Message + ex.StackTrace, QLogLevel.Warning);
                }
                finally
                {
                    this.flushToFileIsInProgress = false;
                }
            }
        }

        /// <summary>
        /// The anonymous Guid, a dot, the UTC time as year-month-day-hour-minute-second plus
        /// ten-thousandths of a second, then .json.
        /// </summary>
        private void GenerateNewAnalyticsFileName() => currentAnalyticsLogFileName = $"{AnalyticsId}.{DateTime.UtcNow.ToString("yyyy-MM-dd-HH-mm-ss-ffff")}{ANALYTICS_FILE_EXTENSION}";

        /// <summary>
        /// Only a missing file is pruned; network and upload failures keep the entry for a retry.
        /// </summary>
        private void Handle_OnAnalyticsUploadFailure(object sender, QAnalyticsUploadFailedEventArgs e)
        {
            if (e.Reason == QAnalyticsUploadFailedReason.FileNotFound)
                RemoveFileFromPendingList(e.AnalyticsFilename);
        }

        /// <summary>
        /// Deletes the uploaded batch file, then removes its name from the pending list.
        /// </summary>
        private void Handle_OnPendingAnalyticsUploaded(object sender, QAnalyticsUploadedEventArgs e)
        {
            file.Delete(GetFullAnalyticsFilePath(e.AnalyticsFilename));
            RemoveFileFromPendingList(e.AnalyticsFilename);
        }

        /// <summary>
        /// A successful login, like a successful logout below, flushes the queue so events
        /// collected so far are written at once.
        /// </summary>
        private void AccountManager_OnUserLoggedIn(object sender, QUserLoginEventArgs e)
        {
            if (e.Success)
                FlushAnalyticsToFile();
        }

        private void AccountManager_OnUserLoggedOut(object sender, QUserLogoutEventArgs e)
        {
            if (e.Success)
                FlushAnalyticsToFile();
        }

        /// <summary>
        /// Runs every 30 seconds; an empty queue skips the flush.
        /// </summary>
        private void FlushToFileTimer_OnTimerExpired()
        {
            if (analyticsQueue.Count > 0)
                FlushAnalyticsToFile();
        }

        /// <summary>
        /// Runs every 60 seconds; the upload runs on a background task so the timer callback
        /// returns at once.
        /// </summary>
        private void UploadAnalyticsTimer_OnTimerExpired()
        {
            Task.Run(async () =>
            {
                await UploadPendingAnalytics();
            });
        }

        /// <summary>
        /// Rewrites the pending list without any line equal to the name, so duplicate entries for
        /// that file all go; the remaining names are collected in full before the same file is
        /// rewritten.
        /// </summary>
        private void RemoveFileFromPendingList(String analyticsFileName)
        {
            lock (fileLock)
            {
                List<String> remainingFiles = file.ReadLines(this.FullPendingAnalyticsFilePath).Where(x => x != analyticsFileName).ToList();
                file.WriteAllLines(FullPendingAnalyticsFilePath, remainingFiles);
            }
        }

        /// <summary>
        /// Order matters: dependencies are resolved first, the folder path is set before any file
        /// name or pending path is used, and the timers start last. Pending files already on disk
        /// are uploaded on a background task.
        /// </summary>
        private void Initialize()
        {
            analyticsQueue = new List<QClientAnalyticsEvent>();
            fileManager = new Lazy<IQFileManager>(() => { return QContext.FileManager; });
            file = QContext.Container.Resolve<IQFile>();
            directory = QContext.Container.Resolve<IQDirectory>();
            accountManager = QContext.Container.Resolve<IQAccountManager>();
            device = QContext.Container.Resolve<IQDevice>();
            httpClient = QContext.Container.Resolve<IQHttpClient>();
            stateManager = QContext.Container.Resolve<IQStateManager>();

            flushToFileTimer = QContext.Container.Resolve<IQTimer>();
            this.flushToFileTimer.MillisecondsDueTime = FLUSH_TO_DISK_TIMER_INTERVAL;
            this.flushToFileTimer.Recurring = true;

            uploadAnalyticsTimer = QContext.Container.Resolve<IQTimer>();
            this.uploadAnalyticsTimer.MillisecondsDueTime = UPLOAD_ANALYTICS_TIMER_INTERVAL;
            this.uploadAnalyticsTimer.Recurring = true;

            AddEvents();
            CreateAnalyticsDirectory();
            // Needs stateManager for AnalyticsId, so it must follow dependency resolution.
            GenerateNewAnalyticsFileName();

            Task.Run(async () =>
            {
                await UploadPendingAnalytics();
            });

            flushToFileTimer.Start();
            uploadAnalyticsTimer.Start();
        }

        #endregion
    }
}

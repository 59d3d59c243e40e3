using System;
using System.Collections.Concurrent;
using System.Reflection;
using Unity;
using Unity.Lifetime;
using Cyvator.qdex.Core.Account;
using Cyvator.qdex.Core.Bindings;
using Cyvator.qdex.Core.Communications;
using Cyvator.qdex.Core.Communications.Classes;
using Cyvator.qdex.Core.Communications.Interfaces;
using Cyvator.qdex.Core.Diagnostics;
using Cyvator.qdex.Core.Files;
using Cyvator.qdex.Core.HTTP;
using Cyvator.qdex.Core.Threading;
using Cyvator.qdex.Core.Timing;
using Cyvator.qdex.Core.Library;
using Cyvator.qdex.Core.Parser;
using Cyvator.qdex.Core.Pager;
using Cyvator.qdex.Core.Sensors;
using Cyvator.qdex.Core.Services;
using Cyvator.qdex.Core.State;
using Unity.Injection;
using Unity.Resolution;

namespace Cyvator.qdex.Core
{
    /// <summary>
    /// Global info about the app. Can access system dependent services
    /// Cannot do any work until it is initialized via Initialize(),
    /// and it cannot do anything after it is terminated via Terminate()
    /// </summary>
    public static class QContext
    {

        #region Private Members

        private static readonly Object containerInstanceLock = new Object();

        /// <summary>
        /// Singleton Unity container. DO NOT REFERENCE THIS ELSEWHERE - USE THE PUBLIC PROPERTY-ACCESSOR.
        /// </summary>
        private static IUnityContainer container = null;

        /// <summary>
        /// True once the container built by the Container getter has all its registrations.
        /// </summary>
        private static volatile bool containerRegistered = false;

        /// <summary>
        /// Each service is resolved from the container on first read only. Reading any of these
        /// before a test sets Container builds and keeps the default container.
        /// </summary>
        private static Lazy<IQDevice> device = new Lazy<IQDevice>(() => Container.Resolve<IQDevice>());
        private static Lazy<IQSensors> sensors = new Lazy<IQSensors>(() => Container.Resolve<IQSensors>());
        private static Lazy<IQShareService> shareService = new Lazy<IQShareService>(() => Container.Resolve<IQShareService>());
        private static Lazy<IQImageService> imageService = new Lazy<IQImageService>(() => Container.Resolve<IQImageService>());
        private static Lazy<IQTaskService> taskService = new Lazy<IQTaskService>(() => Container.Resolve<IQTaskService>());
        private static Lazy<IQAudioService> audioService = new Lazy<IQAudioService>(() => Container.Resolve<IQAudioService>());
        private static Lazy<IQAccountManager> accountManager = new Lazy<IQAccountManager>(() => Container.Resolve<IQAccountManager>());
        private static Lazy<IQFileManager> fileManager = new Lazy<IQFileManager>(() => Container.Resolve<IQFileManager>());
        private static Lazy<IQLibraryManager> libraryManager = new Lazy<IQLibraryManager>(() => Container.Resolve<IQLibraryManager>());
        private static Lazy<IQStateManager> stateManager = new Lazy<IQStateManager>(() => Container.Resolve<IQStateManager>());
        private static Lazy<IQDiagnosticsManager> diagnosticsManager = new Lazy<IQDiagnosticsManager>(() => Container.Resolve<IQDiagnosticsManager>());
        private static Lazy<IQAnalyticsManager> analyticsManager = new Lazy<IQAnalyticsManager>(() => Container.Resolve<IQAnalyticsManager>());
        private static Lazy<IQHttpEndpointManager> endpointManager = new Lazy<IQHttpEndpointManager>(() => Container.Resolve<IQHttpEndpointManager>());

        #endregion
        #region Public Members

        /// <summary>
        /// This is to let the consumers know which version of the library they are referencing
        /// </summary>
        public static Version Version { get; private set; } = typeof(QContext).GetTypeInfo().Assembly.GetName().Version;

        /// <summary>
        /// Create a singleton instance if the container is not set already from unit tests or other mechanism
        /// </summary>
        public static IUnityContainer Container
        {
            // Double-checked creation. The outer test skips the lock once the container exists and is registered,
            // and the inner test stops two racing threads from both building and registering one.
            get
            {
                if (!containerRegistered || container == null)
                {
                    lock (containerInstanceLock)
                    {
                        if (container == null)
                        {
                            containerRegistered = false;
                            container = new UnityContainer();
                            // Registration runs before PostInitialize, so a PostInitialize hook
                            // can override or add registrations on the fully populated container.
                            RegisterTypes();
                            // This runs inside the lock. A hook that reads Container again gets
                            // the half-built instance, because the field is already assigned.
                            PostInitialize?.Invoke();
                            containerRegistered = true;
                        }
                    }
                }

                return container;
            }

            // Note that this is public, allowing IoC unit tests to by pass the singleton beahvior
            set { container = value; }
        }

        /// <summary>
        /// All the info about the specific hardware and software platform the qdex is running on
        /// </summary>
        public static IQDevice Device
        {
            get { return device.Value; }
            // The setter wraps the given value in a new Lazy, so the container is never asked for
            // it. Setting null makes the getter return null rather than fall back to the
            // container.
            set { device = new Lazy<IQDevice>(() => { return value; }); }
        }

        public static IQSensors Sensors
        {
            get { return sensors.Value; }
            set { sensors = new Lazy<IQSensors>(() => { return value; }); }
        }

        public static IQShareService ShareService
        {
            get { return shareService.Value; }
            set { shareService = new Lazy<IQShareService>(() => { return value; }); }
        }

        public static IQImageService ImageService
        {
            get { return imageService.Value; }
            set { imageService = new Lazy<IQImageService>(() => { return value; }); }
        }

        public static IQTaskService TaskService
        {
            get { return taskService.Value; }
            set { taskService = new Lazy<IQTaskService>(() => { return value; }); }
        }

        public static IQAudioService AudioService
        {
            get { return audioService.Value; }
            set { audioService = new Lazy<IQAudioService>(() => { return value; }); }
        }

        public static IQAccountManager AccountManager
        {
            get { return accountManager.Value; }
            set { accountManager = new Lazy<IQAccountManager>(() => { return value; }); }
        }

        public static IQFileManager FileManager
        {
            get { return fileManager.Value; }
            set { fileManager = new Lazy<IQFileManager>(() => { return value; }); }
        }

        public static IQLibraryManager LibraryManager
        {
            get { return libraryManager.Value; }
            set { libraryManager = new Lazy<IQLibraryManager>(() => { return value; }); }
        }

        public static IQStateManager StateManager
        {
            get { return stateManager.Value; }
            set { stateManager = new Lazy<IQStateManager>(() => { return value; }); }
        }

        /// <summary>
        /// This is specific to the shadow/xml layout file the user has loaded. 
        /// This info needs to be accessible to any component within the app. e.g. logging/diagnostics
        /// </summary>
        public static QDocumentRoot CurrentDocument { get; set; }

        public static IQDiagnosticsManager DiagnosticsManager
        {
            get { return diagnosticsManager.Value; }
            set { diagnosticsManager = new Lazy<IQDiagnosticsManager>(() => { return value; }); }
        }

        public static IQAnalyticsManager AnalyticsManager
        {
            get { return analyticsManager.Value; }
            set { analyticsManager = new Lazy<IQAnalyticsManager>(() => { return value; }); }
        }

        public static IQHttpEndpointManager EndpointManager
        {
            get { return endpointManager.Value; }
            set { endpointManager = new Lazy<IQHttpEndpointManager>(() => { return value; }); }
        }

        public static IQViewPager ViewPager { get; set; }

        /// <summary>
        /// This is fixed once per process from BitConverter.IsLittleEndian. Little endian yields
        /// LittleEndian, anything else yields BigEndian.
        /// </summary>
        public static readonly QByteOrder ByteOrder = (BitConverter.IsLittleEndian) ? QByteOrder.LittleEndian : QByteOrder.BigEndian;

        /// <summary>
        /// This is the UIUpdateTimer that will used by the framework for the observer pattern between the datasource and the UI.
        /// Updates to be done at a common rate across the framework so it will be defined here and accessible to all
        /// libraries and application that will use the framework.
        /// </summary>
        private static IQUITimer uiTimer = null;

        public static IQUITimer UIUpdateTimer
        {
            get
            {
                if (uiTimer == null)
                {
                    // IsRegistered is checked before Resolve, so a missing timer logs a warning
                    // and returns null instead of throwing. Callers must handle null.
                    if (Container.IsRegistered<IQUITimer>())
                    {
                        uiTimer = Container.Resolve<IQUITimer>();
                    }
                    else
                    {
                        QLog.Write(Container, "Cannot resolve the UI Timer. No implementation of the IQTimer has been registered yet.", QLogLevel.Warning);
                        // Nothing is cached on this path, so every later read checks again and can
                        // pick up a timer registered afterwards.
                        return null;
                    }
                }

                return uiTimer;
            }
        }

        public static Action PostInitialize { get; set; }

        #endregion
        #region Public Methods

        /// <summary>
        /// Only binding info is set up here. The container is still built on first access to
        /// Container.
        /// </summary>
        public static void Initialize()
        {
            QBindingInfo.Initialize();
        }

        public static void Terminate()
        {
            // The cache is cleared before the container is destroyed, because it needs the
            // container to resolve the image client. Container is never null here, so reading it
            // after Terminate builds a fresh container just to do this.
            ClearSessionCache();

            DestroyUnityContainer();

            // The timer is stopped after the container is disposed and before its reference is
            // dropped, so a later UIUpdateTimer read resolves a new one.
            uiTimer?.Stop();
            uiTimer = null;
        }

        #endregion
        #region Private Methods

        /// <summary>
        /// Dispose failures are logged as warnings and never propagate. The finally block always
        /// clears the field, so the next Container read builds a new container.
        /// </summary>
        private static void DestroyUnityContainer()
        {
            try
            {
                container?.Dispose();
            }
            catch (Exception ex)
            {
                QLog.LogException(nameof(QContext), ex, QLogLevel.Warning);
            }
            finally
            {
                container = null;
            }

            return;
        }

        private static void ClearSessionCache()
        {
            var client = Container?.Resolve<IQImageClient>();
            client?.ClearCacheFolder();
        }

        private static void RegisterTypes()
        {
            // Transient services
            container.RegisterType<IQHttpClient, QHttpClient>(new InjectionConstructor(true));
            // The unnamed registration passes true to QHttpClient. The name "NoQdexAuthorization"
            // selects the same client built with false.
            container.RegisterType<IQHttpClient, QHttpClient>("NoQdexAuthorization", new InjectionConstructor(false));
            container.RegisterType<IQRestClient, QRestClient>();

            container.RegisterType<IQRepositoryClient, QRepositoryClient>();
            container.RegisterType<IQFileUploadClient, QFileUploadClient>();
            container.RegisterType<IQFileDownloadClient, QFileDownloadClient>();
            container.RegisterType<IQImageClient, QImageClient>();

            // Singletons
            container.RegisterType<IQAccountManager>(new ContainerControlledLifetimeManager(), new InjectionFactory(c => QAccountManager.Instance));
            container.RegisterType<IQDiagnosticsManager>(new ContainerControlledLifetimeManager(), new InjectionFactory(c => QDiagnosticsManager.Instance));

            container.RegisterType<IQLibraryManager>(new ContainerControlledLifetimeManager(), new InjectionFactory(c => QLibraryManager.Instance));
            container.RegisterType<IQStateManager>(new ContainerControlledLifetimeManager(), new InjectionFactory(c => QMultiStateManager.Instance));
            container.RegisterType<IQAnalyticsManager>(new ContainerControlledLifetimeManager(), new InjectionFactory(c => QAnalyticsManager.Instance));
            container.RegisterType<IQFeedbackManager>(new ContainerControlledLifetimeManager(), new InjectionFactory(c => QFeedbackManager.Instance));

            container.RegisterType<IQEmptyLibraryManager>(new ContainerControlledLifetimeManager(), new InjectionFactory(c => QEmptyLibraryManager.Instance));
            container.RegisterType<IQHttpEndpointManager>(new ContainerControlledLifetimeManager(), new InjectionFactory(c => QHttpEndpointManager.Instance));
        }
        
        #endregion
    }
}

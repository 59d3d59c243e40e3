/*
 * Stores the app, anonymous, per-module, library, downloaded-module, cached-group and
 * session-to-module data as JSON files in a "state" folder under the file manager's working
 * directory. One lazily created instance resolves its file, directory, device and file manager
 * services from QContext.Container. App and anonymous state are cached in fields: the getters load
 * them on first read, saves replace the cache and deletes clear it so the next read reloads from
 * disk. Load methods create the folder first and mostly fall back to new empty objects. Save and
 * delete failures are logged rather than thrown. PerformMigrations moves files from the older
 * "Downloaded Documents" folder into the state folder.
 */
using Newtonsoft.Json;
using Cyvator.qdex.Core.Files;
using Cyvator.qdex.Core.Library;
using System.Collections.Generic;
using System;
using System.Text;
using System.Linq;
using Unity;

namespace Cyvator.qdex.Core.State
{
	/// <summary>
	/// This state manager reads and writes settings on the local device
	/// </summary>
	public class QLocalStateManager : QStateManagerBase
	{
		private const string StateFolderName = "state";
		private const string AppStateFileName = "app_state.json";
		private const string AnonymousStateFileName = "anon_state.json";
		private const string LibraryDataFileName = "library_data.json";
		private const string LocalLearningModulesFileName = "downloaded_modules.json";
		private const string CachedLearningModuleGroupsFileName = "cached_groups.json";
		private const string CachedLearningSessionToModulesDataFileName = "cached_session_to_modules.json";
		private const string FirstRunFileName = "first_run.txt";
		[Obsolete]
		private const string DownloadedLearningModulesFolderName = "Downloaded Documents";
		[Obsolete]
		private const string OldLocalLearningModulesFileName = "downloaded_documents.json";

		/// <summary>
		/// Lazy&lt;T&gt; with its default thread-safety mode builds the single instance on first
		/// read, so QContext.Container must already be able to resolve the services the constructor
		/// asks for.
		/// </summary>
		public static QLocalStateManager Instance => instance.Value;
		/// <summary>
		/// LoadAppState never returns null, so the file is read once, and read again only after
		/// DeleteAppState clears the cache. SaveAppState replaces the cached object directly.
		/// </summary>
		public override IQAppState CurrentAppState
		{
			get
			{
				if (currentAppState == null)
				{
					currentAppState = LoadAppState();
				}
				return currentAppState;
			}
		}
		/// <summary>
		/// On first read with no file, LoadAnonState creates and saves a new state, and
		/// SaveAnonState already stores it in currentAnonymousState. The assignment here then
		/// stores the same object again.
		/// </summary>
		public override IQAnonState CurrentAnonState
		{
			get
			{
				if (currentAnonymousState == null)
				{
					currentAnonymousState = LoadAnonState();
				}
				return currentAnonymousState;
			}
		}
		/// <summary>
		/// Every Full*Path property builds on this one, so each read resolves the file manager on
		/// first use and re-reads its WorkingDirectory.
		/// </summary>
		public override string FullStateFolderPath => System.IO.Path.Combine(fileManager.Value.WorkingDirectory, StateFolderName);
		public string FullAppStateFilePath => System.IO.Path.Combine(FullStateFolderPath, AppStateFileName);
		public string FullAnonymousStateFilePath => System.IO.Path.Combine(FullStateFolderPath, AnonymousStateFileName);
		public string FullLibraryDataFilePath => System.IO.Path.Combine(FullStateFolderPath, LibraryDataFileName);
		public string FullLocalLearningModulesFilePath => System.IO.Path.Combine(FullStateFolderPath, LocalLearningModulesFileName);
		public string FullCachedLearningModuleGroupsFilePath => System.IO.Path.Combine(FullStateFolderPath, CachedLearningModuleGroupsFileName);
		public string FullCachedSessionToModulesDataFilePath => System.IO.Path.Combine(FullStateFolderPath, CachedLearningSessionToModulesDataFileName);
		/// <summary>
		/// Points into the older folder layout; PerformMigrations is the only code here that reads
		/// it.
		/// </summary>
		[Obsolete]
		public string FullOldCachedLearningModuleGroupsFilePath => System.IO.Path.Combine(fileManager.Value.WorkingDirectory, DownloadedLearningModulesFolderName, CachedLearningModuleGroupsFileName);
		[Obsolete]
		public string FullOldLocalLearningModulesFilePath => System.IO.Path.Combine(fileManager.Value.WorkingDirectory, DownloadedLearningModulesFolderName, OldLocalLearningModulesFileName);
		/// <summary>
		/// Returns true only when the marker file did not exist yet and an app state file exists
		/// that was created less than a minute before the marker. Example: app state created 30 s
		/// before the marker gives marker minus 60 s, which is 30 s earlier than the app state, so
		/// true. At 90 s before, the marker minus 60 s is later, so false. With no app state file
		/// the result is false. The first call creates the marker, so every later call returns
		/// false.
		/// </summary>
		public override bool IsApplicationFirstLaunch
		{
			get
			{
				string markerFile = System.IO.Path.Combine(FullStateFolderPath, FirstRunFileName);
				// The marker lives inside the state folder, so the folder must exist before
				// file.Create.
				directory.CreateDirectory(FullStateFolderPath);
				if (!file.Exists(markerFile))
				{
					// The marker is created before the timestamp check so that later calls find
					// it. The using block disposes the created stream even when the method returns
					// true from inside it.
					using (file.Create(markerFile, 4096))
					{
						// Validate that state file and marker file are written at about the same time, otherwise this wasn't the first run
						// Look for more than 60 seconds to err on the side of caution
						if (file.Exists(FullAppStateFilePath))
						{
							IQFileInfo markerInfo = file.GetFileInfo(markerFile);
							IQFileInfo appFileInfo = file.GetFileInfo(FullAppStateFilePath);
							// If either file info is null, no comparison is made and the result is
							// false.
							if(markerInfo != null && appFileInfo != null)
							{
								var buffer = TimeSpan.FromMinutes(1);
								if ((markerInfo.CreationTimeUtc - buffer) < appFileInfo.CreationTimeUtc)
								{
									return true;
								}
							}
						}
					}
				}
				return false;
			}
		}

		/// <summary>
		/// This manager keeps no remote copy; the flag is only kept for whoever sets it.
		/// </summary>
		public override bool AppStateIsSyncedWithRemote { get; set; }

		/// <summary>
		/// Raised only by DeleteAppState, and only after the file delete has not thrown.
		/// </summary>
		public override event EventHandler OnAppStateDeleted;

		private static readonly Lazy<QLocalStateManager> instance = new Lazy<QLocalStateManager>(() => new QLocalStateManager());
		private readonly IQFile file;
		private readonly IQDirectory directory;
		/// <summary>
		/// Deferred so the file manager is resolved on the first path lookup instead of when the
		/// singleton is built.
		/// </summary>
		private readonly Lazy<IQFileManager> fileManager;
		private readonly IQDevice device;
		private IQAppState currentAppState;
		private IQAnonState currentAnonymousState;

		/// <summary>
		/// Private so Instance is the only way in. All services come from the shared container.
		/// </summary>
		private QLocalStateManager()
		{
			file = QContext.Container.Resolve<IQFile>();
			directory = QContext.Container.Resolve<IQDirectory>();
			fileManager = new Lazy<IQFileManager>(() => QContext.Container.Resolve<Files.IQFileManager>());
			device = QContext.Container.Resolve<IQDevice>();
		}

		/// <summary>
		/// Returns true when there was nothing to migrate. Any exception stops the remaining steps,
		/// is logged, and gives false.
		/// </summary>
		public override bool PerformMigrations()
		{
			try
			{
				directory.CreateDirectory(FullStateFolderPath);
				// The old file holds one record per line. Each line is appended with a trailing
				// comma, so lines {a} and {b} become "[{a},{b},]" and an empty file becomes "[]".
				if (file.Exists(FullOldLocalLearningModulesFilePath))
				{
					StringBuilder formattedLessonRecords = new StringBuilder("[");
					string[] oldLessonRecords = file.ReadAllLines(FullOldLocalLearningModulesFilePath);
					foreach (string oldLessonRecord in oldLessonRecords)
					{
						formattedLessonRecords.Append(oldLessonRecord + ",");
					}
					formattedLessonRecords.Append("]");
					// The new file is written before the old one is deleted, so a failed write
					// leaves the old file in place for another attempt.
					file.WriteAllText(FullLocalLearningModulesFilePath, formattedLessonRecords.ToString());
					file.Delete(FullOldLocalLearningModulesFilePath);
				}
				if (file.Exists(FullOldCachedLearningModuleGroupsFilePath))
				{
					// Overwrite is true, so any groups file already in the state folder is
					// replaced by the old one.
					file.Copy(FullOldCachedLearningModuleGroupsFilePath, FullCachedLearningModuleGroupsFilePath, true);
					file.Delete(FullOldCachedLearningModuleGroupsFilePath);
				}
				return true;
			}
			catch (Exception e)
			{
				QLog.Write(this, $"Failed to perform state migrations: {e.Message + e.StackTrace}", QLogLevel.Error);
			}
			return false;
		}

		/// <summary>
		/// Does not touch currentAppState; the CurrentAppState getter does the caching.
		/// </summary>
		protected override IQAppState LoadAppState()
		{
			QAppState state = null;
			try
			{
				directory.CreateDirectory(FullStateFolderPath);
				
				if (file.Exists(FullAppStateFilePath))
				{
					// Marking each error Handled lets Json.NET skip bad members and keep going
					// instead of throwing, so a partly bad file still yields an object.
					var settings = new JsonSerializerSettings
					{
						Error = (sender, args) =>
						{
							QLog.Write(this, "Error deserializing app state: " + args.ErrorContext.Error.Message, QLogLevel.Warning);
							args.ErrorContext.Handled = true;
						}
					};
					state = JsonConvert.DeserializeObject<QAppState>(file.ReadAllText(FullAppStateFilePath), settings);
				}
			}
			catch (Exception e)
			{
				QLog.Write(this, e.Message + e.StackTrace, QLogLevel.Warning);
			}
			finally
			{
				// The finally block guarantees a non-null result for a missing file, an exception,
				// or JSON that deserializes to null.
				if (state == null)
				{
					state = new QAppState();
				}
			}

			// Only this exact literal is replaced, with the device's first OS locale. If the
			// locale list is empty, First throws, the exception is logged and the literal stays.
			// The replacement is not written back to disk here.
			if (state.PreferredLocale == "??-??")
			{
				try
				{
					state.PreferredLocale = device.OSLocales.First();
				}
				catch (Exception e)
				{
					QLog.LogException(this, e, QLogLevel.Warning);
				}
			}

			return state;
		}

		public override bool SaveAppState(IQAppState state)
		{
			// A null state is rejected before the cache is touched.
			if(state == null)
			{
				return false;
			}

			try
			{
				// The cache is updated before the write, so even when writing fails,
				// CurrentAppState returns this object for the rest of the session.
				currentAppState = state;
				directory.CreateDirectory(FullStateFolderPath);

				var settings = new JsonSerializerSettings
				{
					Error = (sender, args) =>
					{
						QLog.Write(this, "Error serializing app state: " + args.ErrorContext.Error.Message, QLogLevel.Warning);
						args.ErrorContext.Handled = true;
					}
				};
				string json = JsonConvert.SerializeObject(state, settings);
				file.WriteAllText(FullAppStateFilePath, json);
				return true;
			}
			catch (Exception e)
			{
				QLog.LogException(this, e, QLogLevel.Warning);
			}
			return false;
		}

		/// <summary>
		/// Gets the path to the file storing state for the given module
		/// </summary>
		/// <param name="id">
		/// The unique identifier for the module
		/// </param>
		string GetPathForLearningModuleState(Guid id)
		{
			return System.IO.Path.Combine(FullStateFolderPath, $"{id}.json");
		}

		/// <summary>
		/// If the delete throws, the cache keeps its object and OnAppStateDeleted is not raised.
		/// </summary>
		public override void DeleteAppState()
		{
			try
			{
				file.Delete(FullAppStateFilePath);
				currentAppState = null;
				OnAppStateDeleted?.Invoke(this, EventArgs.Empty);
			}
			catch (Exception e)
			{
				QLog.LogException(this, e, QLogLevel.Warning);
			}
		}

		/// <summary>
		/// A missing file gives a new state that is saved at once, which also sets the cache. After
		/// an exception the new state is returned without being saved.
		/// </summary>
		protected override IQAnonState LoadAnonState()
		{
			QAnonState state = null;
			try
			{
				directory.CreateDirectory(FullStateFolderPath);

				// Json.NET can return null for a file whose content is "null", and this method
				// then returns null.
				if (file.Exists(FullAnonymousStateFilePath))
				{
					var settings = new JsonSerializerSettings
					{
						Error = (sender, args) =>
						{
							QLog.Write(this, "Error deserializing app state: " + args.ErrorContext.Error.Message, QLogLevel.Warning);
							args.ErrorContext.Handled = true;
						}
					};
					state = JsonConvert.DeserializeObject<QAnonState>(file.ReadAllText(FullAnonymousStateFilePath), settings);
				}
				else
				{
					state = new QAnonState();
					SaveAnonState(state);
				}
			}
			catch(Exception e)
			{
				QLog.LogException(this, e, QLogLevel.Warning);
				state = new QAnonState();
			}
			return state;
		}

		/// <summary>
		/// Same flow as SaveAppState: the cache is set first, then the folder is created and the
		/// JSON written.
		/// </summary>
		public override bool SaveAnonState(IQAnonState state)
		{
			if (state == null)
			{
				return false;
			}

			try
			{
				currentAnonymousState = state;
				directory.CreateDirectory(FullStateFolderPath);

				var settings = new JsonSerializerSettings
				{
					Error = (sender, args) =>
					{
						QLog.Write(this, "Error serializing anonymous state: " + args.ErrorContext.Error.Message, QLogLevel.Warning);
						args.ErrorContext.Handled = true;
					}
				};
				string json = JsonConvert.SerializeObject(state, settings);
				file.WriteAllText(FullAnonymousStateFilePath, json);
				return true;
			}
			catch (Exception e)
			{
				QLog.LogException(this, e, QLogLevel.Warning);
			}
			return false;
		}

		/// <summary>
		/// Clears the cache only when the delete does not throw. Unlike DeleteAppState, it raises
		/// no event.
		/// </summary>
		public override void DeleteAnonState()
		{
			try
			{
				file.Delete(FullAnonymousStateFilePath);
				currentAnonymousState = null;
			}
			catch (Exception e)
			{
				QLog.LogException(this, e, QLogLevel.Warning);
			}
		}

		/// <summary>
		/// Nothing is cached. A missing file gives a new QLearningModuleState that is neither saved
		/// nor given the requested id here.
		/// </summary>
		public override IQLearningModuleState LoadLearningModuleState(Guid id)
		{
			QLearningModuleState state = null;
			try
			{
				directory.CreateDirectory(FullStateFolderPath);
				var filePath = GetPathForLearningModuleState(id);
				if (file.Exists(filePath))
				{
					var settings = new JsonSerializerSettings
					{
						Error = (sender, args) =>
						{
							QLog.Write(this, "Error deserializing app state: " + args.ErrorContext.Error.Message, QLogLevel.Warning);
							args.ErrorContext.Handled = true;
						}
					};
					state = JsonConvert.DeserializeObject<QLearningModuleState>(file.ReadAllText(filePath), settings);
				}
				else
				{
					state = new QLearningModuleState();
				}
			}
			catch (Exception e)
			{
				QLog.LogException(this, e, QLogLevel.Warning);
				state = new QLearningModuleState();
			}
			return state;
		}
		/// <summary>
		/// The target file comes from state.Id, so the state's Id decides which module file is
		/// overwritten.
		/// </summary>
		public override bool SaveLearningModuleState(IQLearningModuleState state)
		{
			if (state == null)
			{
				return false;
			}

			try
			{
				directory.CreateDirectory(FullStateFolderPath);

				var settings = new JsonSerializerSettings
				{
					Error = (sender, args) =>
					{
						QLog.Write(this, "Error serializing learning module state: " + args.ErrorContext.Error.Message, QLogLevel.Warning);
						args.ErrorContext.Handled = true;
					}
				};
				string json = JsonConvert.SerializeObject(state, settings);
				file.WriteAllText(GetPathForLearningModuleState(state.Id), json);
				return true;
			}
			catch (Exception e)
			{
				QLog.LogException(this, e, QLogLevel.Warning);
			}
			return false;
		}

		/// <summary>
		/// Exceptions from the delete are logged and swallowed, so callers get no signal of
		/// failure.
		/// </summary>
		public override void DeleteLearningModuleState(Guid id)
		{
			try
			{
				var path = GetPathForLearningModuleState(id);
				file.Delete(path);
			}
			catch (Exception e)
			{
				QLog.LogException(this, e, QLogLevel.Warning);
			}
		}
		/// <summary>
		/// Writes the whole object, replacing any earlier library_data.json.
		/// </summary>
		public override bool SaveLibraryData(QLibraryData libraryData)
		{
			if (libraryData == null)
			{
				return false;
			}

			try
			{
				directory.CreateDirectory(FullStateFolderPath);

				var settings = new JsonSerializerSettings
				{
					Error = (sender, args) =>
					{
						QLog.Write(this, "Error serializing library data: " + args.ErrorContext.Error.Message, QLogLevel.Warning);
						args.ErrorContext.Handled = true;
					}
				};
				string json = JsonConvert.SerializeObject(libraryData, settings);
				file.WriteAllText(FullLibraryDataFilePath, json);
				return true;
			}
			catch (Exception e)
			{
				QLog.LogException(this, e, QLogLevel.Warning);
			}
			return false;
		}
		/// <summary>
		/// The ?? fallback gives a new QLibraryData for a missing file, an exception, or JSON that
		/// deserializes to null.
		/// </summary>
		public override QLibraryData LoadLibraryData()
		{
			QLibraryData libraryData = null;
			try
			{
				directory.CreateDirectory(FullStateFolderPath);

				if (file.Exists(FullLibraryDataFilePath))
				{
					var settings = new JsonSerializerSettings
					{
						Error = (sender, args) =>
						{
							QLog.Write(this, "Error deserializing library data: " + args.ErrorContext.Error.Message, QLogLevel.Warning);
							args.ErrorContext.Handled = true;
						}
					};
					libraryData = JsonConvert.DeserializeObject<QLibraryData>(file.ReadAllText(FullLibraryDataFilePath), settings);
				}
			}
			catch (Exception e)
			{
				QLog.Write(this, e.Message + e.StackTrace, QLogLevel.Warning);
			}
			return libraryData ?? new QLibraryData();
		}

		/// <summary>
		/// Unlike the other deletes, this one reports success, and gives false when the delete
		/// throws.
		/// </summary>
		public override bool DeleteLibraryData()
		{
			try
			{
				file.Delete(FullLibraryDataFilePath);
				return true;
			}
			catch (Exception e)
			{
				QLog.LogException(this, e, QLogLevel.Warning);
			}
			return false;
		}

		/// <summary>
		/// Parses a list of all modules downloaded onto the device
		/// </summary>
		/// <returns>
		/// The list of downloaded modules
		/// </returns>
		public override IEnumerable<QLearningModule> LoadLocalModules()
		{
			// A missing file or an exception gives an empty list. File content that deserializes
			// to null makes the method return null.
			List<QLearningModule> modules = null;
			try
			{
				directory.CreateDirectory(FullStateFolderPath);
				if (file.Exists(FullLocalLearningModulesFilePath))
				{
					var settings = new JsonSerializerSettings
					{
						Error = (sender, args) =>
						{
							QLog.Write(this, "Error deserializing local module records: " + args.ErrorContext.Error.Message, QLogLevel.Warning);
							args.ErrorContext.Handled = true;
						}
					};
					modules = JsonConvert.DeserializeObject<List<QLearningModule>>(file.ReadAllText(FullLocalLearningModulesFilePath), settings);
				}
				else
				{
					modules = new List<QLearningModule>();
				}
			}
			catch (Exception e)
			{
				QLog.Write(this, e.Message + e.StackTrace, QLogLevel.Warning);
				modules = new List<QLearningModule>();
			}
			return modules;
		}

		/// <summary>
		/// Saves a list of all modules downloaded onto the device
		/// </summary>
		/// <returns>
		/// Whether the list was saved
		/// </returns>
		public override bool SaveLocalModules(IEnumerable<QLearningModule> modules)
		{
			// The whole sequence is serialized as one JSON array, replacing the file.
			if(modules == null)
			{
				return false;
			}
			try
			{
				directory.CreateDirectory(FullStateFolderPath);

				var settings = new JsonSerializerSettings
				{
					Error = (sender, args) =>
					{
						QLog.Write(this, "Error serializing cached group records: " + args.ErrorContext.Error.Message, QLogLevel.Warning);
						args.ErrorContext.Handled = true;
					}
				};
				string json = JsonConvert.SerializeObject(modules, settings);
				file.WriteAllText(FullLocalLearningModulesFilePath, json);
				return true;
			}
			catch (Exception e)
			{
				QLog.LogException(this, e, QLogLevel.Warning);
			}
			return false;
		}

		/// <summary>
		/// Removes the whole downloaded-module list; the per-module state files are left alone.
		/// </summary>
		public override void DeleteLocalModules()
		{
			try
			{
				file.Delete(FullLocalLearningModulesFilePath);
			}
			catch (Exception e)
			{
				QLog.LogException(this, e, QLogLevel.Warning);
			}
		}

		/// <summary>
		/// Same pattern as LoadLocalModules: an empty list when the file is missing or reading
		/// throws.
		/// </summary>
		public override IEnumerable<QLibraryLearningModuleGroup> LoadLearningModuleGroups()
		{
			List<QLibraryLearningModuleGroup> groups = null;
			try
			{
				directory.CreateDirectory(FullStateFolderPath);

				if (file.Exists(FullCachedLearningModuleGroupsFilePath))
				{
					var settings = new JsonSerializerSettings
					{
						Error = (sender, args) =>
						{
							QLog.Write(this, "Error deserializing cached group records: " + args.ErrorContext.Error.Message, QLogLevel.Warning);
							args.ErrorContext.Handled = true;
						}
					};
					groups = JsonConvert.DeserializeObject<List<QLibraryLearningModuleGroup>>(file.ReadAllText(FullCachedLearningModuleGroupsFilePath), settings);
				}
				else
				{
					groups = new List<QLibraryLearningModuleGroup>();
				}
			}
			catch (Exception e)
			{
				QLog.LogException(this, e, QLogLevel.Warning);
				groups = new List<QLibraryLearningModuleGroup>();
			}
			return groups;
		}

		/// <summary>
		/// Writes all groups as one array, replacing cached_groups.json. A null argument gives
		/// false without writing.
		/// </summary>
		public override bool SaveLearningModuleGroups(IEnumerable<QLibraryLearningModuleGroup> groups)
		{
			if (groups == null)
			{
				return false;
			}

			try
			{
				directory.CreateDirectory(FullStateFolderPath);

				var settings = new JsonSerializerSettings
				{
					Error = (sender, args) =>
					{
						QLog.Write(this, "Error serializing cached group records: " + args.ErrorContext.Error.Message, QLogLevel.Warning);
						args.ErrorContext.Handled = true;
					}
				};
				string json = JsonConvert.SerializeObject(groups, settings);
				file.WriteAllText(FullCachedLearningModuleGroupsFilePath, json);
				return true;
			}
			catch (Exception e)
			{
				QLog.LogException(this, e, QLogLevel.Warning);
			}
			return false;
		}
		/// <summary>
		/// Exceptions are logged only; the method does not report them to callers.
		/// </summary>
		public override void DeleteLearningModuleGroups()
		{
			try
			{
				file.Delete(FullCachedLearningModuleGroupsFilePath);
			}
			catch (Exception e)
			{
				QLog.LogException(this, e, QLogLevel.Warning);
			}
		}
		/// <summary>
		/// An empty list when the file is missing or reading throws. Content that deserializes to
		/// null gives null.
		/// </summary>
		public override IEnumerable<QSessionDetails> LoadSessionToModulesData()
		{
			List<QSessionDetails> sessions = null;
			try
			{
				directory.CreateDirectory(FullStateFolderPath);

				if (file.Exists(FullCachedSessionToModulesDataFilePath))
				{
					var settings = new JsonSerializerSettings
					{
						Error = (sender, args) =>
						{
							QLog.Write(this, "Error deserializing cached session to module records: " + args.ErrorContext.Error.Message, QLogLevel.Warning);
							args.ErrorContext.Handled = true;
						}
					};
					sessions = JsonConvert.DeserializeObject<List<QSessionDetails>>(file.ReadAllText(FullCachedSessionToModulesDataFilePath), settings);
				}
				else
				{
					sessions = new List<QSessionDetails>();				
				}
			}
			catch (Exception e)
			{
				QLog.LogException(this, e, QLogLevel.Warning);
				sessions = new List<QSessionDetails>();
			}
			return sessions;
		}

		/// <summary>
		/// Serializes all sessions as one array, replacing cached_session_to_modules.json.
		/// </summary>
		public override bool SaveSessionToModulesData(IEnumerable<QSessionDetails> sessions)
		{
			if (sessions == null)
			{
				return false;
			}

			try
			{
				directory.CreateDirectory(FullStateFolderPath);

				var settings = new JsonSerializerSettings
				{
					Error = (sender, args) =>
					{
						QLog.Write(this, "Error serializing cached session to modules records: " + args.ErrorContext.Error.Message, QLogLevel.Warning);
						args.ErrorContext.Handled = true;
					}
				};
				string json = JsonConvert.SerializeObject(sessions, settings);
				file.WriteAllText(FullCachedSessionToModulesDataFilePath, json);
				return true;
			}
			catch (Exception e)
			{
				QLog.LogException(this, e, QLogLevel.Warning);
			}
			return false;
		}

		/// <summary>
		/// Exceptions are logged only, as in the other void deletes.
		/// </summary>
		public override void DeleteSessionToModulesData()
		{
			try
			{
				file.Delete(FullCachedSessionToModulesDataFilePath);
			}
			catch (Exception e)
			{
				QLog.LogException(this, e, QLogLevel.Warning);
			}
		}
	}
}

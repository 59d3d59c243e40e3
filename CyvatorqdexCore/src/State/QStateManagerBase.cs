/*
 * Abstract contract for persisting app state, anonymous state, learning module state, library
 * data, local modules, module groups and session details. Every member is abstract, so each
 * derived manager decides where and how the data is stored.
 */
using System;
using System.Collections.Generic;

using Cyvator.qdex.Core.Library;

namespace Cyvator.qdex.Core.State
{
    public abstract class QStateManagerBase : IQStateManager
    {
        #region Public Interface
        /// <summary>
        /// In QMultiStateManager this getter calls LoadAppState on every read, so each access
        /// merges cloud and local state afresh.
        /// </summary>
        public abstract IQAppState CurrentAppState { get; }

        public abstract IQAnonState CurrentAnonState { get; }

        public abstract bool IsApplicationFirstLaunch { get; }

        public abstract string FullStateFolderPath { get; }

        /// <summary>
        /// QMultiStateManager raises this after its local DeleteAppState call returns.
        /// </summary>
        public abstract event EventHandler OnAppStateDeleted;

        public abstract bool PerformMigrations();

        /// <summary>
        /// Protected, so outside callers reach loaded state only through CurrentAppState and
        /// CurrentAnonState.
        /// </summary>
        protected abstract IQAppState LoadAppState();

        protected abstract IQAnonState LoadAnonState();

        public abstract bool SaveAppState(IQAppState state);

        public abstract void DeleteAppState();

        public abstract bool SaveAnonState(IQAnonState state);

        public abstract void DeleteAnonState();

        public abstract IQLearningModuleState LoadLearningModuleState(Guid id);

        public abstract bool SaveLearningModuleState(IQLearningModuleState state);

        public abstract void DeleteLearningModuleState(Guid id);

        public abstract bool SaveLibraryData(QLibraryData libraryData);

        public abstract QLibraryData LoadLibraryData();

        public abstract bool DeleteLibraryData();

        public abstract IEnumerable<QLearningModule> LoadLocalModules();

        public abstract bool SaveLocalModules(IEnumerable<QLearningModule> modules);

        public abstract void DeleteLocalModules();

        public abstract IEnumerable<QLibraryLearningModuleGroup> LoadLearningModuleGroups();

        public abstract bool SaveLearningModuleGroups(IEnumerable<QLibraryLearningModuleGroup> groups);

        public abstract void DeleteLearningModuleGroups();

        public abstract IEnumerable<QSessionDetails> LoadSessionToModulesData();

        public abstract bool SaveSessionToModulesData(IEnumerable<QSessionDetails> sessions);

        public abstract void DeleteSessionToModulesData();

        /// <summary>
        /// Settable, so a manager can record whether its app state matches the remote copy;
        /// QMultiStateManager forwards both get and set to its cloud manager.
        /// </summary>
        public abstract bool AppStateIsSyncedWithRemote { get; set; }
        #endregion Public Interface
    }
}

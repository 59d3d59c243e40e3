/*
 * Persists app, anonymous, per-module, library, local module, module group and session data, and
 * raises OnAppStateDeleted for app state removal. Every save returns a bool outcome; among the
 * deletes only DeleteLibraryData does.
 */
using Cyvator.qdex.Core.Library;
using System;
using System.Collections.Generic;

namespace Cyvator.qdex.Core.State {

  public interface IQStateManager {

    event EventHandler OnAppStateDeleted;

    IQAppState CurrentAppState { get; }
    IQAnonState CurrentAnonState { get; }

    bool PerformMigrations();

    bool SaveAppState( IQAppState state );
    void DeleteAppState();

    bool SaveAnonState( IQAnonState state );
    void DeleteAnonState();

    /// <summary>
    /// Loads one module's state by Guid; saving reads the id from the state and deleting takes the
    /// same Guid.
    /// </summary>
    IQLearningModuleState LoadLearningModuleState( Guid id );
    bool SaveLearningModuleState( IQLearningModuleState state );
    void DeleteLearningModuleState( Guid id );

    bool SaveLibraryData( QLibraryData libraryData );
    QLibraryData LoadLibraryData();
    bool DeleteLibraryData();

    IEnumerable<QLearningModule> LoadLocalModules();
    bool SaveLocalModules( IEnumerable<QLearningModule> modules );
    void DeleteLocalModules();

    IEnumerable<QLibraryLearningModuleGroup> LoadLearningModuleGroups();
    bool SaveLearningModuleGroups( IEnumerable<QLibraryLearningModuleGroup> groups );
    void DeleteLearningModuleGroups();

    IEnumerable<QSessionDetails> LoadSessionToModulesData();
    bool SaveSessionToModulesData( IEnumerable<QSessionDetails> sessions );
    void DeleteSessionToModulesData();

    bool IsApplicationFirstLaunch { get; }
    string FullStateFolderPath { get; }
    bool AppStateIsSyncedWithRemote { get; set; }
  }

}

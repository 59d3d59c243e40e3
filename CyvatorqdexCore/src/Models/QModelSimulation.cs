using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Cyvator.qdex.Core.Bindings;
using Cyvator.qdex.Core.Scripting;
using Cyvator.qdex.Core.Timing;

using Unity;
using Unity.Resolution;

namespace Cyvator.qdex.Core.Models
{
    /// <summary>
    /// Runs its child solvers either on one shared recurring timer or on a background loop. The
    /// period, duration, mode and looping can only be changed while stopped.
    /// </summary>
    public class QModelSimulation : QModelGroup, IQModelSimulation, IQModelUpdate, IQSimulation, IQControl, IQDurationReached
    {
        /// <summary>
        /// Called when the simulation updates.
        /// </summary>
        /// <param name="timespan">The simulation time.</param>
        public delegate void UpdateHandler(double timespan);

        /// <summary>
        /// This event is fired when the simulation updates.
        /// </summary>
        public event Cyvator.qdex.Core.Models.UpdateHandler OnUpdate;

        private Action updateAction;
        private Action periodChangedAction;
        private Action durationChangedAction;
        private Action durationReachedAction;
        private Action stateChangedAction;

        /// <summary>
        /// This event is fired when the duration is reached.
        /// </summary>
        public event QValueChangedHandler<double> OnDurationReached;

        /// <summary>
        /// This event is fired when the duration is changed.
        /// </summary>
        public event QValueChangedHandler<double> OnDurationChanged;

        /// <summary>
        /// This event is fired when the period is changed.
        /// </summary>
        public event QValueChangedHandler<double> OnPeriodChanged;

        /// <summary>
        /// This event is fired when the state of the control has changed.
        /// </summary>
        public event QValueChangedHandler<QControlState> OnStateChanged;

        /// <summary>
        /// Cleans up the unmanaged objects contained in this class.
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The simulation is stopped and awaited before the timer is disposed, so no timer
                // callback runs against a disposed timer.
                this.StopAndWait();
                if (timebase != null)
                {
                    timebase.Stop();
                    timebase.Dispose();
                    timebase = null;
                }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Workspace parameters are variables that are owned by the simulation that should be syncronized with all solvers loaded in 
        /// those solver's workspace.
        /// </summary>
        protected List<QParameter> workspaceParameters;

        /// <summary>
        /// Rate transition parameters, when synchronizing the QModelSimulation, are checked to see if the simulation values can be changed. 
        /// By checking for rate transitions, the simulation has sufficient information to ensure proper running of the simulation.
        /// </summary>
        protected List<QRateTransitionParameter> rateTransitionParameters;

        /// <summary>
        /// Time is the simulation time.
        /// </summary>
        [QScriptable]
        public double Time
        {
            get
            {
                AcquireWorkspaceReadLock();
                try
                {
                    return time;
                }
                finally
                {
                    ReleaseWorkspaceReadLock();
                }
            }
            // Time is written under the workspace write lock, so solvers holding the workspace
            // read lock see a stable time.
            private set
            {
                AcquireWorkspaceWriteLock();
                try
                {
                    time = value;
                }
                finally
                {
                    ReleaseWorkspaceWriteLock();
                }
            }
        }

        /// <summary>
        /// State is the running state of the simulation.
        /// </summary>
        [QScriptable]
        public QControlState State
        {
            get
            {
                return state;
            }
            private set
            {
                if (value != state)
                {
                    state = value;
                    if (OnStateChanged != null)
                    {
                        DoPropertyEvent(stateChangedAction);
                    }
                }
            }
        }

        /// <summary>
        /// Duration is the total time the simulation will run for.
        /// </summary>
        [QScriptable]
        public double Duration
        {
            get
            {
                return duration;
            }
            set
            {
                // The duration is fixed while running because the end-of-run check reads it on
                // every step.
                if (State == QControlState.Stopped)
                {
                    if (value != duration)
                    {
                        duration = value;
                        if (OnDurationChanged != null)
                        {
                            DoPropertyEvent(durationChangedAction);
                        }
                    }
                }
                else
                {
                    throw new QException("Cannot change the simulation time while the simulation is running.");
                }
            }
        }

        /// <summary>
        /// Specifies the period is seconds that each time step should represent.
        /// </summary>
        [QScriptable]
        public double Period
        {
            get
            {
                return period;
            }
            set
            {
                if (State == QControlState.Stopped)
                {
                    // The period must be positive because the start method divides by it and the
                    // timer interval is derived from it.
                    if (value > 0.0)
                    {
                        if (value != period)
                        {
                            period = value;

                            if (OnPeriodChanged != null)
                            {
                                DoPropertyEvent(periodChangedAction);
                            }
                        }
                    }
                    else
                    {
                        throw new QException("Cannot set the simulation period to a value less than or equal to zero.");
                    }
                }
                else
                {
                    throw new QException("Cannot change the simulation period while the simulation is running.");
                }
            }
        }

        /// <summary>
        /// Determines whether the simulation runs in asynchronus mode where all solvers install their own internal timebase or in 
        /// syncronous mode where a single timebase is used to syncronize all solvers.
        /// </summary>
        [QScriptable]
        public bool AsynchronousMode
        {
            get
            {
                return asynchronousMode;
            }
            set
            {
                if (State == QControlState.Stopped)
                {
                    asynchronousMode = value;
                }
                else
                {
                    throw new QException("Cannot change simulation mode while the solver is running.");
                }
            }
        }

        /// <summary>
        /// When true, the simulation will cause playback in an infinite loop.
        /// </summary>
        [QScriptable]
        public bool RunSimulationInLoop
        {
            get
            {
                return runSimulationInLoop;
            }
            set
            {
                if (State == QControlState.Stopped)
                {
                    runSimulationInLoop = value;
                }
                else
                {
                    throw new QException("Cannot change simulation loop mode while the solver is running.");
                }
            }
        }

        /// <summary>
        /// This delegate should not be called since the binding for this property is ModelToView.
        /// </summary>
        public void DurationChanged(double value)
        {
            throw new InvalidOperationException("The DurationChanged delegate should not be called since the binding for this property is ModelToView.");
        }

        /// <summary>
        /// This delegate should not be called since the binding for this property is ModelToView.
        /// </summary>
        public void PeriodChanged(double value)
        {
            throw new InvalidOperationException("The PeriodChanged delegate should not be called since the binding for this property is ModelToView.");
        }

        /// <summary>
        /// This delegate should not be called since the binding for this property is ModelToView.
        /// </summary>
        public void StateChanged(QControlState value)
        {
            throw new InvalidOperationException("The StateChanged delegate should not be called since the binding for this property is ModelToView.");
        }

        /// <summary>
        /// This delegate should not be called.
        /// </summary>
        /// <param name="time">The simulation time.</param>
        public void DurationReached(double time)
        {
            throw new InvalidOperationException("The DurationReached delegate should not be called.");
        }

        /// <summary>
        /// Adds a child to the simulation.
        /// </summary>
        /// <param name="child">The IQModel child.</param>
        [QScriptable]
        public override void AddChild(IQModel child)
        {
            if (child is QModelSolver)
            {
                AddSolver((QModelSolver)child);
            }
            else
            {
                throw new QException("Only solvers can be added to a simulation.");
            }
        }

        /// <summary>
        /// Adds a solver to the simulation.
        /// </summary>
        /// <param name="solver">The IQModelSolver solver.</param>
        [QScriptable]
        public void AddSolver(IQModelSolver solver)
        {
            if (State != QControlState.Stopped)
            {
                throw new QException("Error: cannot add a new solver to the simulation while the simulation is running.");
            }

            // Adding the same solver twice is ignored, so each solver is stepped only once per
            // tick.
            if (base.Children.Contains(solver))
            {
                return;
            }

            base.AddChild(solver);
        }

        /// <summary>
        /// Runs background model-simulation threads that can step through the simulation.
        /// </summary>
        private void RunAsynchronousSimulation()
        {                      
            // Runs until stopped; while paused it only yields, and the time does not advance.
            while (State != QControlState.Stopped)
            {
                if (State == QControlState.Running)
                {
                    NextSimulationStep();
                }

                // Not on a timebase, so be careful about being a resource hog. 
                AsynchronousLoopDelay();
            }
        }

        /// <summary>
        /// The loop must contain a small delay to yield to other threads.
        /// </summary>
        private void AsynchronousLoopDelay()
        {
            QStaticThread.Yield();
        }

        /// <summary>
        /// Runs the next step of simulation.
        /// </summary>
        private void NextSimulationStep()
        {
            try
            {
                for (int i = 0; i < Children.Count; i++)
                {
                    IQModelSolver child = (IQModelSolver)Children[i];
                    // A synchronous solver that is due this tick is waited on, so that it finishes
                    // its previous step before the time moves on.
                    if (child.WaitCount == 0 && !AsynchronousMode && !child.AsynchronousMode)
                    {
                        // Wait for the model thread to finish.
                        child.TimestepSync.SimWait();
                    }
                }

                // A stop that happened during the wait ends the step here, before any event fires
                // or the time changes.
                if (IsStopped())
                {
                    return;
                }

                // Send out updated sample-rate signals fist (the solvers, or readers have all completed at this point).
                if (firstSample == false && OnUpdate != null)
                {
                    DoPropertyEvent(updateAction);
                }

                // Perform checking of important states.
                if (Duration > 0 && !double.IsPositiveInfinity(Duration) && Time + period > Duration + period * SAMPLE_TIME_EPSILON_PERCENT)
                {
                    if (RunSimulationInLoop)
                    {
                        if (OnDurationReached != null)
                        {
                            DoPropertyEvent(durationReachedAction);
                        }
                        // Looping resets the time, the solver states and each solver's counter, so
                        // the run starts over from the beginning.
                        Time = 0;
                        for (int i = 0; i < Children.Count; i++)
                        {
                            QModelSolver child = (QModelSolver)Children[i];
                            child.ResetStatesAndOutputs();
                            child.WaitCount = child.WaitCountReset;
                        }
                    }
                    else
                    {
                        // The simulation is stopped before the reached event fires, so handlers
                        // always see the state as stopped.
                        Stop();
                        if (OnDurationReached != null)
                        {
                            DoPropertyEvent(durationReachedAction);
                        }
                        return;
                    }
                }
                else
                {

                    for (int i = 0; i < Children.Count; i++)
                    {
                        QModelSolver child = (QModelSolver)Children[i];
                        if (child.WaitCount == 0)
                        {
                            // If any parameters have been updated, reset the counts.
                            child.UpdateRateTransitionParameters();
                        }
                    }
                    // If not the first sample, then increment return back.
                    if (firstSample)
                    {
                        // Set this to false so that the next time around, the time is incremented by one period
                        // and the model returns back with the time incremented by one period.
                        firstSample = false;
                    }
                    else
                    {
                        // Otherwise, set the sample-time on the main time.
                        Time += Period;
                    }
                }

                // Give execution back so that child threads may be executeds
                for (int i = 0; i < Children.Count; i++)
                {
                    QModelSolver childSolver = (QModelSolver)Children[i];
                    if (childSolver.WaitCount == 0)
                    {
                        // In simulation-wide asynchronous mode each due solver is started
                        // directly. Otherwise only synchronous solvers are released through the
                        // sync object.
                        if (AsynchronousMode)
                        {
                            childSolver.TimestepSync.SimulationTime = time;
                            childSolver.TimestepSync.ExecutionCount++;
                            // Send the start signal to the child model.
                            childSolver.RunNextStep();
                        }
                        else if(!childSolver.AsynchronousMode)
                        {
                            childSolver.TimestepSync.SimulationTime = time;
                            childSolver.TimestepSync.ExecutionCount++;
                            childSolver.TimestepSync.SolverRelease();
                        }
                    }

                    // The counter sets the solver's rate. With a reset of 4 it runs on every 5th
                    // tick, when the counter reaches 0.
                    childSolver.WaitCount--;
                    if (childSolver.WaitCount < 0)
                    {
                        childSolver.WaitCount = childSolver.WaitCountReset;
                    }                                        
                }
            }
            catch (Exception error)
            {
                // Any error during a step stops the whole simulation and alerts the user, and the
                // step is not retried.
                Stop();
                QException e = new QException("An error occurred evaluating the next simulation step.", 
                                              error, QExceptionSeverity.Error)
                { AlertMessage = CoreResources.SimulationTerminated };
                QException.Alert(e);
                QLog.DebugException(this, e, QLogLevel.Error);
            }
        }

        /// <summary>
        /// Runs the simulation from start to end.
        /// </summary>
        [QScriptable]
        public void Start()
        {
            if (State == QControlState.Stopped)
            {
                // Clear the rate transition parameters.
                if (rateTransitionParameters != null)
                {
                    rateTransitionParameters.Clear();
                }

                // Sync child models.
                for (int i = 0; i < Children.Count; i++)
                {
                    QModelSolver child = (QModelSolver)Children[i];

                    if (!child.AsynchronousMode)
                    {
                        // The solver period must be a whole multiple of the base period, within 1%
                        // of the base period. A period of 0.1 on a base of 0.02 gives a multiple
                        // of 5 and a reset count of 4.
                        int multiple = (int)Math.Round(child.Period / period);
                        // Double checking is still required.
                        if (Math.Abs(child.Period - (period * multiple)) / period > SAMPLE_TIME_EPSILON_PERCENT)
                        {
                            throw new QException($"Error: the solver period ({child.Period}) must be a multiple of the simulation base rate ({period}).");
                        }
                        child.WaitCountReset = multiple - 1;
                    }

                    // The solvers are initialized, then their models are created, then their
                    // states are initialized, each in a separate pass over all solvers, so every
                    // solver finishes one stage before any starts the next.
                    child.InitializeSolver();
                }
                                
                for (int i = 0; i < Children.Count; i++)
                {
                    ((QModelSolver)Children[i]).CreateModel();
                }

                for (int i = 0; i < Children.Count; i++)
                {
                    ((QModelSolver)Children[i]).InitializeSolverStates();
                }

                // Time is reset to zero, since we are about to begin iterations.
                Time = 0;

                // Set this flag so only time is reported during the first run.
                firstSample = true;

                // We can now signal that the simulation is running.
                State = QControlState.Running;

                // The timer is resolved once and kept for later runs.
                if (timebase == null)
                    timebase = QContext.Container.Resolve<IQTimer>(new ParameterOverride("name", "Simulation timebase"));

                if (AsynchronousMode)
                {
                    asyncTask = Task.Run(new Action(RunAsynchronousSimulation));
                }
                else
                {
                    // Initialize the timebase.
                    timebase.MillisecondsDueTime = (int)(Period * 1000);
                    timebase.Recurring = true;
                    timebase.WaitForCallbackCompletion = true;

                    // Start the threads.
                    for (int i = 0; i < Children.Count; i++)
                    {
                        QModelSolver child = (QModelSolver)Children[i];
                        if (!child.AsynchronousMode)
                        {
                            child.LaunchSynchronousSolver();
                        }
                        else
                        {
                            child.LaunchAsynchronousSolver();
                        }
                    }

                    // The handler is added on every start and removed in the stop method; without
                    // that removal the step would run twice per tick.
                    timebase.OnTimerExpired += NextSimulationStep;
                    if (!timebase.Start())
                    {
                        QLog.Write(this, "Error: timebase cannot be started!", QLogLevel.Debug);
                    }                    
                }
            }
        }

        /// <summary>
        /// Stops the running simulation.
        /// </summary>
        [QScriptable]
        public void Stop()
        {
            if (State == QControlState.Stopped)
            {
                return;
            }

            // The state is set first so that any loop or step still running sees the stop and
            // exits.
            State = QControlState.Stopped;

            if (!AsynchronousMode)
            { 
                if (timebase != null)
                {                    
                    timebase.OnTimerExpired -= NextSimulationStep;                                        
                    timebase.Stop();
                }
            }

            if (Children == null || Children.Any() == false)
                return;

            // If there are any blocked solvers, release them.
            foreach(IQModel model in Children)
            {
                ((QModelSolver)model).TimestepSync?.ReleaseAll();
            }

            foreach (IQModel model in Children)
            {
                ((QModelSolver)model).TerminateSolver();
            }
        }

        /// <summary>
        /// Stops the simulation and then blocks until every solver and the background task or timer
        /// has finished. Errors while waiting are only logged.
        /// </summary>
        [QScriptable]
        public void StopAndWait()
        {
            Stop();

            if (Children != null)
            {
                try
                {
                    foreach (IQModel model in Children)
                    {
                        ((QModelSolver)model).Wait();
                    }
                }
                catch (Exception e)
                {
                    QLog.LogException(this, e, QLogLevel.Warning);
                }
            }

            try
            {
                if (AsynchronousMode)
                {
                    // Wait for the simulation task to complete
                    if (asyncTask != null)
                    {                        
                        asyncTask.Wait();
                        asyncTask = null;
                    }
                }
                else if (timebase != null)
                {                    
                    timebase.StopAndWait();
                }
            }
            catch (Exception e)
            {
                QLog.LogException(this, e, QLogLevel.Warning);
            }
        }

        /// <summary>
        /// Pauses the simulation. Requires the simulation to be running.
        /// </summary>
        [QScriptable]
        public void Pause()
        {
            if (State != QControlState.Running)
            {
                // Cannot pause if it is not running.
                QLog.Write(this, "Warning: the simulation cannot be paused because it is not running.", QLogLevel.Debug);
                return;
            }

            if (!AsynchronousMode)
            {
                // A synchronous pause stops the timer, so ticks stop arriving. In asynchronous
                // mode the loop keeps running but skips steps while paused.
                timebase.Stop();
            }
            State = QControlState.Paused;
        }

        /// <summary>
        /// Resumes the simulation after a pause.
        /// </summary>
        [QScriptable]
        public void Play()
        {
            if (State == QControlState.Paused)
            {
                if (!AsynchronousMode)
                {
                    timebase.Start();
                }

                State = QControlState.Running;
            }
            else if (State == QControlState.Stopped)
            {
                // Playing from the stopped state starts a new run from time zero.
                Start();
            }
        }

        /// <summary>
        /// Resets the simulation.
        /// </summary>
        [QScriptable]
        public void Reset()
        {
            if (State == QControlState.Stopped)
            {
                for (int i = 0; i < Children.Count; i++)
                {
                    QModelSolver child = (QModelSolver)Children[i];
                    // Allow children to do any custom reseting.
                    child.ResetStatesAndOutputs();
                }
            }
        }

        /// <summary>
        /// Adds a workspace parameter to a list of workspace parameters that must be syncronized with all 
        /// child models.
        /// </summary>
        /// <param name="p">A QParamter.</param>
        [QScriptable]
        public void AddWorkspaceParameter(QParameter p)
        {
            if (workspaceParameters == null)
            {
                workspaceParameters = new List<QParameter>();
            }
            // Null and duplicate parameters are ignored, so each parameter is added at most once.
            if (workspaceParameters.Contains(p) || p == null)
            {
                return;
            }          
            workspaceParameters.Add(p);
        }

        /// <summary>
        /// Adds a rate transition parameter.
        /// </summary>
        /// <param name="p">A QRateTransitionParamter.</param>
        [QScriptable]
        public void AddRateTransitionParameter(QRateTransitionParameter p)
        {
            if (rateTransitionParameters == null)
            {
                rateTransitionParameters = new List<QRateTransitionParameter>();
            }
            if (rateTransitionParameters.Contains(p) || p == null)
            {
                return;
            }
            rateTransitionParameters.Add(p);
        }

        /// <summary>
        /// Checks to see if the simulation is running.
        /// </summary>
        /// <returns>Returns true or false.</returns>
        [QScriptable]
        public bool IsRunning()
        {
            return (State == QControlState.Running);
        }

        /// <summary>
        /// Checks to see if the simulation is stopped.
        /// </summary>
        /// <returns>Returns true or false.</returns>
        [QScriptable]
        public bool IsStopped()
        {
            return (State == QControlState.Stopped);
        }

        /// <summary>
        /// Checks to see if the simulation is paused.
        /// </summary>
        /// <returns>Returns true or false.</returns>
        [QScriptable]
        public bool IsPaused()
        {
            return (State == QControlState.Paused);
        }
        

        /// <summary>
        /// Intializes the parameters needed to initialize the simulation object..
        /// </summary>
        public QModelSimulation(double duration = QSimulation.DURATION_INFINITE, double period = QSimulation.DEFAULT_PERIOD, bool asynchronousSimulationMode = QSimulation.DEFAULT_ASYNCHRONOUS_MODE)
        {
            Initialize(duration, period, asynchronousSimulationMode);
        }

        /// <summary>
        /// Intializes the parameters needed to initialize the simulation object..
        /// </summary>
        public QModelSimulation(IQModel parent, double duration = QSimulation.DURATION_INFINITE, double period = QSimulation.DEFAULT_PERIOD, bool asynchronousSimulationMode = QSimulation.DEFAULT_ASYNCHRONOUS_MODE)
            : base(parent)
        {          
            Initialize(duration, period, asynchronousSimulationMode);
        }

        /// <summary>
        /// Intializes the parameters needed to initialize the simulation object..
        /// </summary>
        private void Initialize(double duration, double period, bool asynchronousSimulationMode)
        {
            updateAction = () =>
            {
                OnUpdate?.Invoke(Time);
            };

            durationChangedAction = () =>
            {
                OnDurationChanged?.Invoke(this.Duration);
            };            
             
            durationReachedAction = () =>
            {
                OnDurationReached?.Invoke(this.Duration);
            };
            
            periodChangedAction = () =>
            {
                OnPeriodChanged?.Invoke(this.Period);
            };

            stateChangedAction = () =>
            {
                OnStateChanged?.Invoke(this.State);
            };

            this.duration = duration;
            this.period = period;
            this.asynchronousMode = asynchronousSimulationMode;
            Time = 0;
        }

        /// <summary>
        /// The workspace lock allows the same thread to take it again, so a time write can happen
        /// inside a read of the workspace. The rate transition lock does not allow this.
        /// </summary>
        private ReaderWriterLockSlim workspaceRWLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
        private ReaderWriterLockSlim rateTransitionRWLock = new ReaderWriterLockSlim();
        private double time; 
        private double duration;
        private QControlState state;
        private IQTimer timebase;
        private Task asyncTask;
        private double period;
        /// <summary>
        /// The allowed tolerance, as a fraction of one period, for the end-of-run check and for
        /// checking that solver periods are multiples of the base period.
        /// </summary>
        private const double SAMPLE_TIME_EPSILON_PERCENT = 0.01;
        private bool asynchronousMode;
        private bool runSimulationInLoop;

        /// <summary>
        /// Used internally.
        /// </summary>
        private bool firstSample;

        /// <summary>
        /// Workspace parameters reader lock.
        /// </summary>
        [QScriptable]
        public void AcquireWorkspaceReadLock()
        {
            workspaceRWLock.EnterReadLock();
        }

        /// <summary>
        /// Workspace parameters reader unlock.
        /// </summary>
        [QScriptable]
        public void ReleaseWorkspaceReadLock()
        {
            workspaceRWLock.ExitReadLock();
        }

        /// <summary>
        /// Workspace parameters writer lock.
        /// </summary>
        [QScriptable]
        public void AcquireWorkspaceWriteLock()
        {
            workspaceRWLock.EnterWriteLock();
        }

        /// <summary>
        /// Workspace parameters writer unlock.
        /// </summary>
        [QScriptable]
        public void ReleaseWorkspaceWriteLock()
        {
            workspaceRWLock.ExitWriteLock();
        }

        /// <summary>
        /// Read lock for rate transitions.
        /// </summary>
        [QScriptable]
        public void AcquireRateTransitionReadLock()
        {
            rateTransitionRWLock.EnterReadLock();
        }

        /// <summary>
        /// Read unlock for rate transitions.
        /// </summary>
        [QScriptable]
        public void ReleaseRateTransitionReadLock()
        {
            rateTransitionRWLock.ExitReadLock();
        }

        /// <summary>
        /// Write lock for rate transitions.
        /// </summary>
        [QScriptable]
        public void AcquireRateTransitionWriteLock()
        {
            rateTransitionRWLock.EnterWriteLock();
        }

        /// <summary>
        /// Write unlock for rate transition locks.
        /// </summary>
        [QScriptable]
        public void ReleaseRateTransitionWriteLock()
        {
            rateTransitionRWLock.ExitWriteLock();
        }
    }
}

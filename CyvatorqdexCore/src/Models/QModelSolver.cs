using Cyvator.qdex.Core.Bindings;
using Cyvator.qdex.Core.Scripting;
using Cyvator.qdex.Core.Timing;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Cyvator.qdex.Core.Models
{
    public abstract class QModelSolver : QModel, IQModelSolver
    {
        protected List<QModelSystem> systems;       // subsystems of the complete model instance

        protected List<QModelSystem> model;        // holds the blocks in order of execution
        public List<QLocalParameter> LocalParameters;                              // holds the references to local copies of parameters in the data store
        public List<QRateTransitionSink> LocalRateTransitionSinkParameters;        // holds all output rate transition parameters that must be transferred to the data store
        public List<QRateTransitionSource> LocalRateTransitionSourceParameters;    // holds all the input rate transition parameters


        protected QComputationTime computationTime;

        protected double solverTime;
        protected int executionCount;

        /// <summary>
        /// Computes one timestep of the model.
        /// </summary>
        protected abstract void ComputeTimestep();

        #region Executing

        Task task;

        protected double period; // sample rate

        bool debugComputationTime;
        double ctTotal; // sum of ticks for all runtimes
        double ctCounts; // how many samples are in ctTotal

        /// value defines whether or not the synchronization monitor should timeout waiting for a lock.  If not, it 
        /// will miss the resynchronization.
        /// <summary>
        /// Gets or sets the WaitCount.
        /// </summary>
        public int WaitCount { set; get; }

        /// <summary>
        /// Gets or sets the WaitCountReset.
        /// </summary>
        public int WaitCountReset { set; get; }

        private int lockCount = 0;

        /// <summary>
        /// Gets or sets the Period in seconds.
        /// </summary>
        public double Period
        {
            get
            {
                return period;
            }

            set
            {
                period = value;
            }
        }

        /// <summary>
        /// Event for update handling.
        /// </summary>
        public event UpdateHandler OnUpdate;

        #endregion Solver

        /// <summary>
        /// The SimContext.
        /// </summary>
        public QModelSimulation SimContext;

        /// changing asynchronous mode while the solver is running may result in the solver
        /// getting stuck or other unpleasantries, so throw if not stopped.
        /// <summary>
        /// Gets or sets the AsynchronousMode.
        /// </summary>
        public bool AsynchronousMode
        {
            get { return asynchronousMode; }
            set
            {
                // The mode can only change while stopped, because the running loop was chosen by
                // the mode it was launched with.
                if (SimContext.IsStopped() == true)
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
        /// Gets or sets the TimestepSync.
        /// </summary>
        public TimestepSynchronizer TimestepSync { get; set; }

        /// summary 
        /// Create an ODE solver with a given timestep, which defaults to the context timestep.
        /// summary
        public QModelSolver(QModelSimulation context, double timestep) : this(context, timestep, false)
        {

        }

        private bool asynchronousMode;

        private readonly object sync = new object();
        private HashSet<QModelSystem> unsortedModel = new HashSet<QModelSystem>();



        /// <summary>
        /// Gets or sets the IsMinorTimestep.
        /// </summary>
        protected bool isMinorTimestep;

        /// <summary>
        /// Gets whether the solver is currently computing a minor timestep.
        /// </summary>
        public bool IsMinorTimestep
        {
            get
            {
                return isMinorTimestep;
            }
        }

        /// <summary>
        /// Initializes a new instance of the QModelSolver class.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="timestep">The timestep.</param>
        /// <param name="runInAsynchronousMode">True to run in asynchronous mode.</param>
        public QModelSolver(QModelSimulation context, double timestep, bool runInAsynchronousMode) : base(context)
        {
            if (context == null)
            {
                throw new QException("Error: the simulation context used to initialize a solver cannot be null.");
            }


            // Initialize member variables 

            SimContext = context;
            asynchronousMode = runInAsynchronousMode;

            // Default members
            period = timestep;
            computationTime = new QComputationTime();

            LocalParameters = new List<QLocalParameter>();
            LocalRateTransitionSinkParameters = new List<QRateTransitionSink>();
            LocalRateTransitionSourceParameters = new List<QRateTransitionSource>();
            TimestepSync = new TimestepSynchronizer();
            TimestepSync.SimulationTime = 0;
            TimestepSync.ExecutionCount = 0;

            // Any runtimes added to a context will be put into the execution chain.
            SimContext.AddSolver(this);
        }

        /// <summary>
        /// Gets or sets the Systems.
        /// </summary>
        public IReadOnlyList<QModelSystem> Systems
        {
            get
            {
                return systems;
            }
        }


        /// <summary>
        /// Gets or sets a System.
        /// </summary>
        /// <param name="name">The name of the system.</param>
        /// <returns>The sys.</returns>
        public Object this[String name]
        {
            get
            {
                // Returns null when no system has that name. If several share a name, the first
                // one added wins.
                return systems.Find(comp => comp.Name == name);
            }
        }


        /// <summary>
        /// Create and launch a synchronous solver in its own thread.
        /// </summary>
        public void LaunchSynchronousSolver()
        {
            Action act = new Action(this.RunSynchronousSolver);
            task = Task.Run(act);
        }

        /// <summary>
        /// Create and launch an asynchronous solver in its own thread.
        /// </summary>
        public void LaunchAsynchronousSolver()
        {
            Action act = new Action(this.RunAsynchronousSolver);
            task = Task.Run(act);
        }

        /// <summary>
        /// Run the solver main loop.
        /// </summary>
        public void RunSynchronousSolver()
        {
            try
            {
                while (!SimContext.IsStopped())
                {
                    // Handshake order: first signal the simulation that the previous step is done,
                    // then block until it hands over the next step. The solver therefore never
                    // runs more than one step ahead.
                    TimestepSync.SimRelease();
                    TimestepSync.SolverWait();
                    // This is re-checked after waking because a stop also releases this wait.
                    // Without the check, a stopped simulation would still get one extra step
                    // computed.
                    if (!SimContext.IsRunning())
                    {
                        break;
                    }

                    RunNextStep();
                }
            }
            catch (Exception e)
            {
                // The simulation is stopped before the alert, so the other side's waits are not
                // left blocked on a solver that has ended.
                SimContext.Stop();
                QException ex = new QException("The solver terminated due to an exception in the synchronous solver.", e, QExceptionSeverity.Error)
                {
                    AlertMessage = CoreResources.SolverTerminated
                };
                QException.Alert(ex, false);
                QLog.DebugException(this, ex, QLogLevel.Error);
            }
        }


        /// <summary>
        /// Runs the next step.
        /// </summary>
        public void RunNextStep()
        {
            // Time and count are copied from the synchronizer and not advanced here. In
            // synchronous mode the simulation side alone sets the time each step runs at.
            executionCount = TimestepSync.ExecutionCount;
            solverTime = TimestepSync.SimulationTime;
            NextSample();
        }



        /// <summary>
        /// Run the solver main loop.
        /// </summary>
        public void RunAsynchronousSolver()
        {
            try
            {
                TimeSpan delay = new TimeSpan(50 * 1000); // 50 us

                while (!SimContext.IsStopped())
                {
                    if (SimContext.IsRunning())
                    {
                        // In free-running mode the solver keeps its own clock, so time moves
                        // forward by one period before each step. With a period of 0.01, the first
                        // computed step runs at 0.01 and not at 0.
                        solverTime += period;
                        NextSample();
                    }
                    QStaticThread.Sleep(delay);  // give up the processor for 50 us
                }

            }
            catch (Exception e)
            {
                SimContext.Stop();
                QException ex = e as QException ?? new QException("The solver terminated due to an exception in the asynchronous solver.", e, QExceptionSeverity.Error)
                {
                    AlertMessage = CoreResources.SolverTerminated
                };
                QException.Alert(ex, false);

                QLog.DebugException(this, ex, QLogLevel.Error);
            }
        }

        /// <summary>
        /// Compute next timestep.
        /// </summary>
        private void NextSample()
        {
            // Accurate computation time requires that the solver thread get through the calculations
            // without being preempted or waiting on locks
            PullLocalParametersFromWorkspace();

            // Do the simulation step.
            ComputeTimestep();

            PushLocalParametersToWorkspace();

            // Call any hooked objects to let them know we've computed a timestep
            OnUpdate?.Invoke(solverTime);
        }


        /// <summary>
        /// Copy all the relevant parameters from the workspace to the solver
        /// </summary>
        private void PullLocalParametersFromWorkspace() 
        {
            // Copy all the parameters from the model workspace (written to in initialize and any subsequent updates
            if((LocalParameters!=null) && (LocalParameters.Count>0))
            {
                // The workspace lock and the rate transition lock are taken one after the other
                // and never nested. Each one is released in a finally block, so a throwing
                // parameter cannot leave it held.
                SimContext.AcquireWorkspaceReadLock();
                try
                {
                    foreach (var parameter in LocalParameters)
                    {
                        parameter.ReadParameterFromWorkspace();
                    }
                }
                finally
                {
                    SimContext.ReleaseWorkspaceReadLock();
                }
            }

            // Copy all the input rate transition parameters from the model workspace 
            if ((LocalRateTransitionSourceParameters != null) && (LocalRateTransitionSourceParameters.Count > 0))
            {
                SimContext.AcquireRateTransitionReadLock();
                try
                {
                    foreach (var parameter in LocalRateTransitionSourceParameters)
                    {
                        parameter.ReadParameterFromWorkspace();
                    }
                }
                finally
                {
                    SimContext.ReleaseRateTransitionReadLock();
                }
            }

        }

        /// <summary>
        /// Copy all the the parameters to the global workspace
        /// </summary>
        private void PushLocalParametersToWorkspace()
        {
            // Push all the parameters back into the workspace
            if ((LocalParameters != null) && (LocalParameters.Count > 0))
            {
                SimContext.AcquireWorkspaceWriteLock();
                try
                {
                    // Write out the modified parameters
                    foreach (var parameter in LocalParameters)
                    {
                        parameter.WriteParameterToWorkspace();
                    }
                }
                finally
                {
                    SimContext.ReleaseWorkspaceWriteLock();
                }
            }


            // Write out all the output rate transition parameters 
            if ((LocalRateTransitionSinkParameters != null) && (LocalRateTransitionSinkParameters.Count > 0))
            {
                SimContext.AcquireRateTransitionWriteLock();
                try
                {
                    // Write out the modified parameters
                    foreach (var parameter in LocalRateTransitionSinkParameters)
                    {
                        // Only non-deterministic sink values are written on every step.
                        // Deterministic ones are written only through
                        // UpdateRateTransitionParameters.
                        if (!parameter.IsRateTransitionDeterministic) // avoid writing deterministic values unless requested
                        {
                            parameter.WriteParameterToWorkspace();
                        }
                    }
                }
                finally
                {
                    SimContext.ReleaseRateTransitionWriteLock();
                }
            }

        }


        /// <summary>
        /// Apply any precomputations that are needed for the systems before the solver main loop is invoked
        /// </summary>
        public virtual void InitializeSolver()
        {
            // An empty or never-populated solver is left untouched, including its synchronizer and
            // time.
            if (systems == null || !systems.Any()) return;

            // The rate transition lists are emptied before the systems are initialized, so entries
            // from an earlier run are not kept alongside new ones.
            if(LocalRateTransitionSinkParameters!=null)
            {
                // clear the rate transition variables
                LocalRateTransitionSinkParameters.Clear();
            }

            if(LocalRateTransitionSourceParameters!=null)
            {
                LocalRateTransitionSourceParameters.Clear();
            }

            foreach (var sys in systems)
            {
                sys.InitializeSystem();
            }

            // This pushes the initial parameter values, so readers see them before the first step
            // runs.
            PushLocalParametersToWorkspace();

            WaitCount = 0;

            // A new synchronizer is created instead of resetting the old one. Its semaphores start
            // at zero, so any release left over from an earlier run is dropped.
            TimestepSync = new TimestepSynchronizer();
            TimestepSync.ExecutionCount = 0;
            TimestepSync.SimulationTime = 0.0;

            solverTime = 0;
            executionCount = 0;
        }


        /// <summary>
        /// Allocate the state vectors once the model has been created so we don't have to create variable length arrays
        /// during execution to reduce locking contention.
        /// </summary>
        public virtual void InitializeSolverStates()
        {
            
        }

        /// <summary>
        /// Reinitialize all the systems to reset state after stop
        /// </summary>
        public virtual void ResetStatesAndOutputs()
        {
            if (systems != null)
            {
                foreach (var sys in systems)
                {
                    sys.InitializeStates();
                    sys.InitializeOutputs();
                }
            }
        }

        /// <summary>
        /// Apply any post computations that are needed for the systems after the solver main loop has terminated
        /// </summary>
        public virtual void TerminateSolver()
        {

        }


        /// <summary>
        /// Block on any thread termination
        /// </summary>
        public void Wait()
        {
            try
            {
                // Exceptions from the solver task are logged as warnings and not rethrown, so the
                // caller returns normally whichever way the task ended.
                task?.Wait();
            }
            catch (Exception e)
            {
                QLog.LogException(this, e, QLogLevel.Warning);
            }
        }


        /// <summary>
        /// Adds a system to the model
        /// </summary>
        /// <param name="s">The system to be added</param>
        public void AddSystem(QModelSystem s)
        {
            // Systems may only be added while stopped. Otherwise the execution order and signal
            // wiring built by CreateModel would no longer match the system list.
            if (!SimContext.IsStopped())
            {
                throw new QException("Systems cannot be added to the solver unless the simulation is stopped.");
            }

            if (systems == null)
            {
                systems = new List<QModelSystem>(1);
            }

            systems.Add(s);
        }

        /// <summary>
        /// Assign the input reference buffers (via pointers) for the systems that are connected.
        /// The systems are organized into a topological order using Tarjan's algorithm to identify
        /// and execute algebraic loops according to Hanselmann, "Implementation Algebraic Loops in
        /// Multi-Paradigm Simulation," Int. J. Simulation and Process Modeling, 2007
        /// </summary>
        public void CreateModel()
        {
            // The steps must run in this order: sort into execution order, then resolve signal
            // dimensions, then wire the signals. Wiring needs every port width to be known.
            if (systems == null || !systems.Any()) return;

            unsortedModel = new HashSet<QModelSystem>();

            // The context does not contain a specific list of subsystems, rather the systems are all inferred from
            // the connectivity of the interfaces

            // Initialize and add systems to the unsorted model 
            foreach (var sub in systems)
            {
                sub.HasBeenEvaluated = false;
                sub.SetDefaultSignalDimensions();
                unsortedModel.Add(sub);
            }


            model = new List<QModelSystem>();

            // Execute a topological sort with loops
            while (unsortedModel.Count > 0)
            {
                var next = unsortedModel.First();
                SortSubmodel(next);
            }
            // At this stage model holds an ordered list of blocks to execute


            // Now, iterate through the model setting input references through each block, which
            // requires finding connected predecessor blocks, obtaining their work buffer output references
            // and assigning those references to the connected input ports.

            // There is a complication in this scheme because we may have throughputs from diverse feed forward or algebraic loop
            // systems feeding forward through a highest priority system or other order of execution. Depths can be inferred from the
            // topological sort but must be evaluated starting from a common source or footprint.
            // The solution is to first assign the output dimensions of each system, taking into account that it can be explicitly
            // defined, can refer to a predecessor output, or is inferred from the input. This way, systems that explicitly or indirectly
            // refer to their predecessor outputs will determine their signal dimensions before the predecessor systems, and in turn
            // the systems for which *they* are the predecessors, until a system with an explicit definition of the signal dimensions is found.

            List<QModelSystem> temporaryOrdering = new List<QModelSystem>(model);

            // Each outer pass has to settle at least one system, or it throws. This guarantees the
            // loop ends even when dimensions cannot be resolved.
            while (temporaryOrdering.Count > 0)
            {
                bool foundConstrainedSignalDimensions = false;
                bool constrainedLocally;

                // Propagate the signal dimensions
                for (int i=0; i<temporaryOrdering.Count; )
                {
                    var sys = temporaryOrdering[i];

                    constrainedLocally = DetermineSignalDimensions(sys);

                    if (constrainedLocally == true)
                    {
                        temporaryOrdering.Remove(sys);
                    }
                    else
                    {
                        i++;
                    }

                    foundConstrainedSignalDimensions |= constrainedLocally;
                }

                // Only when no system could be settled from its own inputs does the solver fall
                // back on stated preferences.
                if (foundConstrainedSignalDimensions == false)
                {
                    // Strongly preferred signal dimensions 
                    for (int i=0; i<temporaryOrdering.Count; i++)
                    {
                        var sys = temporaryOrdering[i];

                        constrainedLocally = DeterminePreferredSignalDimensions(sys);
                        if (constrainedLocally == true)
                        {
                            temporaryOrdering.Remove(sys);
                            foundConstrainedSignalDimensions = true;
                            // Only one preference is accepted per pass. The next pass then lets
                            // that choice spread to other systems through the ordinary rules
                            // before another preference is used.
                            break;  // Break out of the loop once we've found one
                        }

                    }

                    // Failed to find any explicit definitions anywhere, so throw an exception
                    if (foundConstrainedSignalDimensions == false)
                    {
                        throw new QException(string.Format(CoreResources.UnableToDetermineSignalDimensions_Name, string.IsNullOrWhiteSpace(Name) ? ID.ToString() : Name));
                    }
                }
            }


            // Now link source-sink signals
            foreach (var sys in model)
            {
                // Signals, states and work vectors are set up in model order. ConnectSignals then
                // needs the input arrays sized by InitializeSignals.
                sys.InitializeSignals();
                sys.InitializeStates();
                sys.InitializeWorkVectors();

                // Now the signal dimensions are set and references linked for the system
                ConnectSignals(sys);

                // Finally, if Initialize and InitializeOutput require no modification this could be pushed into the call above
                sys.ValidateSystem();
            }
        }

        /// <summary>
        /// Determine the signal dimensions for the system
        /// </summary>
        /// <param name="sys">A model subsystem</param>
        /// <returns>Returns whether the input signal dimensions were determined independent of the predecessors.</returns>
        private bool DetermineSignalDimensions(QModelSystem sys)
        {
            // Evaluate the input signal dimensions
            bool constrainedLocally = sys.DetermineInputSignalDimensions();

            // Based on the current input sizing attempt to determine the output dimensions
            sys.DetermineOutputSignalDimensions(constrainedLocally);

            return constrainedLocally;
        }



        private bool DeterminePreferredSignalDimensions(QModelSystem sys)
        {
            // Evaluate the input signal dimensions
            bool preferenceLocally = sys.DeterminePreferredInputSignalDimensions();

            // Based on the current input sizing attempt to determine the output dimensions
            sys.DetermineOutputSignalDimensions(preferenceLocally);

            return preferenceLocally;
        }

        private void ConnectSignals(QModelSystem sys)
        { 
            if (sys.Predecessors != null)
            {
                foreach (var predecessor in sys.Predecessors)
                {
                    var source = predecessor.System; // rename for clarity

                    // Predecessors in the same context are wired by the predecessor itself.
                    // Predecessors from another context in the same simulation get one rate
                    // transition per signal.
                    if (source.Context == sys.Context)
                    {
                        // Attempt to find a locally connected signal buffer (feedforward) and rate transitions among
                        // the model instances
                        predecessor.ConnectSignals(sys);
                    }
                    else if (source.Context.SimContext != sys.Context.SimContext)
                    {
                        // Systems from different simulations cannot be connected
                        throw new QException(string.Format(CoreResources.SimulationsDiffer_System1_System2, string.IsNullOrWhiteSpace(source.Name) ? source.ID.ToString() : source.Name, string.IsNullOrWhiteSpace(sys.Name) ? sys.ID.ToString() : sys.Name));
                    }
                    else
                    {
                        // N.B. A later implementation replacement should identify source->sink disconnections
                        // across asynchronous rates only, via Banker's algorithm or other self-assignment, for
                        // potentially recurrent feedback when it can be verified to be deterministic and
                        // acyclical.
                        foreach (var signalConnection in predecessor.SignalMap)
                        {
                            var sinkPort = sys.GetInputPort(signalConnection.Key.Port);
                            var sourcePort = source.GetOutputPort(signalConnection.Value.Port);

                            // A Signal of -1 means the whole port. Key is the sink address and
                            // Value is the source address.
                            if (signalConnection.Key.Signal == -1)
                            {
                                int width = sys.GetInputPortWidth(signalConnection.Key.Port);
                                for (int i = 0; i < width; i++)
                                {
                                    AssignRateTransitionSignal(source, signalConnection.Value.Port, i, sys, signalConnection.Key.Port, i);
                                }
                            }
                            else if (signalConnection.Value.Signal == -1)
                            {
                                int width = source.GetOutputPortWidth(signalConnection.Value.Port);
                                for (int i = 0; i < width; i++)
                                {
                                    AssignRateTransitionSignal(source, signalConnection.Value.Port, i, sys, signalConnection.Key.Port, signalConnection.Key.Signal + i);
                                }
                            }
                            else
                            {
                                AssignRateTransitionSignal(source, signalConnection.Value.Port, signalConnection.Value.Signal, sys, signalConnection.Key.Port, signalConnection.Key.Signal);
                            } // if selecting all the entries or inidividual
                        } // iterating across the signal map
                    } // if signals can be wired within the model
                } // iterating through each predecessor
            } // checking if predecessor exists

            // validate every single input is realized
            for (int ipInd=0; ipInd<sys.NumberOfInputPorts; ipInd++)
            {
                int signals = sys.GetInputPortWidth(ipInd);
                QSignal[] ip = sys.GetInputPort(ipInd);

                if (ip==null || ip.Length!=signals)
                {
                    throw new QException(string.Format("The system {0} input port {1} width ({2}) does not match the number of connected signals at that port.", sys.ToString(), ipInd, signals));
                }

                for (int j=0; j<ip.Length; j++)
                {
                    if (ip[j]==null)
                    {
                        throw new QException(string.Format("The system {0} has an unspecified input signal at port {1}, signal {2}.", sys.ToString(), ipInd, j));
                    }
                }
            } // for each input port


        }

        /// <summary>
        /// Recursive topological sort for subsystems by calling DFS from a single subsystem.
        /// </summary>
        /// <param name="sys">Pointer to system to process</param>
        private void SortSubmodel(QModelSystem sys)
        {
            // FindLoops may add blocks to model itself and remove them from unsortedModel. The
            // root is therefore checked again before it is removed here.
            var root = FindRoot(sys);
            var isPresent = unsortedModel.Contains(root);

            if (isPresent)
            {
                unsortedModel.Remove(root);
            }

            // Predecessors are sorted before the root is added, giving a post-order. Each block
            // therefore runs after the blocks that feed it.
            if (root.Predecessors != null)
            {
                foreach (var pred in root.Predecessors)
                {
                    if (unsortedModel.Contains(pred.System))
                    {
                        SortSubmodel(pred.System);
                    }
                }
            }

            if (isPresent)
            {
                model.Add(root);
            }

            return;
        }


        class ModelTreeNode
        {
            public int Depth;
            public int LoopCount;
        }

        QModelSystem bestRoot;
        Dictionary<QModelSystem, List<int>> loopsToSystem;

        /// Finds the system to use as the root of the next sort step.
        private QModelSystem FindRoot(QModelSystem sys)
        {
            // bestRoot is shared state that FindLoops updates during the search, so it has to be
            // reset for each new search.
            bestRoot = sys;
            Dictionary<QModelSystem, ModelTreeNode> treeInfo = new Dictionary<QModelSystem, ModelTreeNode>();
            bestRoot = sys;
            loopsToSystem = new Dictionary<QModelSystem, List<int>>();
            FindLoops(sys, 0, treeInfo);
            ModelTreeNode node;
            // When the starting system is not on any loop, it is used as the root itself.
            // Otherwise the candidate FindLoops chose is used.
            if (treeInfo.TryGetValue(sys, out node) && node.LoopCount == 0)
            {
                return sys;
            }
            else
            {
                return bestRoot;
            }
        }

        /// Recursive topological sort algorithm. DFS to find the root with the most possible loops of equal priority. 
        private void FindLoops(QModelSystem sys, int depth, Dictionary<QModelSystem, ModelTreeNode> treeInfo)
        {
            ModelTreeNode info;
            // Systems that are already sorted, or that are outside this solver, end the search.
            if (!unsortedModel.Contains(sys))
            {
                return;
            }
            // A system reached again has its loop count reset, so the counts only reflect the
            // current visit.
            if (treeInfo.ContainsKey(sys))
            {
                treeInfo.TryGetValue(sys, out info);
                info.LoopCount = 0;
            }
            else
            {
                // create the node for the tree
                info = new ModelTreeNode();

                // add the node to the dictionary of evaluated systems
                treeInfo.Add(sys, info);
            }
            // set the depth
            info.Depth = depth;

            if (sys.Predecessors != null)
            {
                bool inloop = true;
                foreach (var predecessor in sys.Predecessors)
                {
                    var child = predecessor.System;

                    // Simulation contexts can be nested so predecessors may not be in the same context
                    if (!unsortedModel.Contains(child))
                    {
                        continue;
                    }

                    bool wasInLoop = inloop;
                    inloop = false;

                    // If a child has already been evaluated (black)
                    if (treeInfo.ContainsKey(child))
                    {
                        ModelTreeNode childInfo;
                        treeInfo.TryGetValue(child, out childInfo);

                        List<int> loopdepths;


                        // track where the algebraic loop is - based on depth of start (inclusive) to the depth of end (exclusive)
                        if (loopsToSystem.ContainsKey(child))
                        {
                            loopsToSystem.TryGetValue(child, out loopdepths);
                        }
                        else
                        {
                            loopdepths = new List<int>();
                            loopsToSystem.Add(child, loopdepths);
                        }
                        loopdepths.Add(depth);
                    }
                    else
                    {
                        // Otherwise recurse into the child (white->grey)
                        FindLoops(child, depth + 1, treeInfo);

                        // A system stays marked as in a loop only while every recursed predecessor
                        // was itself consumed into model by the recursion.
                        inloop = wasInLoop && !unsortedModel.Contains(child);

                    }

                    // iterate over all nodes, inclusively more than the start, exclusive of the end to see if we're in a loop.
                    loopsToSystem.Values.ForEach(d => { if (d != null) foreach (int s in d) { if (s >= depth) info.LoopCount++; } });

                    // now, if we've gone into the tail of this after coming through the loop, we can remove the loop tracking
                    if (loopsToSystem.ContainsKey(sys))
                    {
                        loopsToSystem.Remove(sys);
                    }

                } // iterate over the predecessors


                // indicates that this was part of a loop, but its not a root so tail recurse here to add it to the model.
                if (inloop)
                {
                    model.Add(sys);
                    unsortedModel.Remove(sys);
                    return;
                }
            } // algebraic loop checking
            else
            {
                model.Add(sys);
                unsortedModel.Remove(sys);
                return;
            }

            ModelTreeNode bestnode;
            treeInfo.TryGetValue(bestRoot, out bestnode);

            // If our last one was not in a loop but this one is, use the system
            // in the loop as the start of the next evaluation
            if (!bestRoot.LastInLoop && sys.LastInLoop)
            {
                bestRoot = sys;
            }
            // IF this was a deep loop we have a chance to find more loops to promote.
            else if (info.LoopCount > bestnode.LoopCount && sys.LastInLoop == bestRoot.LastInLoop)
            {
                bestRoot = sys;
            }

            return;
        }


        /// <summary>
        /// Assigns rate transition signals from the source system output to the sink system input based on the supplied addressing, data types, and dimensions of the signals. 
        /// </summary>
        /// <param name="source">The source system.</param>
        /// <param name="sourcePort">The source port.</param>
        /// <param name="sourceIndex">The source index byte offset.</param>
        /// <param name="sink">The sink system.</param>
        /// <param name="sinkPort">The sink port.</param>
        /// <param name="sinkIndex">The sink index byte offset.</param>
        private void AssignRateTransitionSignal(QModelSystem source, int sourcePort, int sourceIndex, QModelSystem sink, int sinkPort, int sinkIndex)
        {
            // One parameter is shared between the source output and the sink input. It is
            // synchronous only if neither side's context nor its simulation runs asynchronously.
            QRateTransitionParameter parameter = new QRateTransitionParameter(SimContext);

            // Only if all related models are running at the same non-asynchronous rates can we attempt to
            // interchange signals between them with consistent data.
            if ((sink.Context.SimContext.AsynchronousMode == true) || (sink.Context.AsynchronousMode == true) ||
                (source.Context.SimContext.AsynchronousMode == true) || (source.Context.AsynchronousMode == true))
            {
                // Make the rate transition asynchronous.
                source.AssignRateTransitionOutput(parameter, sourcePort, sourceIndex, false);
            }
            else
            {
                // Make the rate transition synchronous.
                source.AssignRateTransitionOutput(parameter, sourcePort, sourceIndex, true);
            }

            // The sink reads 0.0 until the source first writes a value.
            QRateTransitionSource sinkparameter = new QRateTransitionSource(sink.Context, parameter, 0.0); // The initial sourcevalue := 0

            // The port and index are checked before the sink array is written. This turns a bad
            // signal map into a described error instead of an index exception.
            if (sinkPort < 0 || sinkPort >= sink.NumberOfInputPorts)
            {
                throw new QException(string.Format("Error assigning input signal references for a system. The number of input ports from predecessor exceeds the number of input ports for the system ({0}).", sink.NumberOfInputPorts));
            }

            if (sinkIndex < 0 || sinkIndex >= sink.GetInputPortWidth(sinkPort))
            {
                throw new QException(string.Format("Error assigning input signal references for a system. The number of signals from predecessor outputs exceeds the number of inputs for the system ({0}).", sink.GetInputPortWidth(sinkPort)));
            }
            sink.GetInputPort(sinkPort)[sinkIndex] = sinkparameter;

        }


        /// <summary>
        /// Specifies whether to debug the synchronizer and display the nanoseconds used to compute states in the solver
        /// </summary>
        /// <param name="show">The show to set.</param>
        public void ShowDebugComputationTime(bool show)
        {
            this.debugComputationTime = show;
        }


        /// <summary>
        /// Intended for copying data out of the workspace when the model stops running, since it will not be updated through a solver call to the calculated computed outputs 
        /// which influence the deterministic parameters
        /// </summary>
        public void UpdateRateTransitionParameters()
        {
            // Write out all the deterministic output rate transition parameters
            if ((LocalRateTransitionSinkParameters != null) && (LocalRateTransitionSinkParameters.Count > 0))
            {
                SimContext.AcquireRateTransitionWriteLock();
                try
                {
                    // Write out the deterministic parameters
                    foreach (var parameter in LocalRateTransitionSinkParameters)
                    {
                        if (parameter.IsRateTransitionDeterministic)
                        {
                            parameter.WriteParameterToWorkspace();
                        }
                    }
                }
                finally
                {
                    SimContext.ReleaseRateTransitionWriteLock();
                }
            }
        }




    } // class


    /// <summary>
    /// The engine synchronizer handles lock contention between the simulation and the runtimes, and between
    /// runtimes within the same simulation.
    /// </summary>
    public class TimestepSynchronizer
    {

        Semaphore simwait;

        Semaphore solverwait;


        /// <summary>
        /// Intended for repeated execution counting to trigger events during the simulation that are driven by sampled systems rather than the overall simulation
        /// </summary>
        public int ExecutionCount;

        /// <summary>
        /// Intended for tracking of the simulation time from sampled systems rather than assuming integrator starts first,  those that are not driven by the simulation itself
        /// </summary>
        public double SimulationTime;


        /// <summary>
        /// Constructs a new engine synchronizer.
        /// </summary>
        public TimestepSynchronizer()
        { // only give one resource to sync to
            // Each semaphore starts at zero with a maximum of one, so every wait blocks until its
            // matching release, and a second release before the next wait throws
            // SemaphoreFullException instead of building up credit.
            simwait = new System.Threading.Semaphore(0, 1);

            solverwait = new System.Threading.Semaphore(0, 1);
        }

        /// <summary>
        /// Wait for the solver to finish the computations
        /// </summary>
        public void SimWait()
        {
            simwait.WaitOne();
        }

        /// <summary>
        /// Allow the solver to proceed again
        /// </summary>
        public void SimRelease()
        {
            // A release with nothing waiting is only logged, since the semaphore can hold just
            // one.
            try
            {
                simwait.Release();
            }
            catch (SemaphoreFullException)
            {
                QLog.Write(this, "SimRelease() Warning simulation semaphore full.", QLogLevel.Debug);
            }
        }

        /// <summary>
        /// Wait for the simulation to release
        /// </summary>
        public void SolverWait()
        {
            solverwait.WaitOne();
        }

        /// <summary>
        /// Allow the simulation to proceed again
        /// </summary>
        public void SolverRelease()
        {
            try
            {
                solverwait.Release();
            }
            catch (SemaphoreFullException)
            {
                QLog.Write(this, "SolverRelease() Warning solver semaphore full.", QLogLevel.Debug);
            }
        }


        /// <summary>
        /// Tries to release both solver and engine in case we were stuck waiting on one or the other.
        /// </summary>
        public void ReleaseAll()
        {
            try
            {
                simwait.Release();
            }
            catch (SemaphoreFullException)
            {
                QLog.Write(this, "ReleaseAll() Warning simulation semaphore full.", QLogLevel.Debug);
            }
            try
            {
                solverwait.Release();
            }
            catch (SemaphoreFullException)
            {
                QLog.Write(this, "ReleaseAll() Warning solver semaphore full.", QLogLevel.Debug);
            }
        }
    }

    /// <summary>
    /// Class for solving ordinary differential equations of order 1 with a simple Euler method.
    /// Implements the topological sorter with loops from Hanselman "Implementing Algebraic Loops in Multi-Paradigm Modeling and Simulation"
    /// in order to schedule the solvers for x1=f(t,x1) sub-models.
    /// </summary>
    public class QModelSolverODE1 : QModelSolver
    {

        /// <summary>
        /// Create an ODE solver with a given timestep, which defaults to the context timestep.
        /// </summary>
        public QModelSolverODE1(QModelSimulation context) : this(context, context.Period, false)
        {

        }

        /// <summary>
        /// Create an ODE solver with a given timestep, which defaults to the context timestep.
        /// </summary>
        public QModelSolverODE1(QModelSimulation context, double timestep) : this(context, timestep, false)
        {

        }

        /// <summary>
        /// Create an ODE solver with a given timestep, which defaults to the context timestep.
        /// </summary>
        public QModelSolverODE1(QModelSimulation context, double timestep, bool runInAsynchronousMode) : base(context, timestep, runInAsynchronousMode)
        {
            if (context == null)
            {
                throw new QException("Error: the simulation context used to initialize a solver cannot be null.");
            }
        }

        /// <summary>
        /// Compute the derivatives f(t,x) and integrate over one step.  Because buffers are propagated as references from predecessors, and must guarantee deterministic wait-free lock-free writes,
        /// this design uses triple buffering to first write outputs into an inactive buffer t+dt, awhile the current values t are used for processing in this model.  At the interval of event detection and solver execution (twice the current data rate)
        /// then the values will be copied into active buffers.
        /// </summary>
        protected override void ComputeTimestep()
        {
            if (model == null)
                return;

            // do the derivative integrator update - advance the state by dt (euler integration method)
            // This loop has precedence because the state is needed to be able to compute the outputs.
            if (solverTime > period / 2.0)
            {
                foreach (var sys in model)
                {
                    // note the call to Integrate() is going to use a buffer to write to
                    // b and then switch the pointers so getY points to the newly written values
                    if ((sys.X != null) && (sys.X.Length > 0))
                    {
                        sys.CalculateDerivatives(solverTime);
                        // Perform Euler integration update here to reduce number of loop iterations through each block.
                        for (int j = 0; j < sys.X.Length; j++)
                        {
                            // Explicit Euler: x(t) = x(t-h) + h * f(t-h, x(t-h)), using
                            // derivatives taken at solverTime.
                            sys.X[j] += sys.Xdot[j] * period;
                        }
                    }
                }
            }


            // Now compute the outputs for all subsystems, traversing the blocks in the right order
            foreach (var sys in model)
            {
                // calculates and assigns the outputs to the connection graph.
                sys.CalculateOutputs(solverTime);
            }
        } // execute function
    }


    /// <summary>
    /// Class for solving ordinary differential equations of order 1 with a simple Euler method.
    /// Implements the topological sorter with loops from Hanselman "Implementing Algebraic Loops in Multi-Paradigm Modeling and Simulation"
    /// in order to schedule the solvers for x1=f(t,x1) sub-models.
    /// </summary>
    public class QModelSolverODE2 : QModelSolver
    {
        double[] previousX;
        double[] k1;

        /// <summary>
        /// Create an ODE solver with a given timestep, which defaults to the context timestep.
        /// </summary>
        public QModelSolverODE2(QModelSimulation context) : this(context, context.Period, false)
        {

        }

        /// <summary>
        /// Create an ODE solver with a given timestep, which defaults to the context timestep.
        /// </summary>
        public QModelSolverODE2(QModelSimulation context, double timestep) : this(context, timestep, false)
        {

        }

        /// <summary>
        /// Create an ODE solver with a given timestep, which defaults to the context timestep.
        /// </summary>
        public QModelSolverODE2(QModelSimulation context, double timestep, bool runInAsynchronousMode) : base(context, timestep, runInAsynchronousMode)
        {
            if (context == null)
            {
                throw new QException("Error: the simulation context used to initialize a solver cannot be null.");
            }
        }

        /// <summary>
        /// Must run after the systems are added and before the first step. The arrays are sized by
        /// the sum of NumberOfStates in one flat layout, with each system's slice starting at the
        /// total of the states before it in model order.
        /// </summary>
        public override void InitializeSolverStates()
        {
            int total = 0;

            foreach (var s in systems)
            {
                total += s.NumberOfStates;
            }

            // allocate the vectors
            previousX = new double[total];
            k1 = new double[total]; 
        }

        /// <summary>
        /// Compute the derivatives f(t,x) and integrate over one step.  Because buffers are propagated as references from predecessors, and must guarantee deterministic wait-free lock-free writes,
        /// this design uses triple buffering to first write outputs into an inactive buffer t+dt, awhile the current values t are used for processing in this model.  At the interval of event detection and solver execution (twice the current data rate)
        /// then the values will be copied into active buffers.
        /// </summary>
        protected override void ComputeTimestep()
        {
            if (model == null)
                return;

            // do the derivative integrator update - advance the state by dt (euler integration method)
            // This loop has precedence because the state is needed to be able to compute the outputs.

            QModelSystem sys;
            int i;

            // An empty state vector skips integration altogether. A null previousX, before
            // InitializeSolverStates or after TerminateSolver, throws here.
            if ((solverTime > period / 2.0)&&(previousX.Length>0))
            {
                // create a key for doing a lookup of trajectory data
                double mpt = solverTime - period;

                // Marks the intermediate stages, whose outputs are only used to evaluate
                // derivatives and are not a completed step.
                isMinorTimestep = true;

                int start = 0;
                for ( i = 0; i < model.Count; i++)
                {
                    sys = model[i];
            
                    // note the call to Integrate() is going to use a buffer to write to
                    // b and then switch the pointers so getY points to the newly written values
                    if ((sys.X != null) && (sys.X.Length > 0))
                    {
                        Array.Copy(sys.X, 0, previousX, start, sys.X.Length);
                        sys.CalculateDerivatives(mpt);
                        Array.Copy(sys.Xdot, 0, k1, start, sys.Xdot.Length);

                        // Perform Euler integration update here to reduce number of loop iterations through each block.
                        for (int j = 0; j < sys.X.Length; j++)
                        {
                            sys.X[j] += sys.Xdot[j] * period;
                        }
                    }

                    // The offset advances by NumberOfStates even for systems skipped above. This
                    // keeps the slices aligned with the layout made in InitializeSolverStates.
                    start += sys.NumberOfStates;
                }

                // The outputs at the Euler predictor state are computed before the second
                // derivative evaluation, so systems that read other systems' outputs see the
                // predicted values.
                for (i = 0; i < model.Count; i++)
                {
                    sys = model[i];

                    // calculates and assigns the outputs to the connection graph.
                    sys.CalculateOutputs(solverTime);
                }


                double halfStep = period / 2.0;
                start = 0;

                for (i = 0; i < model.Count; i++)
                {
                    sys = model[i];
            
                    // note the call to Integrate() is going to use a buffer to write to
                    // b and then switch the pointers so getY points to the newly written values
                    if ((sys.X != null) && (sys.X.Length > 0))
                    {
                        sys.CalculateDerivatives(solverTime);

                        // Perform Euler integration update here to reduce number of loop iterations through each block.
                        for (int j = 0; j < sys.X.Length; j++)
                        {
                            // Heun's method: x = x0 + h/2 * (k1 + k2). For example, with h 0.1, k1
                            // 1 and k2 3, x0 increases by 0.2.
                            sys.X[j] = previousX[start+j] + halfStep * (k1[start+j] + sys.Xdot[j]);
                        }
                    }

                    start += sys.NumberOfStates;
                }
            }

            // The final outputs at solverTime are computed with the minor flag cleared, including
            // on steps where integration was skipped.
            isMinorTimestep = false;
            // Now compute the outputs for all subsystems, traversing the blocks in the right order
            for (i = 0; i < model.Count; i++)
            {
                sys = model[i];

                // calculates and assigns the outputs to the connection graph.
                sys.CalculateOutputs(solverTime);
            }
        } // execute function




        /// <summary>
        /// Clearing the arrays means InitializeSolverStates must run again before the next run.
        /// </summary>
        public override void TerminateSolver()
        {
            k1 = null;
            previousX = null;
            base.TerminateSolver();
        }

    }


    /// <summary>
    /// Class for solving ordinary differential equations of order 1 with a simple Euler method.
    /// Implements the topological sorter with loops from Hanselman "Implementing Algebraic Loops in Multi-Paradigm Modeling and Simulation"
    /// in order to schedule the solvers for x1=f(t,x1) sub-models.
    /// </summary>
    public class QModelSolverODE4 : QModelSolver
    {

        double[] previousX;
        double[] k1;
        double[] k2;
        double[] k3;

        /// <summary>
        /// Create an ODE solver with a given timestep, which defaults to the context timestep.
        /// </summary>
        public QModelSolverODE4(QModelSimulation context) : this(context, context.Period, false)
        {

        }

        /// <summary>
        /// Create an ODE solver with a given timestep, which defaults to the context timestep.
        /// </summary>
        public QModelSolverODE4(QModelSimulation context, double timestep) : this(context, timestep, false)
        {

        }

        /// <summary>
        /// Create an ODE solver with a given timestep, which defaults to the context timestep.
        /// </summary>
        public QModelSolverODE4(QModelSimulation context, double timestep, bool runInAsynchronousMode) : base(context, timestep, runInAsynchronousMode)
        {
            if (context == null)
            {
                throw new QException("Error: the simulation context used to initialize a solver cannot be null.");
            }
        }


        public override void InitializeSolverStates()
        {
            int total = 0;

            foreach (var s in systems)
            {
                total += s.NumberOfStates;
            }

            // allocate the vectors
            previousX = new double[total];
            k1 = new double[total];
            k2 = new double[total];
            k3 = new double[total];
        }


        /// <summary>
        /// Compute the derivatives f(t,x) and integrate over one step.  Because buffers are propagated as references from predecessors, and must guarantee deterministic wait-free lock-free writes,
        /// this design uses triple buffering to first write outputs into an inactive buffer t+dt, awhile the current values t are used for processing in this model.  At the interval of event detection and solver execution (twice the current data rate)
        /// then the values will be copied into active buffers.
        /// </summary>
        protected override void ComputeTimestep()
        {
            if (model == null)
                return;

            // do the derivative integrator update - advance the state by dt (euler integration method)
            // This loop has precedence because the state is needed to be able to compute the outputs.

            QModelSystem sys;
            int i;

            // Classic fourth-order Runge-Kutta. k1 is taken at t-h, k2 and k3 at t-h/2, and k4 at
            // t, with each stage's outputs recomputed before the next derivative evaluation.
            if ((solverTime > period / 2.0) && (previousX.Length > 0))
            {
                double key = solverTime - period;

                isMinorTimestep = true;

                double halfStep = period / 2.0;

                int start = 0;
                for (i = 0; i < model.Count; i++)
                {
                    sys = model[i];

                    // note the call to Integrate() is going to use a buffer to write to
                    // b and then switch the pointers so getY points to the newly written values
                    if ((sys.X != null) && (sys.X.Length > 0))
                    {
                        Array.Copy(sys.X, 0, previousX, start, sys.X.Length);
                        sys.CalculateDerivatives(key);
                        Array.Copy(sys.Xdot, 0, k1, start, sys.Xdot.Length);

                        // Perform Euler integration update here to reduce number of loop iterations through each block.
                        for (int j = 0; j < sys.X.Length; j++)
                        {
                            // The state moves forward by half a step along k1 to reach the
                            // midpoint used for k2.
                            sys.X[j] += sys.Xdot[j] * halfStep;
                        }
                    }

                    start += sys.NumberOfStates;
                }
                // Increment the trajectory key
                key += halfStep;
                for (i = 0; i < model.Count; i++)
                {
                    sys = model[i];

                    // calculates and assigns the outputs to the connection graph.
                    sys.CalculateOutputs(key);
                }

                start = 0;
                for (i = 0; i < model.Count; i++)
                {
                    sys = model[i];

                    // note the call to Integrate() is going to use a buffer to write to
                    // b and then switch the pointers so getY points to the newly written values
                    if ((sys.X != null) && (sys.X.Length > 0))
                    {
                        sys.CalculateDerivatives(key);
                        Array.Copy(sys.Xdot, 0, k2, start, sys.Xdot.Length);

                        // Perform Euler integration update here to reduce number of loop iterations through each block.
                        for (int j = 0; j < sys.X.Length; j++)
                        {
                            // The k3 stage restarts from the saved state and moves half a step
                            // along k2.
                            sys.X[j] = previousX[start + j] + halfStep * sys.Xdot[j];
                        }
                    }

                    start += sys.NumberOfStates;
                }

                for (i = 0; i < model.Count; i++)
                {
                    sys = model[i];

                    // calculates and assigns the outputs to the connection graph.
                    sys.CalculateOutputs(key);
                }

                start = 0;
                for (i = 0; i < model.Count; i++)
                {
                    sys = model[i];

                    // note the call to Integrate() is going to use a buffer to write to
                    // b and then switch the pointers so getY points to the newly written values
                    if ((sys.X != null) && (sys.X.Length > 0))
                    {
                        sys.CalculateDerivatives(key);
                        Array.Copy(sys.Xdot, 0, k3, start, sys.Xdot.Length);

                        // Perform Euler integration update here to reduce number of loop iterations through each block.
                        for (int j = 0; j < sys.X.Length; j++)
                        {
                            // A full step along k3 gives the end-point state used for k4.
                            sys.X[j] = previousX[start + j] + period * sys.Xdot[j];
                        }
                    }

                    start += sys.NumberOfStates;
                }

                for (i = 0; i < model.Count; i++)
                {
                    sys = model[i];

                    // calculates and assigns the outputs to the connection graph.
                    sys.CalculateOutputs(solverTime);
                }


                double div6Step = period / 6.0;
                start = 0;
                for (i = 0; i < model.Count; i++)
                {
                    sys = model[i];

                    // note the call to Integrate() is going to use a buffer to write to
                    // b and then switch the pointers so getY points to the newly written values
                    if ((sys.X != null) && (sys.X.Length > 0))
                    {
                        sys.CalculateDerivatives(solverTime);

                        // Combine the intermediate slopes into the final state update
                        for (int j = 0; j < sys.X.Length; j++)
                        {
                            // The weights are 1, 2, 2 and 1 over 6. For example, with h 0.6 and
                            // all slopes equal to 1, x0 increases by 0.1 * 6 = 0.6.
                            sys.X[j] = previousX[start + j] + div6Step * (k1[start + j] + 2.0*k2[start + j] + 2.0*k3[start + j] + sys.Xdot[j]);
                        }
                    }
                    start += sys.NumberOfStates;

                }
            }

            isMinorTimestep = false;

            // Now compute the outputs for all subsystems, traversing the blocks in the right order
            for (i = 0; i < model.Count; i++)
            {
                sys = model[i];

                // calculates and assigns the outputs to the connection graph.
                sys.CalculateOutputs(solverTime);
            }
        } // execute function


         /// <summary>
         /// Clearing the arrays means InitializeSolverStates must run again before the next run.
         /// </summary>
         public override void TerminateSolver()
        {
            k3 = null;
            k2 = null;
            k1 = null;
            previousX = null;
            base.TerminateSolver();
        }

}
}

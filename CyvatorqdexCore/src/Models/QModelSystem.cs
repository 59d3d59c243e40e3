using System;
using System.Collections.Generic;
using System.Linq;

namespace Cyvator.qdex.Core.Models
{
    /// <summary>
    /// Represents a system in the simulation model. Implements IQModelSystem which provides 
    /// a high level framework for specifying the simulation behaviour of a system. 
    /// The developer must implement the SystemName property and the EvaluateOutputs method, and may override
    /// CalculateDerivatives to define the differential equations describing the system. Any other methods may be overriden if required and 
    /// may be useful as places to synchronize execution of system-specific code.
    /// </summary>
    public abstract class QModelSystem : QModel, IQModelSystem, IQModelWire
    {
        /// <summary>
        /// This field signifies that a dimension is variable and will be resolved during 
        /// model initialization. If a system sets an input port signal dimension to this value
        /// then the simulation engine will attempt to determine the appropriate value, based
        /// on context. This is typically useful for gain blocks, or scope blocks where the values 
        /// are arbitrary and simply pass-through.
        /// </summary>
        public const int VariableDimension = -1;
        /// <summary>
        /// Represents a nested class that defines a parameter binding on a given port signal.
        /// </summary>
        private class PortParameter
        {
            public QLocalParameter lp;  // The local parameter instance
            public int Port;            // The signal port 
            public int Index;           // The index in the given port

            /// <summary>
            /// True constructor for port parameters.
            /// </summary>
            /// <param name="context">The simulation context.</param>
            /// <param name="p">The parameter instance binding any changes in value.</param>
            /// <param name="port">The simulation signal port.</param>
            /// <param name="index">The offset in the simluation signal port.</param>
            public PortParameter(QModelSolver context, QParameter p, int port, int index)
            {
                lp = new QLocalParameter(context, p, 0.0);
                Port = port;
                Index = index;
            }
        }
        private class OutputScopeParameter : PortParameter
        {
            public OutputScopeParameter(QModelSolver context, QParameter p, int port, int index)
                : base(context, p, port, index) { }
        }
        private class InputScopeParameter : PortParameter
        {
            public InputScopeParameter(QModelSolver context, QParameter p, int port, int index)
                : base(context, p, port, index) { }
        }

        /// <summary>
        /// Handler for notifications raised after the outputs of a system have been evaluated.
        /// </summary>
        /// <param name="time">The simulation time.</param>
        /// <param name="value">The output signal vectors of the system.</param>
        public delegate void OutputValueHandler(double time, QSignal[][] value);

        public double[] X;          // The vector of internal model states
        public double[] Xdot;       // The vector of derivatives of the internal model states

        protected QSignal[][] U;    // The collection of input signal vectors
        protected QSignal[][] Y;    // The collection of output signal vectors

        public event OutputValueHandler OnOutputValueUpdated; // Event fired after outputs are evaluated
        public List<QSourceSystem> Predecessors;    // The list of direct predecessors (systems with outputs
                                                    // that directly influence the outputs of this system.
        protected QModelSolver solverContext;       // The simulation context.
        private List<OutputScopeParameter> outputParameters = null;    // Captures the set of output parameters bound on this system
        private List<InputScopeParameter> inputParameters = null;      // Captures the set of input parameters bound on this system
        private List<QRateTransitionSink> rateTransitionLocals = null; // Captures the set of output rate transition parameters bound on this system
        public ModelTreeInfo Node;   // Information about the system node for the algebraic loop search tree
        public bool LastInLoop;      // True if the system can be used to break an algebraic loop

        /// <summary>
        /// Evaluates the output signals of the system at the given time.
        /// </summary>
        /// <param name="t">The simulation context time.</param>
        protected abstract void EvaluateOutputs(double t);
        /// <summary>
        /// Returns the name of this system.
        /// </summary>
        public abstract String SystemName { get; }
        /// <summary>
        /// Sets the default signal dimensions of the ports of this system.
        /// </summary>
        public abstract void SetDefaultSignalDimensions();

        /// <summary>
        /// Determines whether or not the outputs of this system have been evaluated.
        /// If they have not, then they will be evaluated immediately before the
        /// derivative is requested.
        /// </summary>
        public bool HasBeenEvaluated { get; set; }
        /// <summary>
        /// The number of input ports in this model.
        /// </summary>
        public int NumberOfInputPorts
        {
            // Throws NullReferenceException if read before any port count has been set, as happens
            // after the single-argument constructor, unlike NumberOfStates, which reports 0.
            get { return U.Length; }
            set 
            {
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException("NumberOfInputPorts");
                }
                // A new array is made only when the count changes, so setting the same count again
                // keeps existing port widths and signals; a changed count discards every port, and
                // each one starts as null (variable width).
                if (U == null || value != U.Length)
                {
                    U = new QSignal[value][];
                }
            }
        }
        /// <summary>
        /// The number of output ports in this model.
        /// </summary>
        public int NumberOfOutputPorts
        {
            // Throws NullReferenceException if read before any port count has been set, as happens
            // after the single-argument constructor.
            get { return Y.Length; }
            set 
            {
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException("NumberOfOutputPorts");
                }
                // A new array is made only when the count changes; a changed count discards every
                // output port, so widths must be set again afterwards.
                if (Y == null || value != Y.Length)
                {
                    Y = new QSignal[value][];
                }
            }
        }
        /// <summary>
        /// The number of states in the system.
        /// </summary>
        public int NumberOfStates
        {
            // A system without states reports 0 rather than failing, so callers can size state
            // vectors without a null check.
            get { return X != null ? X.Length : 0; }
            set
            {
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException("NumberofStates");
                }
                // X and Xdot are always replaced together, so they keep the same length; a changed
                // count clears both to zero.
                if (X == null || value != X.Length)
                {
                    X = new double[value];
                    Xdot = new double[value];
                }
            }
        }
        /// <summary>
        /// Returns the signal width for a given input port.
        /// </summary>
        /// <param name="port">The port.</param>
        /// <returns></returns>
        public int GetInputPortWidth(int port)
        {
            // A null port means the width is not yet resolved and reads as VariableDimension (-1).
            return U[port] != null ? U[port].Length : QModelSystem.VariableDimension;
        }
        /// <summary>
        /// Sets the signal width for a given input port.
        /// </summary>
        /// <param name="port">The port to set.</param>
        /// <param name="width">The signal width.</param>
        public void SetInputPortWidth(int port, int width)
        {
            // Setting VariableDimension discards the existing signals; the width is resolved again
            // during dimension determination.
            if (width == QModelSystem.VariableDimension)
            {
                U[port] = null;                 // This will be determined by the framework
            }
            else if (U[port] == null || width != U[port].Length)
            {
                U[port] = new QSignal[width];   // Create a set of signals of the specified width (with 0 initialization)
                QSignal[] port_sig = U[port];
                for (int i = 0; i < width; i++)
                {
                    port_sig[i] = new QSignal();
                }
            }
        }
        /// <summary>
        /// Returns the signal vector for a given input port.
        /// </summary>
        /// <param name="port">The input port.</param>
        /// <returns></returns>
        public QSignal[] GetInputPort(int port)
        {
            return U[port]; 
        }
        /// <summary>
        /// Returns the signal width of a given output port.
        /// </summary>
        /// <param name="port">The output port to return the signal width of.</param>
        /// <returns></returns>
        public int GetOutputPortWidth(int port)
        {
            return Y[port] != null ? Y[port].Length : QModelSystem.VariableDimension;
        }
        /// <summary>
        /// Sets the signal width of a given output port.
        /// </summary>
        /// <param name="port">The output port.</param>
        /// <param name="width">The width of the signal (VariableDimension if it needs to be determined).</param>
        public void SetOutputPortWidth(int port, int width)
        {
            // Setting VariableDimension discards the existing output signals; the width is
            // resolved again during dimension determination.
            if (width == QModelSystem.VariableDimension)
            {
                Y[port] = null;                 // This will be determined by the framework
            }
            else if (Y[port] == null || width != Y[port].Length)
            {
                Y[port] = new QSignal[width];   // Create a set of signals of the specified width (with 0 initialization)
                QSignal[] port_sig = Y[port];
                for (int i = 0; i < width; i++)
                {
                    port_sig[i] = new QSignal();
                }
            }
        }
        /// <summary>
        /// Returns the signal vector for a given output port.
        /// </summary>
        /// <param name="port">The output port in this system.</param>
        /// <returns></returns>
        public QSignal[] GetOutputPort(int port)
        {
            return Y[port]; 
        }
        /// <summary>
        /// Returns the simulation context for this system.
        /// </summary>
        public QModelSolver Context
        {
            get { return solverContext; }
        }
        /// <summary>
        /// Standard constructor.
        /// </summary>
        /// <param name="context">The simulation context.</param>
        public QModelSystem(QModelSolver context)
            : base(context)
        {
            // Registers the system with the solver at construction, so every system created with a
            // context is already part of that context.
            InitializeContext(context);
        }
        /// <summary>
        /// Constructor for creating a model with a defined set of input and output ports.
        /// </summary>
        /// <param name="context">The simulation context.</param>
        /// <param name="numInputPorts">The number of input ports.</param>
        /// <param name="numOutputPorts">The number of output ports.</param>
        public QModelSystem(QModelSolver context, int numInputPorts, int numOutputPorts)
            : base(context)
        {
            // The context is set before the port counts, so the system is registered even if a
            // port count later throws.
            InitializeContext(context);

            // Add port structure
            this.NumberOfInputPorts = numInputPorts;
            this.NumberOfOutputPorts = numOutputPorts;
        }

        /// <summary>
        /// Internal method to initialize the simulation context during construction.
        /// </summary>
        /// <param name="context"></param>
        private void InitializeContext(QModelSolver context)
        {
            // Add to context
            if (context == null)
            {
                // Thrown before base state is used; a null context would otherwise fail later in
                // AddSystem.
                throw new QException("Error: the simulation context used to initialize a system cannot be null.");
            }

            solverContext = context;

            // Add this system to the set of system in the simulation context
            solverContext.AddSystem(this);
        }
        /// <summary>
        /// Calculates derivatives for all differential elements in the system.
        /// This method is empty by default and should be overriden by systems with differential elements.
        /// The system is responsible for implementing the set of dynamic relationships between signals, bound parameters,
        /// state variables and time. Derivatives may be calculated explicitly in terms of the state variables, 
        /// conditionally, or in the case of an algebraic value, not at all.
        /// </summary>
        /// <param name="t"></param>
        public virtual void CalculateDerivatives(double t)
        {
        }
        /// <summary>
        /// Returns the system that actually supplies the given port signal. For a system this is
        /// the system itself, with the port and signal passed through unchanged.
        /// </summary>
        /// <param name="port">The input port being analyzed.</param>
        /// <param name="signal">The input port signal being analyzed.</param>
        /// <param name="systemPort">The system port being used to supply input to the analyzed port.</param>
        /// <param name="systemSignal">The system port's signal being used to supply input.</param>
        /// <returns></returns>
        public QModelSystem GetNonvirtualSystem(int port, int signal, out int systemPort, out int systemSignal)
        {
            // A plain system supplies its own signals, so the port and signal come back unchanged;
            // virtual wiring types resolve to the real source instead.
            systemPort = port;
            systemSignal = signal;
            return this;
        }
        /// <summary>
        /// Associates a signal from an output port of one system with an input port of another system in the simulation.
        /// This method is called by the framework when the input port of the current system is wired to the output of 
        /// another system.
        /// </summary>
        /// <param name="port">The port in the current system.</param>
        /// <param name="signal">The port's signal.</param>
        /// <param name="sourceSys">The source system.</param>
        /// <param name="sourcePort">The source system's output port.</param>
        /// <param name="sourceSignal">The source system's output signal.</param>
        private void SetInputSignalForPort(int port, int signal, IQModelWire sourceSys, int sourcePort, int sourceSignal)
        {
            // Find Non-virtual system, and pass through signal indices and ports 
            // for this system.
            QModelSystem realSourceSys = sourceSys.GetNonvirtualSystem(sourcePort, sourceSignal, 
                out sourcePort, out sourceSignal);

            // Check to see if this source system is already known as a Predecessor
            if (this.Predecessors == null)
            {
                // Created lazily, so a system that has no inputs keeps a null Predecessors list;
                // DetermineInputSignalDimensions relies on this.
                Predecessors = new List<QSourceSystem>(1);
            }
            // Reference comparison gives at most one QSourceSystem per source system, however many
            // wires come from it.
            QSourceSystem ps = Predecessors.Find(s => s.System == realSourceSys);

            // If not, create a new one
            if (ps == null)
            {
                ps = new QSourceSystem(realSourceSys);
                Predecessors.Add(ps);
            }

            // Overwrites the output port value if the source port is -1
            // May cause an exception if the source is out of bounds. Validation
            // isn't performed at this point.
            if (sourcePort == -1)
            {
                // A remaining -1 source port is mapped to port 0, so a wildcard on a single-port
                // wire reads the first output port.
                sourcePort = 0;
            }

            // Add a wire to the output port of the source system
            ps.SignalMap.Add(new QSignalReference(port, signal, 0),
                new QSignalReference(sourcePort, sourceSignal, 0));
        }
        /// <summary>
        /// Sets a specific input signal. This method is generic enough to cover all cases where a source system
        /// has a port that can be used to feed multiple ports in another context. This method will be the most
        /// common requiring overrides since it offers the greatest flexibility and control.
        /// </summary>
        /// <param name="port">The input port to write to. If -1 then upto the number of input ports in this system will be written (from source port 0).</param>
        /// <param name="signal">The input port signal offset to write to. In -1 then all signals in the input port will be written.</param>
        /// <param name="sourceSys">The source system (output) to read from.</param>
        /// <param name="sourcePort">The source system output port to read from. If -1 then upto the number of output ports in the source system will be read (to source port 0).</param>
        /// <param name="sourceSignal">The source system output port signal offset to read from. If -1 then all signals in the source port will be read.</param>
        public virtual void SetInputSignal(int port, int signal, IQModelWire sourceSys, int sourcePort = 0, int sourceSignal = 0)
        {
            // A port of -1 wires ports pairwise, starting at sourcePort. For example, 3 inputs, a
            // source with 2 outputs and sourcePort 0 connect input 0 to output 0 and input 1 to
            // output 1; input 2 stays unwired.
            if (port == -1)
            {
                // The count does not account for a non-zero sourcePort, so sourcePort + port can
                // pass the source's last output port; nothing here checks it.
                int p = Math.Min(this.NumberOfInputPorts, sourceSys.NumberOfOutputPorts);
                // If source port is -1, then start at port 0, else adopt the source port as the starting port in the source
                if (sourcePort < 0)
                {
                    sourcePort = 0;
                }
                // Connect to as many ports as are in the system (up to sourceSys's ports starting at sourcePort)
                for (port = 0; port < p; port++)
                {
                    SetInputSignalForPort(port, signal, sourceSys, sourcePort + port, sourceSignal);
                }
            }
            else
            {
                SetInputSignalForPort(port, signal, sourceSys, sourcePort, sourceSignal);
            }
        }
        /// <summary>
        /// Associates all the signals from an output port in one system with those of an input port in another.
        /// This method will assign the signals from the source system's selected port to this system on the selected port starting
        /// from index offset.
        /// </summary>
        /// <param name="port">The input port to write to.</param>
        /// <param name="signalOffset">The index into the input port to start write from.</param>
        /// <param name="sourceSys">The source (output) system to read from.</param>
        /// <param name="sourcePort">The source (output) system's output port to read from.</param>
        public virtual void SetInputSignals(int port, int signalOffset, IQModelWire sourceSys, int sourcePort = 0)
        {
            // A source signal of -1 carries the whole source port, placed starting at signalOffset
            // in the input port.
            SetInputSignal(port, signalOffset, sourceSys, sourcePort, -1);
        }
        /// <summary>
        /// Associates all of the output signals from a port of one system with a port of another algebraically.
        /// </summary>
        /// <param name="port">The input port of this system to save the values to.</param>
        /// <param name="sourceSys">The system to read output from.</param>
        /// <param name="sourcePort">The source system's output port to read from.</param>
        public virtual void SetInputSignals(int port, IQModelWire sourceSys, int sourcePort = 0)
        {
            // Both signal indexes are -1, so the full source port feeds the full input port.
            SetInputSignal(port, -1, sourceSys, sourcePort, -1);
        }
        /// <summary>
        /// Associates all of the signals from all of the output ports of one system with another algebraically.
        /// </summary>
        /// <param name="sourceSys">The simulation system to draw source signals from.</param>
        /// <remarks>The consequence of this call is to "pipe" the outputs of the specified system into the 
        /// corresponding inputs of the current system.</remarks>
        /// <seealso cref="QModelSystem.SetInputSignals(int, IQModelWire, int)"/>
        public virtual void SetInputSystem(IQModelWire sourceSys)
        {
            // All four indexes are -1, so every output port of the source is wired to the input
            // port with the same index.
            SetInputSignal(-1, -1, sourceSys, -1, -1);
        }
        /// <summary>
        /// Calculates the output signals of the system.
        /// </summary>
        /// <param name="t">The simulation context time.</param>
        public void CalculateOutputs(double t)
        {
            // Take a write snapshot of the input parameters for this system
            if (inputParameters != null)
            {
                // Input values are copied before EvaluateOutputs, so bound input parameters show
                // the inputs this evaluation used.
                foreach (var p in inputParameters)
                {
                    // Bad bindings are logged at Debug level and skipped rather than thrown, so a
                    // width that changed after binding does not stop the run.
                    if (p.Port < NumberOfInputPorts)
                    {
                        QSignal[] portSignals = GetInputPort(p.Port);
                        if (p.Index < GetInputPortWidth(p.Port))
                        {
                            p.lp.Value = portSignals[p.Index].Value;
                        }
                        else
                        {
                            QLog.Write(this, String.Format("Warning: cannot set the value of an input scope parameter because its index is invalid ({0}).",
                                p.Index), QLogLevel.Debug);
                        }
                    }
                    else
                    {
                        QLog.Write(this, String.Format("Warning: cannot set the value of an input scope parameter because its port is invalid ({0}).",
                            p.Port), QLogLevel.Debug);
                    }
                }
            }
            // This order is required: the input snapshot comes first, then evaluation, then the
            // output parameters, the rate transitions and the event, which all read the new Y.
            EvaluateOutputs(t);
            if (outputParameters != null)
            {
                foreach (var p in outputParameters)
                {
                    if (p.Port < NumberOfOutputPorts)
                    {
                        QSignal[] portSignals = GetOutputPort(p.Port);
                        if (p.Index < GetOutputPortWidth(p.Port))
                        {
                            p.lp.Value = portSignals[p.Index].Value;
                        }
                        else
                        {
                            QLog.Write(this, String.Format("Warning: cannot set the value of an output scope parameter because its index is invalid ({0}).",
                                p.Index), QLogLevel.Debug);
                        }
                    }
                    else
                    {
                        QLog.Write(this, String.Format("Warning: cannot set the value of an output scope parameter because its port is invalid ({0}).",
                            p.Port), QLogLevel.Debug);
                    }
                }
            }
            // Rate transition sinks take the freshly computed outputs, in the same way as the
            // output scope parameters.
            if (rateTransitionLocals != null)
            {
                foreach (var r in rateTransitionLocals)
                {
                    if (r.Port < NumberOfOutputPorts)
                    {
                        QSignal[] portSignals = GetOutputPort(r.Port);
                        if (r.Index < GetOutputPortWidth(r.Port))
                        {
                            r.Value = portSignals[r.Index].Value;
                        }
                        else
                        {
                            QLog.Write(this, String.Format("Warning: cannot set the value of an rate transition parameter because its index is invalid ({0}).",
                                r.Index), QLogLevel.Debug);
                        }
                    }
                    else
                    {
                        QLog.Write(this, String.Format("Warning: cannot set the value of an rate transition parameter because its port is invalid ({0}).",
                            r.Port), QLogLevel.Debug);
                    }
                }
            }
            // The handler is copied to a local first, so a subscriber removed on another thread
            // between the check and the call does not cause a null call.
            var evt = OnOutputValueUpdated;
            if (evt != null)
            {
                // Subscribers get the live Y arrays, not a copy, so values read after the handler
                // returns may already be overwritten by a later evaluation.
                evt(t, Y);
            }
        }
        /// <summary>
        /// Initializes the set of states in the system. This method may be overriden by classes
        /// that have internal states. By default this method initializes all states and derivatives
        /// to 0.
        /// </summary>
        public virtual void InitializeStates()
        {
            // Clear the state space and derivative vector
            if (X != null)
            {
                // Only the values are cleared; the array lengths set through NumberOfStates stay
                // the same.
                System.Array.Clear(X, 0, X.Length);
            }
            if (Xdot != null)
            {
                System.Array.Clear(Xdot, 0, Xdot.Length);
            }
        }
        /// <summary>
        /// Initializes system-specific objects used during model evaluation such as lookup tables and
        /// interpolation splines. This method may be overriden by classes that have internal states. 
        /// By default this method does nothing.
        /// </summary>
        public virtual void InitializeWorkVectors()
        {
            // Do nothing
        }
        /// <summary>
        /// Initialize the input and output signals in the system. This method may be overriden by classes 
        /// that have internal states. By default this method creates any missing input and output signals.
        /// </summary>
        public virtual void InitializeSignals()
        {
            // Clear the signals in each input port and output port
            this.InitializeInputSignals();
            // Only null signal slots are filled; existing signals and their values are kept.
            this.InitializeOutputSignals();
        }
        /// <summary>
        /// Validates the system. This method may be overriden by classes
        /// that require system level validation. By default this method does nothing.
        /// </summary>
        public virtual void ValidateSystem()
        {
            // Do nothing
        }
        /// <summary>
        /// Determines the correct signal dimensions of the input ports.
        /// </summary>
        /// <returns>True if the signals were resolved, false otherwise.</returns>
        public bool DetermineInputSignalDimensions()
        {
            // Allow the system to set signals
            // Only resolve values for signals that are undefined
            bool resolved = true;
            // The widths are added up for each input port, because several wires can feed
            // different signal ranges of the same port.
            int[] portWidths = new int[this.U.Length];
            bool[] valid = new bool[this.U.Length];
            for (int i = 0; i < valid.Length; i++) valid[i] = true;

            // A system with no wired inputs skips straight to the defaults below.
            if (Predecessors != null)   // Constant systems that have no inputs have a null Predecessors list
            {
                // Every predecessor resolves its dimensions before any width is read, so the sums
                // below use the updated Dimension values.
                foreach (QSourceSystem p in Predecessors)
                {
                    //Allow the system to tune the dimensions of its input port (i.e. a gain block 
                    //could set the n:n dimension of its input port to n-dimensional if its
                    //input is connected to an n-dimensional output.
                    p.DetermineSignalDimensions(this);
                }

                // Iterate through each predecessor
                foreach (QSourceSystem p in Predecessors)
                {
                    foreach (KeyValuePair<QSignalReference, QSignalReference> refs in p.SignalMap)
                    {
                        // A dimension of 0 or less means the source width is still unknown, so the
                        // whole port is left alone in this pass.
                        if (refs.Value.Dimension > 0)
                        {
                            // Update the size of this signal's port
                            portWidths[refs.Key.Port] += refs.Value.Dimension;
                        }
                        else
                        {
                            // Mark this as invalid. This signal's port's width
                            // cannot be determined as of yet.
                            valid[refs.Key.Port] = false;
                            // A false result asks the caller to run this again once the upstream
                            // widths are known.
                            resolved = false;
                        }
                    }
                }
            }

            // Once all the signals have been iterated, set the widths, if possible
            for (int i = 0; i < portWidths.Length; i++)
            {
                // A port with any unresolved wire keeps its current width and is not changed or
                // checked.
                if (valid[i])
                {
                    int width = this.GetInputPortWidth(i);
                    if (width == QModelSystem.VariableDimension)
                    {
                        // If the width is still undefined, look to the default
                        if (portWidths[i] == 0)
                        {
                            portWidths[i] = this.GetDefaultInputSignalDimension(i);
                            if (portWidths[i] == QModelSystem.VariableDimension)
                            {
                                resolved = false;
                            }
                        }
                        // This can store VariableDimension again when the default is also
                        // variable; resolved is false in that case.
                        this.SetInputPortWidth(i, portWidths[i]);
                    }
                    else if (portWidths[i] != 0 && width != portWidths[i])
                    {
                        // If the input is already defined, validate that the new values
                        // are acceptable.
                        throw new QException(String.Format(CoreResources.SignalDimensionMismatch_Expected_Actual, 
                            portWidths[i], width));
                    }
                }
            }

            return resolved;
        }
        /// <summary>
        /// Determines the output signal dimensions of the system.
        /// </summary>
        /// <param name="inputsResolved">True if the inputs have been resolved, false otherwise.</param>
        public virtual void DetermineOutputSignalDimensions(bool inputsResolved)
        {
            // Do nothing by default.
            // This method should be overriden for more advanced systems where output 
            // dimensions may be altered by system internals.
        }
        /// <summary>
        /// Allows a system to assign its input signal preferences. By default this method does nothing.
        /// </summary>
        /// <returns></returns>
        public virtual bool DeterminePreferredInputSignalDimensions()
        {
            return false;
        }
        /// <summary>
        /// Determines the default input signal dimension. This method may or may not use the port index.
        /// This method is used when signal dimensions cannot be resolved for the input port signal
        /// (i.e. unwired inputs). This method should be overriden by classes with inputs that have undefined 
        /// dimensionality. By default this method returns 1.
        /// </summary>
        /// <param name="port">The port that is being analyzed</param>
        /// <returns></returns>
        public virtual int GetDefaultInputSignalDimension(int port)
        {
            // By default an unwired input becomes a scalar.
            return 1;
        }
        /// <summary>
        /// Initializes the outputs of all signals on all ports in the system.
        /// This method may be overriden by classes that have internal states. By default this method initializes the output vector to 0.
        /// </summary>
        public virtual void InitializeOutputs()
        {
            // Port arrays that are still null (unresolved widths) are skipped rather than treated
            // as errors.
            if (Y != null)
            {
                for (int i = 0; i < Y.Length; i++)
                {
                    QSignal[] sigs = Y[i];
                    if (sigs != null)
                    {
                        for (int j = 0; j < sigs.Length; j++)
                        {
                            sigs[j].Value = 0.0;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Performs parameter-driven initialization of the system. This method may be overriden by simulation systems
        /// that have parameter dependencies in their initialization (e.g. Sinusoid). By default this method
        /// calls SetDefaultSignalDimensions, clears the rate transition outputs, and resets bound
        /// parameters to 0.
        /// </summary>
        public virtual void InitializeSystem()
        {
            // Inform this system that it is uninitialized (HasBeenEvaluated is used when evaluating
            // derivatives)
            this.HasBeenEvaluated = false;

            // Call the default signal dimension determination
            this.SetDefaultSignalDimensions();

            // Clean up locals
            if (rateTransitionLocals != null)
            {
                // The rate transition sinks are dropped, not reset, so AssignRateTransitionOutput
                // must be called again after each InitializeSystem.
                rateTransitionLocals.Clear(); // No need to Dispose, just remove references - let the GC clean them up.
            }

            // (Re)init any input scope parameters
            if (inputParameters != null)
            {
                foreach (var p in inputParameters)
                {
                    // Scope bindings are kept across reinitialization; only their values are
                    // reset.
                    p.lp.Value = 0;
                }
            }

            // (Re)init any output scope parameters
            if (outputParameters != null)
            {
                foreach (var p in outputParameters)
                {
                    p.lp.Value = 0;
                }
            }
        }
        /// <summary>
        /// Assigns a parameter and a port association for writing input scope parameter values. These 
        /// values are written when the system is about to update its output.
        /// </summary>
        /// <param name="p">The parameter to write to.</param>
        /// <param name="port">The input port to read from.</param>
        /// <param name="index">The port's signal to read.</param>
        public void AssignInputScopeParameter(QParameter p, int port, int index)
        {
            if (p == null)
            {
                // A null parameter is ignored without an error, so callers can pass optional
                // bindings straight through.
                return; // Nothing is assigned
            }

            // Control ports aren't supported, but are safeguarded here
            if (port < 0 || port >= this.NumberOfInputPorts)
            {
                throw new QException(String.Format("Error: cannot assign an input parameter to this system because the port ({0}) exceeds the number of input ports ({1}).",
                    port, this.NumberOfInputPorts));
            }
            // The index can only be checked against a resolved width; on a variable-width port any
            // non-negative index is accepted and checked again during CalculateOutputs.
            if (index < 0 || (this.GetInputPortWidth(port) != QModelSystem.VariableDimension && 
                index >= this.GetInputPortWidth(port)))
            {
                throw new QException(String.Format("Error: cannot assign an input parameter to this system because the index ({0}) exceeds the input width ({1}).",
                    index, this.GetInputPortWidth(port)));
            }
            if (inputParameters == null)
            {
                inputParameters = new List<InputScopeParameter>(1); // Lazy initialization
            }

            // Each call adds a new binding; binding the same parameter twice writes it twice on
            // every evaluation.
            var portParam = new InputScopeParameter(solverContext, p, port, index);
            inputParameters.Add(portParam);
        }
        /// <summary>
        /// Assigns a parameter and a port association for writing output scope parameter values. These 
        /// values are written immediately after the system's outputs have been calculated.
        /// </summary>
        /// <param name="p">The parameter to write to.</param>
        /// <param name="port">The output port to read from.</param>
        /// <param name="index">The port's signal to read.</param>
        public void AssignOutputParameter(QParameter p, int port, int index)
        {
            if (p == null)
            {
                return; // Nothing is assigned
            }

            // Control ports aren't supported, but are safeguarded here
            if (port < 0 || port >= this.NumberOfOutputPorts)
            {
                throw new QException(String.Format("Error: cannot assign an output parameter to this system because the port ({0}) exceeds the number of output ports ({1}).",
                    port, this.NumberOfOutputPorts));
            }
            // On a variable-width port the index upper bound cannot be checked yet, so it is
            // checked at evaluation time.
            if (index < 0 || (this.GetOutputPortWidth(port)        != QModelSystem.VariableDimension && 
                index >= this.GetOutputPortWidth(port)))
            {
                throw new QException(String.Format("Error: cannot assign an output parameter to this system because the index ({0}) exceeds the output width ({1}).",
                    index, this.GetOutputPortWidth(port)));
            }
            if (outputParameters == null)
            {
                outputParameters = new List<OutputScopeParameter>(1); // Lazy initialization
            }

            var portParam = new OutputScopeParameter(solverContext, p, port, index);
            outputParameters.Add(portParam);
        }
        /// <summary>
        /// Assigns a parameter and a port association for sampling the specified output port signal.
        /// These values are written immediately after the system's outputs have been calculated.
        /// </summary>
        /// <param name="p">The parameter to write to.</param>
        /// <param name="port">The output port to read from.</param>
        /// <param name="index">The port's signal to read.</param>
        /// <param name="isDeterministic">True if the rate transition is deterministic.</param>
        public void AssignRateTransitionOutput(QRateTransitionParameter p, int port, int index, bool isDeterministic)
        {
            if (p == null)
            {
                return; // Nothing is assigned
            }

            // Control ports aren't supported, but are safeguarded here
            if (port < 0 || port >= this.NumberOfOutputPorts)
            {
                throw new QException(String.Format("Error: cannot assign an output rate transition to this system because the port ({0}) exceeds the number of output ports ({1}).",
                    port, this.NumberOfOutputPorts));
            }
            if (index < 0 || (this.GetOutputPortWidth(port) != QModelSystem.VariableDimension &&
                index >= this.GetOutputPortWidth(port)))
            {
                throw new QException(String.Format("Error: cannot assign an output rate transition to this system because the index ({0}) exceeds the output width ({1}).",
                    index, this.GetOutputPortWidth(port)));
            }
            if (rateTransitionLocals == null)
            {
                rateTransitionLocals = new List<QRateTransitionSink>(1); // Lazy initialization
            }

            // The sink starts at 0.0 and gets its first value on the next CalculateOutputs.
            QRateTransitionSink portParam = new QRateTransitionSink(this.Context, p, port, index, 0.0, isDeterministic);
            rateTransitionLocals.Add(portParam);
        }
        /// <summary>
        /// Initializes the set of signals for each of the specified ports in a given system.
        /// </summary>
        /// <param name="port">The signal array of a port. May be null.</param>
        private void InitializePortSignals(QSignal[] port)
        {
            // Only missing slots are filled, so existing signals and wire references stay the
            // same.
            if (port != null) // Null ports must be allowed (i.e. 2-wire systems can have null input ports)
            {
                for (int i = 0; i < port.Length; i++)
                {
                    if (port[i] == null) // Check if the port has been initialized
                    {
                        port[i] = new QSignal();
                    }
                }
            }
        }
        /// <summary>
        /// Initializes the set of signals for each of the input ports in this system. 
        /// </summary>
        protected void InitializeInputSignals()
        {
            if (U != null)
            {
                foreach (QSignal[] port in U)
                {
                    InitializePortSignals(port);
                }
            }
        }
        /// <summary>
        /// Initializes the set of signals for each of the output ports in this system. 
        /// </summary>
        protected void InitializeOutputSignals()
        {
            if (Y != null)
            {
                foreach (QSignal[] port in Y)
                {
                    InitializePortSignals(port);
                }
            }
        }
        /// <summary>
        /// Returns the current output value for a given port and signal as stored by the simulation engine.
        /// Results are not evaluated in real-time.
        /// </summary>
        /// <param name="port">The port index.</param>
        /// <param name="signal">The signal index.</param>
        public double OutputAt(int port, int signal)
        {
            // Port and signal are checked before the lock is taken, so the widths can change
            // between the check and the read.
            if (port < 0 || port >= this.Y.Length)
            {
                throw new QException(String.Format(CoreResources.InvalidOutputPort_Port_NumPorts, port, this.Y.Length));
            }
            // Throws NullReferenceException rather than QException if this port's width is still
            // unresolved (Y[port] is null).
            if (signal < 0 || signal >= this.Y[port].Length)
            {
                throw new QException(String.Format(CoreResources.InvalidOutputPortSignal_Port_Signal_NumSignals, port, signal, this.Y[port].Length));
            }

            double ans;
            // The read lock keeps the value from being taken while the simulation is writing the
            // workspace; the release is in finally, so an exception cannot leave the lock held.
            solverContext.SimContext.AcquireWorkspaceReadLock();
            try
            {
                ans = Y[port][signal].Value;
            }
            finally
            {
                solverContext.SimContext.ReleaseWorkspaceReadLock();
            }
            return ans;
        }
        /// <summary>
        /// Returns the current output vector for a given port as stored by the simulation engine.
        /// </summary>
        /// <param name="port">The port index.</param>
        /// <remarks>Results are not evaluated in real-time.</remarks>
        public double[] OutputsAt(int port)
        {
            if (port < 0 || port >= this.Y.Length)
            {
                throw new QException(String.Format(CoreResources.InvalidOutputPort_Port_NumPorts, port, this.Y.Length));
            }

            // The result is a copy sized before the lock is taken, so callers never hold the live
            // signal array.
            double[] ans = new double[Y[port].Length];
            solverContext.SimContext.AcquireWorkspaceReadLock();
            try
            {
                QSignal[] sigs = Y[port];
                for (int i = 0; i < ans.Length; i++)
                {
                    ans[i] = sigs[i].Value;
                }
            }
            finally
            {
                solverContext.SimContext.ReleaseWorkspaceReadLock();
            }
            return ans;
        }
    }
}

using System;
using System.Collections.Generic;

namespace Cyvator.qdex.Core.Models
{
    /// <summary>
    /// Implements a rate transition sink (where values are sent to for the model rate transition) 
    /// to be used in a model workspace.
    /// </summary>
    /// <seealso cref="Cyvator.qdex.Core.Models.QSignal" />
    public class QRateTransitionSink : QSignal
    {
        private QModelSolver context;
        private QRateTransitionParameter referenceParameter;
        private bool hasBeenUpdated;
        private bool isRateTransitionDeterministic;

        /// <summary>
        /// The default is rate transition deterministic
        /// </summary>
        private const bool DEFAULT_IS_RATE_TRANSITION_DETERMINISTIC = true;

        /// <summary>
        /// The port
        /// </summary>
        public int Port;

        /// <summary>
        /// The index
        /// </summary>
        public int Index;

        /// <summary>
        /// Gets a value indicating whether this instance has been updated.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance has been updated; otherwise, <c>false</c>.
        /// </value>
        public bool HasBeenUpdated
        {
            get { return hasBeenUpdated; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is rate transition deterministic.
        /// </summary>
        public bool IsRateTransitionDeterministic
        {
            get { return isRateTransitionDeterministic; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="QRateTransitionSink"/> class.
        /// Default value is <value>0</value>, default rate transition is deterministic.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="parameterSink">The rate transition parameter sink.</param>
        /// <param name="port">The port.</param>
        /// <param name="index">The index.</param>
        public QRateTransitionSink(QModelSolver context, QRateTransitionParameter parameterSink, int port, int index) : this(context, parameterSink, port, index, 0, true)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="QRateTransitionSink" /> class.
        /// </summary>
        /// <param name="context">The simulation model context.</param>
        /// <param name="parameterSink">The rate transition parameter sink.</param>
        /// <param name="port">The port number.</param>
        /// <param name="index">The index.</param>
        /// <param name="defaultValue">The default value</param>
        /// <param name="isDeterministic">Flag indicating whether this parameter has deterministic rate transition or not</param>
        /// <exception cref="QException">Error: the context used to initialize a local parameter cannot be null.</exception>
        public QRateTransitionSink(QModelSolver context, QRateTransitionParameter parameterSink, int port, int index, double defaultValue, bool isDeterministic)
        {
            if (context == null)
            {
                throw new QException("Error: the context used to initialize a local parameter cannot be null.");
            }

            this.context = context;
            this.referenceParameter = parameterSink;
            // The default value sits in val without setting the updated flag, so it is never
            // written to the workspace until a real assignment occurs.
            this.val = defaultValue;
            this.Port = port;
            this.Index = index;
            this.hasBeenUpdated = false;
            this.isRateTransitionDeterministic = isDeterministic;

            // Every sink is added to the solver's list on construction, with no removal and no
            // check for duplicates.
            if (context.LocalRateTransitionSinkParameters == null)
            {
                context.LocalRateTransitionSinkParameters = new List<QRateTransitionSink>(1);
            }

            context.LocalRateTransitionSinkParameters.Add(this);
        }

        /// <summary>
        /// Gets or sets the value.
        /// Setting the value marks this sink as updated; the value is transferred to the
        /// rate transition parameter by <see cref="WriteParameterToWorkspace"/>.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        public override double Value
        {
            get
            {
                return val;
            }
            set
            {
                val = value;
                // Any assignment counts as an update, even one that repeats the same value.
                hasBeenUpdated = true;
            }
        }

        /// <summary>
        /// Writes the parameter to the model workspace.
        /// </summary>
        public void WriteParameterToWorkspace()
        {
            // A null parameter discards the value. The flag is cleared anyway, so each assignment
            // is written at most once.
            if (referenceParameter != null && hasBeenUpdated)
            {
                // This uses the unlocked Value, so the caller must hold the workspace write lock.
                referenceParameter.Value = this.val;
            }

            hasBeenUpdated = false;
        }
    }
}

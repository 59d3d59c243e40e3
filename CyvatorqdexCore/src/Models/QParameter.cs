namespace Cyvator.qdex.Core.Models
{
    /// <summary>
    /// Implements a parameter to be used in a model workspace.
    /// </summary>
    public class QParameter
    {
        /// <summary>
        /// Fired when the parameter value has been modified.
        /// This event handler is only fired when <see cref="ValueSync" /> is used. 
        /// Use <see cref="Value"></see> to suppress invocations of this event handler.
        /// </summary>
        /// <param name="v">The v.</param>
        public delegate void ParameterUpdate(double v);

        /// <summary>
        /// The simulation context. Access to the value of the parameter is guarded by its
        /// AcquireWorkspaceReadLock()/ReleaseWorkspaceReadLock() and
        /// AcquireWorkspaceWriteLock()/ReleaseWorkspaceWriteLock() calls.
        /// </summary>
        protected QModelSimulation simContext;
        /// <summary>
        /// The value.
        /// </summary>
        protected double val;

        /// <summary>
        /// Event called when the parameter value has been modified.
        /// This event handler is only fired when <see cref="ValueSync" /> is used. 
        /// Use <see cref="Value"></see> to suppress invocations of this event handler.
        /// </summary>
        public ParameterUpdate OnParameterUpdate;

        /// <summary>
        /// Initializes a new instance of the <see cref="QParameter"/> class.
        /// </summary>
        protected QParameter()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="QParameter"/> class.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <exception cref="QException">Error: the simulation context used to initialize a parameter cannot be null.</exception>
        public QParameter(QModelSimulation context) : this(context, 0)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="QParameter"/> class.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="v">The v.</param>
        /// <exception cref="QException">Error: the simulation context used to initialize a parameter cannot be null.</exception>
        public QParameter(QModelSimulation context, double v)
        {
            if (context == null)
            {
                throw new QException("Error: the simulation context used to initialize a parameter cannot be null.");
            }

            this.simContext = context;
            this.val = v;
            // The constructor registers the parameter with the workspace, so every instance made
            // this way becomes part of the simulation it was built with.
            this.simContext.AddWorkspaceParameter(this);
        }

        /// <summary>
        /// Gets or sets the value.
        /// This access is for internal use only. Only use this from this object's event handler.
        /// Use instead <see cref="ValueSync"/> if you need to access this property from outside. 
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        public virtual double Value
        {
            // Value uses no lock and fires no event. It is meant for code already holding the
            // workspace lock, such as an update handler.
            get => val;
            set => val = value;
        }

        /// <summary>
        /// Sets or gets the value in safe mode: the appropriate locks are acquired.
        /// The <see cref="OnParameterUpdate" /> event handler is fired when this setter is used.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        public double ValueSync
        {
            get
            {
                simContext.AcquireWorkspaceReadLock();

                try
                {
                    return val;
                }
                finally
                {
                    simContext.ReleaseWorkspaceReadLock();
                }
            }
            set
            {
                simContext.AcquireWorkspaceWriteLock();

                try
                {
                    val = value;
                }
                finally
                {
                    simContext.ReleaseWorkspaceWriteLock();
                }

                // The handler runs after the write lock is released, so it can call ValueSync
                // without deadlocking, and it sees the new value already stored.
                if (OnParameterUpdate != null)
                {
                    OnParameterUpdate(value);
                }
            }
        }
    }
}

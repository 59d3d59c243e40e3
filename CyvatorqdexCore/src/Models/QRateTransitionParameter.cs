namespace Cyvator.qdex.Core.Models
{
    /// <summary>
    /// Implements a rate transition parameter to be used in a model workspace.
    /// </summary>
    public class QRateTransitionParameter
    {
        /// <summary>
        /// The simulation context. Access to the value of the parameter is guarded by its
        /// AcquireWorkspaceReadLock()/ReleaseWorkspaceReadLock() and
        /// AcquireWorkspaceWriteLock()/ReleaseWorkspaceWriteLock() calls.
        /// </summary>
        protected QModelSimulation simContext;
        /// <summary>
        /// The value
        /// </summary>
        protected double val;

        /// <summary>
        /// Initializes a new instance of the <see cref="QRateTransitionParameter"/> class.
        /// </summary>
        protected QRateTransitionParameter()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="QRateTransitionParameter"/> class.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <exception cref="QException">Error: the simulation context used to initialize a parameter cannot be null.</exception>
        public QRateTransitionParameter(QModelSimulation context) : this(context, 0)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="QRateTransitionParameter"/> class.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="v">The v.</param>
        /// <exception cref="QException">Error: the simulation context used to initialize a parameter cannot be null.</exception>
        public QRateTransitionParameter(QModelSimulation context, double v)
        {
            if (context == null)
            {
                throw new QException("Error: the simulation context used to initialize a parameter cannot be null.");
            }

            this.simContext = context;
            this.val = v;
            // Registration ties this parameter to the workspace, where sinks write to it and
            // sources read from it.
            this.simContext.AddRateTransitionParameter(this);
        }

        /// <summary>
        /// Gets or sets the value.
        /// This access is for internal use only.
        /// Use instead <see cref="ValueSync"/> if you need to access this property from outside. 
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        public virtual double Value
        {
            // The unlocked access is what the rate-transition sinks and sources use; outside code
            // should use ValueSync.
            get => val;
            set => val = value;
        }

        /// <summary>
        /// Sets or gets the value in safe mode: the appropriate locks are acquired.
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
            }
        }
    }
}

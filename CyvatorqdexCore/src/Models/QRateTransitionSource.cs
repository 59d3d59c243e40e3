using System.Collections.Generic;

namespace Cyvator.qdex.Core.Models
{
    /// <summary>
    /// Implements a rate transition source (source of values for the model rate transition)
    /// to be used in a model workspace.
    /// <seealso cref="Cyvator.qdex.Core.Models.QSignal" />
    /// </summary>
    public class QRateTransitionSource : QSignal
    {
        private QModelSolver context;
        private QRateTransitionParameter referenceParameter;

        /// <summary>
        /// Initializes a new instance of the <see cref="QRateTransitionSource"/> class.
        /// Default value is equal to <value>0</value>.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="parameterSource">The rate transition parameter source.</param>
        public QRateTransitionSource(QModelSolver context, QRateTransitionParameter parameterSource) : this(context, parameterSource, 0)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="QRateTransitionSource"/> class.
        /// </summary>
        /// <param name="context">The simulation model context.</param>
        /// <param name="parameterSource">The rate transition parameter source.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <exception cref="QException">Error: the context used to initialize a local parameter cannot be null.</exception>
        public QRateTransitionSource(QModelSolver context, QRateTransitionParameter parameterSource, double defaultValue)
        {
            if (context == null)
            {
                throw new QException("Error: the context used to initialize a local parameter cannot be null.");
            }

            this.context = context;
            this.referenceParameter = parameterSource;
            this.val = defaultValue;

            if (context.LocalRateTransitionSourceParameters == null)
            {
                context.LocalRateTransitionSourceParameters = new List<QRateTransitionSource>();
            }

            // Sources register with the solver just as sinks do, so they can be refreshed from the
            // workspace in bulk.
            context.LocalRateTransitionSourceParameters.Add(this);
        }

        /// <summary>
        /// Reads the parameter from the model workspace
        /// </summary>
        public void ReadParameterFromWorkspace()
        {
            if (referenceParameter != null)
            {
                // When the reference parameter is null the signal keeps its last value, which is
                // the default value until a read occurs.
                Value = referenceParameter.Value;
            }
        }
    }
}

namespace Cyvator.qdex.Core.Models
{
    /// <summary>
    /// This class is a unit that is manipulated in the context of the solver. Parameters are shared across the solver (even across the C/C++ to C# boundary). However, 
    /// there are cases where variables need to be only stored locally in the context of the solver. This class provides a local blackboard that is local to the solver.
    /// Any number of parameters can be mapped to variables local to the solver.
    /// </summary>
    public class QLocalParameter : QSignal
    {
        /// <summary>
        /// This is a reference to the solver's context.
        /// </summary>
        private QModelSolver context;

        /// <summary>
        /// This is a reference to the parameter that is mapped in the workspace. 
        /// </summary>
        private QParameter referenceParameter;

        /// <summary>
        /// Set to true if the parameter value has been updated from a local variable.
        /// </summary>
        private bool hasBeenUpdated;

        /// <summary>
        /// True if the parameter value has been updated from a local variable.
        /// </summary>
        public bool HasBeenUpdated
        {
            get { return hasBeenUpdated; }
        }

        /// <summary>
        /// Creates a local parameter using the solver's context and the parameter source.
        /// </summary>
        /// <param name="context">The solver that is an owner of this local parameter.</param>
        /// <param name="parameterSource">The parameter that this local parameter maps to.</param>
        public QLocalParameter(QModelSolver context, QParameter parameterSource)
           : this(context, parameterSource, 0)
        {

        }

        /// <summary>
        /// Creates a local parameter using the solver's context and the parameter source and sets an initial default value.
        /// </summary>
        /// <param name="context">The solver that is an owner of this local parameter.</param>
        /// <param name="parameterSource">The parameter that this local parameter maps to.</param>
        /// <param name="defaultValue">The initial default value.</param>
        public QLocalParameter(QModelSolver context, QParameter parameterSource, double defaultValue)
        {
            // A context is required because the constructor registers the parameter with the
            // solver straight away.
            if (context == null)
            {
                throw new QException("Error: the context used to initialize a local parameter cannot be null.");
            }

            this.context = context;
            this.referenceParameter = parameterSource;
            this.val = defaultValue;
            this.hasBeenUpdated = false;

            // Add it to the context's list of local parameters.
            context.LocalParameters.Add(this);        
        }

        /// <summary>
        /// This property is the numerical value of the parameter. The numerical value is a double precision floating point number.
        /// </summary>
        public override double Value
        {
            get { return base.Value; }
            set
            {
                // Any assignment, including one from the workspace read, marks the value as
                // updated; the read method clears the flag afterwards.
                base.Value = value;
                hasBeenUpdated = true;
            }
        }

        /// <summary>
        /// Tthis method syncronizes the local parameter with the refernce parameter, which includes reading its value into the local 
        /// variable represented by this local parameter.
        /// </summary>
        public void ReadParameterFromWorkspace()
        {
            if (referenceParameter != null)
            {
                Value = referenceParameter.Value;
            }

            // The flag is cleared after the read, so a value that was only copied in is not
            // written back.
            hasBeenUpdated = false;
        }

        /// <summary>
        /// This method will write the parameter's internal value to the source workspace. This is done to reflect changes made inside the 
        /// context of the solver.
        /// </summary>
        public void WriteParameterToWorkspace()
        {
            // Writes only when the solver changed the value after the last read, so a shared
            // parameter is not overwritten with a stale copy.
            if (referenceParameter != null && hasBeenUpdated)
            {
                referenceParameter.Value = Value;
            }
        }
    }
}

namespace Cyvator.qdex.Core.Views
{
    using Cyvator.qdex.Core.Bindings;
    using Cyvator.qdex.Core.Models;
    using Cyvator.qdex.Core.Numerics;
    using Cyvator.qdex.Core.Style;
    using System;
    
    /// <summary>
    ///     Base Implementation for a <see cref="IQViewChoice" />
    /// </summary>
    public abstract class QViewChoiceBase : QViewButtonBase, IQViewChoice
    {
        #region Private data
        /// <summary>
        /// This hides the "Button" constant inherited from the base class, but only within this
        /// class and its subclasses.
        /// </summary>
        protected const string entityName = "Choice";
        #endregion Private data

        #region Constructor

        /// <summary>
        ///     Initializes a new instance of the <see cref="QViewChoiceBase" /> class.
        /// </summary>
        /// <param name="model">Model.</param>
        protected QViewChoiceBase(IQChoice model)
            : base(model)
        {

        }
        #endregion Constructor

        #region IQViewMenuItem

        /// <summary>
        ///     Event raised when the Visibility Changed Event Occurs
        /// </summary>
        public event Action OnVisibilityChanged;

        /// <summary>
        ///     Notifies bindings that the visibility property has changed.
        /// </summary>
        protected void DoVisibilityChanged()
        {
            // If no binding is attached, nothing is raised.
            OnVisibilityChanged?.Invoke();
        }

        #endregion IQViewMenuItem
    }
}

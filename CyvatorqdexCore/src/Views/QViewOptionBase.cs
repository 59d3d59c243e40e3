namespace Cyvator.qdex.Core.Views
{
    using Cyvator.qdex.Core.Bindings;
    using Cyvator.qdex.Core.Models;
    using Cyvator.qdex.Core.Numerics;
    using Cyvator.qdex.Core.Style;
    using System;
    
    /// <summary>
    ///     Base Implementation for a <see cref="IQViewOption" />
    /// </summary>
    public abstract class QViewOptionBase : QViewButtonBase, IQViewOption
    {
        #region Private data
        /// <summary>
        /// This hides the "Button" constant inherited from the base class.
        /// </summary>
        protected const string entityName = "Option";
        #endregion Private data

        #region Constructor

        /// <summary>
        ///     Initializes a new instance of the <see cref="QViewOptionBase" /> class.
        /// </summary>
        /// <param name="model">Model.</param>
        protected QViewOptionBase(IQOption model)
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
            // If nothing is subscribed, nothing happens.
            OnVisibilityChanged?.Invoke();
        }

        #endregion IQViewMenuItem
    }
}

/*
 * Bridges an IQChoiceList model to a platform choice group that holds a selected index. Model
 * changes set NeedsUpdate, and UpdateNativeView pushes the model's Value into the native control
 * through SetValue under the model's read lock. User selections enter through the Value setter. It
 * hands DoPropertyEvent an action that reads the index back from the native control with GetValue
 * and raises OnValueChanged.
 */
#region

using System;
using Cyvator.qdex.Core.Bindings;
using Cyvator.qdex.Core.Models;
using Cyvator.qdex.Core.Numerics;

#endregion

namespace Cyvator.qdex.Core.Views
{
    /// <summary>
    ///     Base Implementation for a <see cref="IQViewChoiceList" />
    /// </summary>
    public abstract class QViewChoiceListBase : QViewGroup, IQViewChoiceList
    {
        #region Private data

        protected const string entityName = "Choice";
        private IQChoiceList choicesModel;
        private Action SetValueAction;

        #endregion Private data

        #region Abstract methods

        protected abstract int GetValue();
        protected abstract void SetValue(int selectedIndex);

        #endregion

        #region Constructor

        /// <summary>
        ///     Initializes a new instance of the <see cref="QViewChoiceListBase" /> class.
        /// </summary>
        /// <param name="model">Model.</param>
        protected QViewChoiceListBase(IQChoiceList model)
            : base(model)
        {
            // The index raised is read from the native control when the action runs; it is not
            // taken from the assigned value.
            SetValueAction = () => OnValueChanged?.Invoke(GetValue());
            choicesModel = model;
        }

        #endregion Constructor
        #region IQViewChoiceList
        public event QValueChangedHandler<int> OnValueChanged;

        public void ValueChanged(int selectedIndex)
        {
            NeedsUpdate = true;
        }

        /// <summary>
        ///     Gets or Sets the SelectedIndex property.
        /// </summary>
        /// <value>The selected index.</value>
        /// <exception cref="NotSupportedException">The getter is not supported on the view.</exception>
        public int Value
        {
            get => throw new NotSupportedException("The SelectedIndex property of the radio group view is not supported.");
            set
            {
                // The assigned value is ignored, and null is passed as the sender queue.
                DoPropertyEvent(SetValueAction, null, nameof(Value));
            }
        }

        public override void UpdateNativeView()
        {
            choicesModel.AcquireReadLock();
            try
            {
                SetValue(choicesModel.Value);

                if (StyleNeedsUpdate)

                    ApplyStyle();
            }
            finally
            {
                choicesModel.ReleaseReadLock();
            }
        }

        #endregion IQViewGroup
    }
}

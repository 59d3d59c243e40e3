#region

using Cyvator.qdex.Core.Bindings;
using Cyvator.qdex.Core.Numerics;
using System;
using System.Collections.Generic;

using Math = System.Math;
#endregion

namespace Cyvator.qdex.Core.Views
{
    /// <summary>
    ///     Base functionality for the view that represents an <see cref="IQMultiSelectList" />.
    /// </summary>
    public abstract class QViewMultiSelectListBase : QViewGroup, IQViewMultiSelectList
    {
        #region Private data

        protected const string entityName = "MultiSelect";
        private Action SetValueAction;
        /// <summary>
        /// This field is protected so that platform subclasses can read the model directly.
        /// </summary>
        protected IQMultiSelectList model;
        #endregion Private data

        #region Abstract method

        protected abstract vector GetValue();
        protected abstract void SetValue(vector selectedIndices);

        #endregion

        #region Constructor

        /// <summary>
        ///     Initializes a new instance of the <see cref="QViewMultiSelectListBase" /> class.
        /// </summary>
        /// <param name="model">The IQMultiSelectList model</param>
        protected QViewMultiSelectListBase(IQMultiSelectList model)
            : base(model)
        {
            // The event carries the indices read from the native control by GetValue. The assigned
            // vector is not used.
            SetValueAction = () => OnValueChanged?.Invoke(GetValue());
            this.model = model;
        }

        #endregion Constructor

        #region IQViewMultiSelectList

        /// <summary>
        ///     Event that is invoked if the Value changes
        /// </summary>
        public event QValueChangedHandler<vector> OnValueChanged;

        /// <summary>
        ///     Gets or Sets the Value.
        /// </summary>
        /// <value>The indexes of the values that are selected</value>
        /// <exception cref="NotSupportedException">The getter is not supported on the view.</exception>
        public vector Value
        {
            // Reading the selection from the view always throws.
            get => throw new NotSupportedException("The SelectedIndices property of the radio group view is not supported.");
            set
            {
                // The assigned value is ignored, and no sender queue is passed.
                DoPropertyEvent(SetValueAction, null, nameof(Value));
            }
        }

        /// <summary>
        /// The argument is ignored. The refresh pulls model.Value under the read lock.
        /// </summary>
        public void ValueChanged(vector value)
        {
            NeedsUpdate = true;
        }

        #endregion


        #region IQViewGroup

        public override void UpdateNativeView()
        {
            // SetValue receives the model's vector while the read lock is held.
            model.AcquireReadLock();
            try
            {
                SetValue(model.Value);

                if (StyleNeedsUpdate)
                    ApplyStyle();
            }
            finally
            {
                model.ReleaseReadLock();
            }
        }

        #endregion IQViewGroup

        /// <summary>
        ///     Helper method that will convert a vector to a list of numbers
        /// </summary>
        /// <param name="v">The vector of indices.</param>
        /// <returns>The list of indices.</returns>
        protected static List<int> VectorToList(vector v)
        {
            var indices = new List<int>();
            // The vector is indexed from 1 to count inclusive. For example, count 3 reads v[1],
            // v[2] and v[3].
            for (int i = 1, n = v.count; i <= n; i++)
            {
                // The cast truncates each element. For example, 2.0 becomes 2.
                indices.Add((int)v[i]);
            }

            return indices;
        }
    }
}

using System;
using System.Collections.Generic;
using Cyvator.qdex.Core.Bindings;

namespace Cyvator.qdex.Core.Models
{
    /// <summary>
    /// List of choices whose Value selects one child by its 1-based position, with 0 meaning
    /// nothing is selected.
    /// </summary>
    public class QModelChoiceList : QModelGroup, IQModelChoiceList, IQDeepClone<QModelChoiceList, IQModel>
    {
        private int value;
        private Action ValueChangedAction;

        public const int DefaultValue = 0;

        //---- Events ----

        public event QValueChangedHandler<int> OnValueChanged;

        public QModelChoiceList(IQModel parent)
            : base(parent)
        {
            Initialize();
        }

        public QModelChoiceList()
        {
            Initialize();
        }

        private void Initialize()
        {
            ValueChangedAction = delegate
            {
                if (OnValueChanged != null)
                    OnValueChanged(value);
            };

            // Starts at 0, which is in range even before any children have been added.
            Value = DefaultValue;
        }

        #region IQValue<int> Members

        [QScriptable]
        public int Value
        {
            get { return value; }
            set
            {
                // Only an actual change validates, stores and raises the event.
                if (value != this.value)
                {
                    SetValueSilently(value);
                    if (OnValueChanged != null)
                        DoPropertyEvent(ValueChangedAction, null, "Value");
                }
            }
        }

        /// <summary>
        /// Used primarily from binding implementations to set the value of this list when something changes in the UI
        /// </summary>
        /// <param name="value"></param>
        internal void SetValueSilently(int value)
        {
            // Silently force the OnValueChanged event to not fire as a result of setting the value
            if (value < 0 || value > Children.Count)
                throw new QException(this, string.Format(CoreResources.ArgumentOutOfRange_Name_Value, "value", value));

            this.value = value;
        }

        /// <inheritdoc />
        public void ValueChanged(int value)
        {
            Value = value;
        }

        #endregion

        #region IQDeepClone<QModelChoiceList, IQModel> Members

        public override IQModel DeepClone(Dictionary<IQModel, IQModel> modelMapping, IQModel parent)
        {
            QModelChoiceList clone = new QModelChoiceList(parent);
            modelMapping.Add(this, clone);
            clone.DeepCloneMembers(modelMapping, this);
            return clone;
        }

        /// <summary>
        /// Deep clones members on the QModelChoiceList class
        /// </summary>
        public void DeepCloneMembers(Dictionary<IQModel, IQModel> modelMapping, QModelChoiceList original)
        {
            // The field is written directly: the children are cloned after it, so the clone's
            // still-empty child list would fail the range check of the setter.
            value = original.value;

            base.DeepCloneMembers(modelMapping, original);
        }

        #endregion
    }
}

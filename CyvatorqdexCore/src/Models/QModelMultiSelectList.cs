using System;
using System.Collections.Generic;
using System.Linq;
using Cyvator.qdex.Core.Bindings;
using Cyvator.qdex.Core.Numerics;

namespace Cyvator.qdex.Core.Models
{
    /// <summary>
    /// Defines a multiple item selection element in the QML document
    /// </summary>
    /// <seealso cref="IQModel"/>
    public class QModelMultiSelectList : QModelGroup, IQModelMultiSelectList, IQDeepClone<QModelMultiSelectList, IQModel>
    {
        /// <summary>
        /// A vector of 1-based selected child positions, kept sorted, with a lone 0 meaning nothing
        /// is selected.
        /// </summary>
        private vector value;
        private Action ValueChangedAction;

        //---- Events ----

        public event QValueChangedHandler<vector> OnValueChanged;

        public QModelMultiSelectList(IQModel parent)
            : base(parent)
        {
            Initialize();
        }

        public QModelMultiSelectList()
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

            // Starts as a one-element vector, which holds one position before anything is
            // selected.
            this.value = new vector(1);
        }

        #region IQValue<vector> Members

        [QScriptable]
        public vector Value
        {
            get { return value; }
            set
            {
                // A null value is rejected; the setter always raises the event, even when the
                // selection does not change.
                if (value == null)
                    throw new QException(this, string.Format(CoreResources.ArgumentNull_Name, "value"));
                SetValueSilently(value);
                if (OnValueChanged != null)
                    DoPropertyEvent(ValueChangedAction, null, "Value");
            }
        }

        /// <summary>
        /// Used primarily from binding implementations to set the value of this list when something changes in the UI
        /// </summary>
        /// <param name="value"></param>
        internal void SetValueSilently(vector value)
        {
            // Validate that the index is for an existing index.
            int count = value.count;
            List<double> indices = new List<double>();
            // The vector is read with 1-based indexing, from 1 through count.
            for (int i = 1; i <= count; i++)
            {
                double index = value[i];
                // Positions outside 1 to Children.Count are dropped without error; duplicate
                // positions are kept.
                if (index >= 1 && index <= Children.Count)
                    indices.Add(index);
            }
            // Ensures that the item at 0 is selected if no other item was selected.
            if (!indices.Any())
                indices.Add(0);
            //Sorts the elements so that they are ordered properly when they are passed to octave
            this.value = new vector(indices.OrderBy(x => x).ToArray());
        }

        public void ValueChanged(vector value)
        {
            Value = value;
        }

        #endregion

        #region IQDeepClone<QModelMultiSelectList, IQModel> Members

        public override IQModel DeepClone(Dictionary<IQModel, IQModel> modelMapping, IQModel parent)
        {
            QModelMultiSelectList clone = new QModelMultiSelectList(parent);
            modelMapping.Add(this, clone);
            clone.DeepCloneMembers(modelMapping, this);
            return clone;
        }

        /// <summary>
        /// Deep clones members on the QModelMultiSelectList class
        /// </summary>
        public void DeepCloneMembers(Dictionary<IQModel, IQModel> modelMapping, QModelMultiSelectList original)
        {
            // Values are copied into a new vector so the clone does not share the original's
            // vector.
            List<double> tempValue = new List<double>();
            int count = original.value.count;
            for (int i = 1; i <= count; i++)
            {
                tempValue.Add(original.value[i]);
            }
            // The field is written directly: the children are cloned after it, so the setter would
            // filter every position against the clone's still-empty child list.
            value = new vector(tempValue.ToArray());

            base.DeepCloneMembers(modelMapping, original);
        }

        #endregion
    }
}

using Cyvator.qdex.Core.Bindings;
using System;

namespace Cyvator.qdex.Core.Models
{
    /// <summary>
    /// An on/off model whose value changes are pushed to bound views through OnValueChanged.
    /// </summary>
    public class QModelSwitch : QModel, IQModelSwitch
    {
        private bool value;
        private Action ValueChangedAction;

        public const bool DefaultValue = false;

        private void Initialize()
        {
            ValueChangedAction = new Action(() =>
            {
                if(OnValueChanged != null)
                    OnValueChanged(value);
            });
        }

        public QModelSwitch(IQModel parent)
            : base(parent)
        {
            Initialize();
        }

        public QModelSwitch()
        {
            Initialize();
        }

        /// <summary>
        /// The initial state at the time of creation.
        /// </summary>
        /// <returns>The initial state.</returns>
        public bool InitialValue
        {
            get;
            set;
        }

        /// <summary>
        /// The text for the T state.
        /// </summary>
        /// <returns>The on text.</returns>
        /// <example>
        /// "On", "High", "Enabled", etc
        /// </example>
        public string TextOn
        {
            get;
            internal set;
        }

        /// <summary>
        /// The text for the F state.
        /// </summary>
        /// <returns>The off text.</returns>
        /// <example>
        /// "Off", "Low", "Disabled", etc
        /// </example>
        public string TextOff
        {
            get;
            internal set;
        }

        /// <summary>
        /// Event that fires when the value changes.
        /// </summary>
        public event QValueChangedHandler<bool> OnValueChanged;

        /// <summary>
        /// Toggles the value from F to T or T to F.
        /// </summary>
        public void Toggle()
        {
            // Goes through the Value setter, so a toggle always raises the change event.
            Value = !Value;
        }

        /// <summary>
        /// Gets or sets whether the switch value is On (true) or Off (false).
        /// </summary>
        public bool Value
        {
            get
            {
                // Bindings can only be initialized in the ready state, therefore there is no threat
                // of a data race here, since bindings are initialized on the main thread. Also,
                // since 'value' is a primitive, returning it is genuinely atomic operation.
                return value;
            }
            set
            {
                // There is no equality check, so writing the same value still notifies bound
                // views.
                this.value = value;

                if (OnValueChanged != null)
                {
                    DoPropertyEvent(ValueChangedAction, null, "Value");
                }
            }
        }

        /// <summary>
        /// Callback used by the view to push a new value into the model.
        /// </summary>
        /// <param name="value">The new value</param>
        public void ValueChanged(bool value)
        {
            this.Value = value;
        }

        public override IQModel DeepClone(System.Collections.Generic.Dictionary<IQModel, IQModel> modelMapping, IQModel parent)
        {
            var clone = new QModelSwitch(parent);
            modelMapping.Add(this, clone);
            clone.DeepCloneMembers(modelMapping, this);
            return clone;
        }

        public void DeepCloneMembers(System.Collections.Generic.Dictionary<IQModel, IQModel> modelMapping, QModelSwitch original)
        {
            base.DeepCloneMembers(modelMapping, original);
            // The field is written directly so cloning raises no change event.
            value = original.value;
            InitialValue = original.InitialValue;
            TextOn = original.TextOn;
            TextOff = original.TextOff;
        }
    }
}

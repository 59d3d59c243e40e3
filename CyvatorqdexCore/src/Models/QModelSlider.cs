using Cyvator.qdex.Core.Bindings;
using System;

namespace Cyvator.qdex.Core.Models
{
    /// <summary>
    /// A slider model keeping min &lt;= value &lt;= max; every write takes the model's write lock
    /// and change events fire after the lock is released.
    /// </summary>
    public class QModelSlider : QModel, IQModelSlider
    {
        // NOTE: Do not initialize member variables here. Instead, do all the intialization in
        //       the Initialize() method, which is called by all constructors. Inline
        //       initialization does NOT get called when a copy constructor is used, and thus this
        //       would break the deep cloning process.

        private float value;
        private float max;
        private float min;

        private Action ValueChangedAction;
        private Action MinValueChangedAction;
        private Action MaxValueChangedAction;

        public const float DefaultValue = 0.0f;
        public const float DefaultMaxValue = 1.0f;
        public const float DefaultMinValue = 0.0f;

        private void Initialize()
        {
            ValueChangedAction = new Action(() =>
            {
                if(OnValueChanged != null)
                    OnValueChanged(value);
            });

            MinValueChangedAction = new Action(() =>
            {
                if (OnMinValueChanged != null)
                    OnMinValueChanged(min);
            });

            MaxValueChangedAction = new Action(() =>
            {
                if (OnMaxValueChanged != null)
                    OnMaxValueChanged(max);
            });

            // Default min and max to 0 and 1, respectively
            min = DefaultMinValue;
            max = DefaultMaxValue;
            // Default current value to 0
            value = DefaultValue;
        }

        public QModelSlider(IQModel parent)
            : base(parent)
        {
            Initialize();
        }

        public QModelSlider()
        {
            Initialize();
        }

        /// <summary>
        /// The initial value at the time of creation.
        /// </summary>
        /// <returns>The initial value.</returns>
        public float InitialValue
        {
            get;
            set;
        }

        /// <summary>
        /// Event that fires when the value changes.
        /// </summary>
        public event QValueChangedHandler<float> OnValueChanged;
        public event QValueChangedHandler<float> OnMinValueChanged;
        public event QValueChangedHandler<float> OnMaxValueChanged;

        /// <summary>
        /// Gets or sets the current value.
        /// </summary>
        public float Value
        {
            get
            {
                AcquireReadLock();
                try
                {
                    return value;
                }
                finally
                {
                    ReleaseReadLock();
                }
            }
            set
            {
                AcquireWriteLock();
                try
                {
                    // Clamps into the current range, e.g. min 0, max 1, set 1.5 gives 1. The event
                    // fires even when the stored value did not change.
                    this.value = Math.Min(Math.Max(value, min), max);
                }
                finally
                {
                    ReleaseWriteLock();
                }

                if (OnValueChanged != null)
                {
                    DoPropertyEvent(ValueChangedAction, null, "Value");
                }
            }
        }

        /// <summary>
        /// Gets or sets the maximum slider value of the range.
        /// </summary>
        public float MaxValue
        {
            get
            {
                AcquireReadLock();
                try
                {
                    return max;
                }
                finally
                {
                    ReleaseReadLock();
                }
            }
            set
            {
                bool minChanged = false;
                bool maxChanged = false;
                bool valueChanged = false;

                AcquireWriteLock();
                try
                {
                    // Lowering max below min pulls min down to it, and a value above the new max
                    // is clamped, e.g. range 2..5, value 4, max set to 1 gives 1..1 with value 1.
                    if (max != value)
                    {
                        max = value;
                        maxChanged = true;
                        
                        if (value < min)
                        {
                            min = value;
                            minChanged = true;
                        }

                        if (this.value > value)
                        {
                            this.value = value;
                            valueChanged = true;
                        }
                    }
                }
                finally
                {
                    ReleaseWriteLock();
                }

                // Events are raised outside the lock so handlers can read the slider without
                // blocking on it.
                if (minChanged && OnMinValueChanged != null)
                {
                    DoPropertyEvent(MinValueChangedAction, null, "MaxValue");
                }

                if (maxChanged && OnMaxValueChanged != null)
                {
                    DoPropertyEvent(MaxValueChangedAction, null, "MaxValue");
                }

                if (valueChanged && OnValueChanged != null)
                {
                    DoPropertyEvent(ValueChangedAction, null, "MaxValue");
                }
            }
        }

        /// <summary>
        /// Gets or sets the minimum slider value of the range.
        /// </summary>
        public float MinValue
        {
            get
            {
                AcquireReadLock();
                try
                {
                    return min;
                }
                finally
                {
                    ReleaseReadLock();
                }
            }
            set
            {
                bool minChanged = false;
                bool maxChanged = false;
                bool valueChanged = false;

                AcquireWriteLock();
                try
                {
                    // Raising min above max pushes max up to it, and a value below the new min is
                    // lifted, e.g. range 0..1, value 0.5, min set to 3 gives 3..3 with value 3.
                    if (min != value)
                    {
                        min = value;
                        minChanged = true;

                        if (value > max)
                        {
                            max = value;
                            maxChanged = true;
                        }

                        if (this.value < value)
                        {
                            this.value = value;
                            valueChanged = true;
                        }
                    }
                }
                finally
                {
                    ReleaseWriteLock();
                }

                if (minChanged && OnMinValueChanged != null)
                {
                    DoPropertyEvent(MinValueChangedAction, null, "MinValue");
                }

                if (maxChanged && OnMaxValueChanged != null)
                {
                    DoPropertyEvent(MaxValueChangedAction, null, "MinValue");
                }

                if (valueChanged && OnValueChanged != null)
                {
                    DoPropertyEvent(ValueChangedAction, null, "MinValue");
                }
            }
        }

        /// <summary>
        /// Callback used by the view to push a new value into the model.
        /// </summary>
        /// <param name="value">The new value</param>
        public void ValueChanged(float value)
        {
            this.Value = value;
        }

        /// <summary>
        /// Callback used for one-way bindings (PlatformModelToView) that should never be called.
        /// </summary>
        /// <exception cref="InvalidOperationException">Thrown whenever called</exception>
        /// <param name="value">The new value</param>
        public void MinValueChanged(float value)
        {
            throw new InvalidOperationException("The MinValueChanged delegate should not be called since the binding for this property is ModelToView.");
        }

        /// <summary>
        /// Callback used for one-way bindings (PlatformModelToView) that should never be called.
        /// </summary>
        /// <exception cref="InvalidOperationException">Thrown whenever called</exception>
        /// <param name="value">The new value</param>
        public void MaxValueChanged(float value)
        {
            throw new InvalidOperationException("The MaxValueChanged delegate should not be called since the binding for this property is ModelToView.");
        }

        public override IQModel DeepClone(System.Collections.Generic.Dictionary<IQModel, IQModel> modelMapping, IQModel parent)
        {
            var clone = new QModelSlider(parent);
            modelMapping.Add(this, clone);
            clone.DeepCloneMembers(modelMapping, this);
            return clone;
        }

        /// <summary>
        /// Fields are written directly so no change events fire while cloning, and the clamping
        /// setters do not reorder the copy.
        /// </summary>
        public void DeepCloneMembers(System.Collections.Generic.Dictionary<IQModel, IQModel> modelMapping, QModelSlider original)
        {
            max = original.max;
            min = original.min;
            value = original.value;
            InitialValue = original.InitialValue;
            base.DeepCloneMembers(modelMapping, original);
        }
    }
}

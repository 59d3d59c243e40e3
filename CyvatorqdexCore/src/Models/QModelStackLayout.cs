/*
 * A group model that stacks its children along an orientation, vertical by default. Setting
 * Orientation raises OnOrientationChanged through DoPropertyEvent whenever there are subscribers,
 * even if the value is unchanged. The view-to-model callback OrientationChanged throws, because
 * the binding runs model-to-view only. Deep cloning copies the orientation field directly and then
 * the base members.
 */
using Cyvator.qdex.Core.Bindings;
using System;

namespace Cyvator.qdex.Core.Models
{
    public class QModelStackLayout : QModelGroup, IQModelStackLayout
    {
        public event QValueChangedHandler<QLayout.Orientation> OnOrientationChanged;
        private Action OrientationChangedAction;
        private QLayout.Orientation orientation;

        public QModelStackLayout(IQModel parent)
            : base(parent)
        {
            Initialize();
        }

        public QModelStackLayout()
        {
            Initialize();
        }

        public QModelStackLayout(Style.IQStyleSet style)
            : base(style)
        {
           Initialize();
        }

        private void Initialize()
        {
            // OrientationChangedAction is still null at this point, so this step relies on
            // OnOrientationChanged having no subscribers yet, which keeps DoPropertyEvent from
            // being called.
            Orientation = QLayout.Orientation.Vertical;
            OrientationChangedAction = new Action(() =>
            {
                // Reads the field when the action runs, so handlers get the orientation that is
                // current at dispatch, not the one from the set.
                if (OnOrientationChanged != null)
                    OnOrientationChanged(orientation);
            });
        }

        /// <summary>
        /// Callback used for one-way bindings (PlatformModelToView) that should never be called.
        /// </summary>
        /// <exception cref="InvalidOperationException">Thrown whenever called</exception>
        /// <param name="orientation">The new orientation</param>
        public void OrientationChanged(QLayout.Orientation orientation)
        {
            throw new System.InvalidOperationException("The OrientationChanged delegate should not be called since the binding for this property is ModelToView.");
        }

        /// <summary>
        /// Gets or sets the stacking direction of the child models
        /// </summary>
        public QLayout.Orientation Orientation
        {
            get
            {
                return orientation;
            }
            set
            {
                orientation = value;

                if (OnOrientationChanged != null)
                {
                    DoPropertyEvent(OrientationChangedAction, null, "Orientation");
                }
            }
        }

        public override IQModel DeepClone(System.Collections.Generic.Dictionary<IQModel, IQModel> modelMapping, IQModel parent)
        {
            var clone = new QModelStackLayout(parent);
            modelMapping.Add(this, clone);
            clone.DeepCloneMembers(modelMapping, this);
            return clone;
        }

        public void DeepCloneMembers(System.Collections.Generic.Dictionary<IQModel, IQModel> modelMapping, QModelStackLayout original)
        {
            // Writes the field rather than Orientation so that cloning raises no change event.
            orientation = original.orientation;
            base.DeepCloneMembers(modelMapping, original);
        }
    }
}

using System;
using Android.Views;
using Unity;
using Android.Widget;
using Cyvator.qdex.Core;
using Cyvator.qdex.Core.Analytics;
using Cyvator.qdex.Core.Bindings;
using Cyvator.qdex.Core.Style;
using Cyvator.qdex.Core.Views;
using Cyvator.qdex.Play.Droid.Activities;
using Object = Java.Lang.Object;

namespace Cyvator.qdex.Play.Droid.Views
{
    /// <summary>
    /// This class is the View for a toggle switch on Android. It extends QViewSwitchBase
    /// and wraps an Android Switch control.
    /// <seealso cref="QViewSwitch"/>
    /// <seealso cref="QViewSwitchBase"/>
    /// </summary>
    public partial class QViewSwitch : QViewSwitchBase
    {
        /// <summary>
        /// The switch UI element
        /// </summary>
        private Switch uiSwitch;

        /// <summary>
        /// Returns the entity name for analytics, which is just the view name. This is because
        /// the attribute on view defines only the view, not the entity. Since a view can have multiple
        /// entities, the entities have to be defined higher by the model or whatever does the enqueuing.
        /// </summary>
        public override string EntityName
        {
            get
            {
                return "Toggle";
            }
        }

        /// <summary>
        /// Creates a QViewSwitch from the model
        /// </summary>
        /// <param name="model">Model</param>
        [InjectionConstructor]
        public QViewSwitch(IQSwitch model)
            : base(model)
        {
            this.InitializeSwitch();
        }

        /// <summary>
        /// Creates the switch control and event handlers.
        /// </summary>
        private void InitializeSwitch()
        {
            this.uiSwitch = new Switch(QAndroidContext.CurrentContext);
            // Null labels are skipped, so the platform's default on and off text is kept.
            if (this.switchModel.TextOn != null)
            {
                this.uiSwitch.TextOn = this.switchModel.TextOn;
            }
            if (this.switchModel.TextOff != null)
            {
                this.uiSwitch.TextOff = this.switchModel.TextOff;
            }
            this.uiSwitch.CheckedChange += UiSwitchOnCheckedChange;

            this.NativeView = this.uiSwitch;
        }

        /// <summary>
        /// Analytics tracking and call to update.
        /// </summary>
        private void UiSwitchOnCheckedChange(object sender, CompoundButton.CheckedChangeEventArgs checkedChangeEventArgs)
        {
            // The analytics manager is resolved on every toggle, not cached. The event also fires
            // when SetValue changes Checked in code.
            QContext.Container.Resolve<IQAnalyticsManager>().Enqueue(new QClientAnalyticsEvent
            {
                ModuleId = QContext.CurrentDocument?.LearningModuleId,
                ViewName = QDocumentReadingActivity.GetViewName(),
                Action = QAnalyticsEventAction.Toggle.ToString(),
                Entity = this.ModelName,
                Value = this.uiSwitch.Checked.ToString(),
            });
            // Writes the value back to the base model. SetValue then sets Checked to the same
            // value, which does not raise CheckedChange again.
            this.Value = this.uiSwitch.Checked;
        }

        /// <summary>
        /// Applies style background.
        /// </summary>
        public override void ApplyStyle()
        {
            // A UseNativeStyles style leaves the switch's default background untouched. The
            // colour is posted to the UI thread because styles may be applied from other threads.
            if (!this.Style.GetStyle(QStyleKey.UseNativeStyles, false) && this.uiSwitch != null)
                QAndroidContext.CurrentContext.RunOnUiThread(() =>
                {
                    this.uiSwitch.SetBackgroundColor(
                    this.Style.GetStyle(QStyleKey.BackgroundColor, QColor.Clear).ToColor());
                });
        }

        /// <summary>
        /// Makes sure a switch has been initialized before loading.
        /// </summary>
        public override void Load()
        {
            base.Load();
            // Dispose sets the switch to null, so Load rebuilds it when the view is reused after
            // disposal.
            if (this.uiSwitch == null)
            {
                this.InitializeSwitch();
            }
        }

        /// <summary>
        /// Gets the checked property.
        /// </summary>
        /// <returns>Value</returns>
        protected override bool GetValue()
        {
            // This assumes the switch exists. Calling it after Dispose and before Load would
            // throw.
            return this.uiSwitch.Checked;
        }

        /// <summary>
        /// Sets value on main thread.
        /// </summary>
        /// <param name="value">Value</param>
        protected override void SetValue(bool value)
        {
            // Setting Checked on the UI thread raises CheckedChange, which queues a Toggle event
            // just as a user tap does.
            if (this.uiSwitch != null)
                QAndroidContext.CurrentContext.RunOnUiThread(() =>
                {
                    this.uiSwitch.Checked = value;
                });
        }

        /// <summary>
        /// The view's Dispose method.
        /// </summary>
        /// <param name="disposing">Whether to dispose of resources</param>
        protected override void Dispose(bool disposing)
        {
            if (this.uiSwitch != null)
            {
                // Only the handler is detached; the native switch itself is not disposed here.
                this.uiSwitch.CheckedChange -= UiSwitchOnCheckedChange;
                this.uiSwitch = null;
            }
            base.Dispose(disposing);
        }

    }
}

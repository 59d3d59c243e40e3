/*
 * Shows one choice as an Android radio button, built in the constructor and again in Load after
 * Dispose has released it. A click enqueues an analytics event with the button text and then hands
 * the click to the base class. Style and text changes are posted to the UI thread.
 */
namespace Cyvator.qdex.Play.Droid.Views
{
    using Android.Content;
    using Android.Graphics;
    using Android.Widget;
    using System;
    using Unity;
    using Cyvator.qdex.Core;
    using Cyvator.qdex.Core.Analytics;
    using Cyvator.qdex.Core.Style;
    using Cyvator.qdex.Core.Views;
    using Cyvator.qdex.Play.Droid.Activities;

    public class QViewChoice : QViewChoiceBase
    {
        /// <summary>
        /// Scaled by the device screen density before use, so 13 becomes 26 pixels at density 2.
        /// </summary>
        private const Int32 RADIO_BUTTON_VERTICAL_PADDING = 13; // dps, up and down white space

        public override string EntityName => "Choice";
        private RadioButton radioButton;

        [Unity.InjectionConstructor]
        public QViewChoice(Cyvator.qdex.Core.Bindings.IQChoice model)
            : base(model)
        {
            Initialize();
        }

        private void Initialize()
        {
            // The click handler is attached here and removed in Dispose, so each new button is
            // subscribed exactly once.
            radioButton = new RadioButton(QAndroidContext.CurrentContext);

            radioButton.Click += new EventHandler(ClickHandler);

            // The native button includes extra padding, so we'll reduce ours slightly
            var verticalPadding = (Int32)(RADIO_BUTTON_VERTICAL_PADDING * QContext.Device.ScreenDensity);
            radioButton.SetPadding(0, verticalPadding, 0, verticalPadding);

            NativeView = radioButton;
        }

        private void ClickHandler(object sender, System.EventArgs e)
        {
            // The analytics event is enqueued before base.Click, so it records the click even if
            // the base handling fails.
            QContext.Container.Resolve<IQAnalyticsManager>().Enqueue(new QClientAnalyticsEvent
            {
                ModuleId = QContext.CurrentDocument?.LearningModuleId,
                ViewName = QDocumentReadingActivity.GetViewName(),
                Action = QAnalyticsEventAction.Click.ToString(),
                Entity = ModelName,
                Value = radioButton.Text
            });

            base.Click();
        }

        public override void Load()
        {
            base.Load();
            // Dispose nulls the field, so only a disposed choice is rebuilt.
            if (radioButton == null)
            {
                Initialize();
            }
        }

        protected override void Dispose(Boolean disposing)
        {
            if (disposing && radioButton != null)
            {
                // Unsubscribing keeps a released view from calling back into this object.
                radioButton.Click -= ClickHandler;
                radioButton = null;
            }

            base.Dispose(disposing);
        }
        
        public override void ApplyStyle()
        {
            // Set directly, so it assumes LayoutParameters has already been assigned, typically by
            // a parent's AddView. The full width makes the whole row the touch target.
            radioButton.LayoutParameters.Width = -1; // Android enumeration to match parent

            if (!Style.GetStyle(QStyleKey.UseNativeStyles, false))
            {
                QAndroidContext.CurrentContext.RunOnUiThread(() =>
                {
                    // Text Style.
                    var textAlign = QTextAlignment.Center;
                    // A missing alignment or foreground color leaves the button's native value as
                    // it is.
                    if (Style.TryGetStyle(QStyleKey.TextAlignment, out textAlign))
                    {
                        radioButton.Gravity = textAlign.ToGravity();
                    }

                    // Text Color.
                    // Clickable Area around the text is now set to background color
                    var textColor = QColor.Black;
                    if (Style.TryGetStyle(QStyleKey.ForegroundColor, out textColor))
                    {
                        radioButton.SetTextColor(textColor.ToColor());
                    }

                    // The background is always replaced, falling back to transparent.
                    radioButton.SetBackgroundColor(Style.GetStyle(QStyleKey.BackgroundColor, QColor.Transparent).ToColor());

                    // Text Size.
                    var formatting = base.SetFontSize(new QFormatting());
                    radioButton.TextSize = -formatting.FontSize;
                });
            }
        }

        /// <summary>
        /// The field is read again inside the posted action, because Dispose may null it before the
        /// UI thread runs it.
        /// </summary>
        protected override void SetText(String text)
        {
            if (radioButton != null)
            {
                QAndroidContext.CurrentContext.RunOnUiThread(() =>
                {
                    var button = radioButton;
                    if (button != null)
                    {
                        button.Text = text;
                    }
                });
            }
        }
        
        /// <summary>
        /// Image and alternate text are ignored by this view.
        /// </summary>
        protected override void SetImageSource(String imageSource) { }
        protected override void SetAlternateText(String text) { }
    }
}

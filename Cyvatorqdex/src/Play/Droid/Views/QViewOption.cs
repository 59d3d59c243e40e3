/*
 * Shows one option as an Android check box with an app drawable for its box. It is built in the
 * constructor and again in Load after Dispose has released it. A click enqueues an analytics event
 * with the box's text and then hands the click to the base class. Style and text updates are
 * posted to the UI thread, and image and alternate text are ignored.
 */
namespace Cyvator.qdex.Play.Droid.Views
{
    using Android.Content;
    using Android.Graphics;
    using Android.Views;
    using Android.Widget;
    using System;
    using Unity;
    using Cyvator.qdex.Core;
    using Cyvator.qdex.Core.Style;
    using Cyvator.qdex.Core.Views;
    using Cyvator.qdex.Core.Analytics;
    using Cyvator.qdex.Play.Droid.Activities;

    public class QViewOption : QViewOptionBase
    {
        private const Int32 CHECK_BOX_VERTICAL_PADDING = 13;   // dps, up and down white space
        /// <summary>
        /// Used as raw pixels, unlike the vertical padding, which is scaled by screen density.
        /// </summary>
        private const Int32 CHECK_BOX_HORIZONTAL_PADDING = 8;   // left and right white space

        private CheckBox checkBox;

        [Unity.InjectionConstructor]
        public QViewOption(Cyvator.qdex.Core.Bindings.IQOption model)
            : base(model)
        {
            Initialize();
        }

        private void Initialize()
        {
            checkBox = new CheckBox(QAndroidContext.CurrentContext);

            // Attached here and removed in Dispose, so every rebuilt box has exactly one
            // subscription.
            checkBox.Click += new EventHandler(ClickHandler);

            // The native button includes extra padding, so we'll reduce ours slightly
            var verticalPadding = (Int32)(CHECK_BOX_VERTICAL_PADDING * QContext.Device.ScreenDensity);
            checkBox.SetPadding(CHECK_BOX_HORIZONTAL_PADDING, verticalPadding, CHECK_BOX_HORIZONTAL_PADDING, verticalPadding);
            // Replaces the platform box graphic with the app's checkbox drawable resource.
            checkBox.SetButtonDrawable(Resource.Drawable.checkbox);
            NativeView = checkBox;
        }

        private void ClickHandler(object sender, System.EventArgs e)
        {
            // Enqueued before base.Click, so the event is recorded even when the base handling
            // fails.
            QContext.Container.Resolve<IQAnalyticsManager>().Enqueue(new QClientAnalyticsEvent
            {
                ModuleId = QContext.CurrentDocument?.LearningModuleId,
                ViewName = QDocumentReadingActivity.GetViewName(),
                Action = QAnalyticsEventAction.Click.ToString(),
                Entity = ModelName,
                Value = checkBox.Text
            });

            base.Click();
        }

        public override void Load()
        {
            base.Load();
            // Dispose nulls the field, so only a disposed option is rebuilt here.
            if (checkBox == null)
            {
                Initialize();
            }
        }

        protected override void Dispose(Boolean disposing)
        {
            if (disposing && checkBox != null)
            {
                // Unsubscribing stops a released view from calling back into this object.
                checkBox.Click -= ClickHandler;
                checkBox = null;
            }

            base.Dispose(disposing);
        }

        public override String EntityName => "Option";

        #region Style
        public override void ApplyStyle()
        {
            // Assigned outside the UI-thread block, so LayoutParameters must already exist when
            // styling runs. The full width makes the whole row clickable.
            checkBox.LayoutParameters.Width = -1; // Android enumeration to match parent

            if (!Style.GetStyle(QStyleKey.UseNativeStyles, false))
            {
                QAndroidContext.CurrentContext.RunOnUiThread(() =>
                {
                    // Text Style.
                    var textAlign = QTextAlignment.Center;
                    // A missing alignment or foreground color leaves the box's native value as it
                    // is.
                    if (Style.TryGetStyle(QStyleKey.TextAlignment, out textAlign))
                    {
                        checkBox.Gravity = textAlign.ToGravity();
                    }

                    // Text Color.
                    // Clickable Area around the text is now set to background color
                    var textColor = QColor.Black;
                    if (Style.TryGetStyle(QStyleKey.ForegroundColor, out textColor))
                    {
                        checkBox.SetTextColor(textColor.ToColor());
                    }

                    // The background is always replaced, falling back to transparent.
                    checkBox.SetBackgroundColor(Style.GetStyle(QStyleKey.BackgroundColor, QColor.Transparent).ToColor());

                    // Text Size.
                    var formatting = base.SetFontSize(new QFormatting());
                    checkBox.TextSize = -formatting.FontSize;
                });
            }

            #endregion
        }
        /// <summary>
        /// The field is read again inside the posted action, because Dispose may null it before the
        /// UI thread runs it.
        /// </summary>
        protected override void SetText(String text)
        {
            if (checkBox != null)
            {
                QAndroidContext.CurrentContext.RunOnUiThread(() =>
                {
                    var box = checkBox;
                    if (box != null)
                    {
                        box.Text = text;
                    }
                });
            }
        }

        protected override void SetImageSource(String imageSource) { }
        protected override void SetAlternateText(String text) { }
    }
}

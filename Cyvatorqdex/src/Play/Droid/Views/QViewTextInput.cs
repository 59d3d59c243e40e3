/*
 * Wraps an Android EditText as a text input whose typed text flows into Text and triggers a
 * delayed analytics event. The constructor and Load build the EditText with input flags from the
 * model and hook its TextChanged event. Each change restarts a five-second one-shot timer, and
 * when it expires a typing event is enqueued. Reads of the text and hint block the caller until
 * the UI thread returns the value, while writes and styling are posted to the UI thread. Styling
 * either applies the font, size, weight, alignment, color and border styles or, with
 * UseNativeStyles, keeps the native look and sets only padding.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Android.Content.Res;
using Android.Graphics;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using FFImageLoading;
using Cyvator.qdex.Core;
using Cyvator.qdex.Core.Analytics;
using Cyvator.qdex.Core.Bindings;
using Cyvator.qdex.Core.Style;
using Cyvator.qdex.Core.Timing;
using Cyvator.qdex.Core.Views;
using Cyvator.qdex.Play.Droid.Activities;
using Unity;
using Size = Android.Util.Size;

namespace Cyvator.qdex.Play.Droid.Views
{
    /// <summary>
    /// A view that renders into a text input view for user input.
    /// </summary>
    public class QViewTextInput : QViewTextInputBase
    {
        #region Fields

        /// <summary>
        /// SetDefaultStylingAttributes uses this value as is, while the styled path multiplies the
        /// thickness by 3.
        /// </summary>
        private const float DefaultBorderThickness = 1.0f;

        /// <summary>
        /// These are passed to SetPadding, which takes pixels, and are applied after every styling
        /// pass, even when native styles are used.
        /// </summary>
        private const int DefaultHorizontalPadding = 20;
        private const int DefaultVerticalPadding = 26;

        /// <summary>
        /// The native text view instance for this view.
        /// </summary>
        private EditText textView;

        /// <summary>
        /// A timer to track the time since the last text change event, and submit analytics (if necessary).
        /// </summary>
        private QTimer textChangedAnalyticsTimer;

        #endregion Fields

        #region Properties

        /// <inheritdoc />
        public override string EntityName => "TextInput";

        #endregion Properties

        #region Constructors

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="model">The underlying model.</param>
        [InjectionConstructor]
        public QViewTextInput(IQTextInput model) : base(model)
        {
            Initialize();
        }

        /// <summary>
        /// Initializes the native view.
        /// </summary>
        private void Initialize()
        {
            // Called from the constructor and again from Load after Unload has cleared textView,
            // so each call builds a new EditText and a new timer.
            textView = new EditText(QAndroidContext.CurrentContext);

            // removes top and bottom padding
            // needed to align editText with other views (mostly images)
            textView.SetIncludeFontPadding(false);
            // This small padding holds only until ApplyStylingAttributesRunnable replaces it with
            // the default padding.
            textView.SetPadding(0, 4, 0, 4);

            // Set the input behaviors
            textView.InputType = InputTypes.ClassText;

            // If spell checking is not enabled, then we disable several other behaviors
            if (textInputModel.SpellCheck)
            {
                textView.InputType |= InputTypes.TextFlagAutoCorrect;
            }
            else
            {
                textView.InputType |= InputTypes.TextFlagNoSuggestions | InputTypes.TextFlagAutoComplete |
                                      InputTypes.TextVariationFilter;
            }

            // Set the multi-line behavior
            var multiline = textInputModel as IQMultiline;
            // The model is required to also implement IQMultiline, since the cast result is
            // dereferenced here.
            if (multiline.IsMultiline)
            {
                // allows for multiline text input
                textView.InputType |= InputTypes.TextFlagMultiLine;
            }

            textView.SetHintTextColor(Color.DimGray);

            // Start with an empty text
            textView.SetText(string.Empty, TextView.BufferType.Spannable);

            // Events
            textView.TextChanged += TextViewOnTextChanged;

            // Initialize the analytics timer for use
            textChangedAnalyticsTimer = new QTimer {MillisecondsDueTime = 5000, Recurring = false};
            // Subscribed once per Initialize; the timer fires a single time, 5000 ms after its
            // last Start.
            textChangedAnalyticsTimer.OnTimerExpired += TextChangedAnalyticsTimerOnOnTimerExpired;

            // Assign the native view
            NativeView = textView;
        }

        private void TextChangedAnalyticsTimerOnOnTimerExpired()
        {
            // Resolves the analytics manager on each expiry; ModuleId is null when there is no
            // current document.
            var analyticsManager = QContext.Container.Resolve<IQAnalyticsManager>();
            analyticsManager.Enqueue(new QClientAnalyticsEvent
            {
                ModuleId = QContext.CurrentDocument?.LearningModuleId,
                ViewName = QDocumentReadingActivity.GetViewName(),
                Action = QAnalyticsEventAction.Type.ToString(),
                Entity = ModelName
            });
        }

        /// <summary>
        /// Called when the text view changes its text. Internally syncs the state of the text view with the model.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="textChangedEventArgs"></param>
        private void TextViewOnTextChanged(object sender, TextChangedEventArgs textChangedEventArgs)
        {
            // Every change stops the pending timer, so the event fires only after 5 seconds
            // without typing: typing a and then b restarts the wait at b.
            textChangedAnalyticsTimer.Stop();

            var newText = textChangedEventArgs.Text.ToString();
            // Copies the native text into the Text property on every change.
            Text = newText;

            // Blank or whitespace-only text leaves the timer stopped, so clearing the field within
            // 5 seconds cancels the pending event.
            if (!string.IsNullOrWhiteSpace(newText))
            {
                textChangedAnalyticsTimer.Start();
            }
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Loads the native view for rendering.
        /// </summary>
        public override void Load()
        {
            base.Load();

            // Rebuilds the EditText only when Unload has cleared it; base.Load runs first in every
            // case.
            if (textView == null)
            {
                Initialize();
            }
        }

        /// <summary>
        /// Unloads the native view.
        /// </summary>
        public override void Unload()
        {
            base.Unload();

            // From here on, GetText and GetPlaceholderText return empty strings and SetText and
            // SetPlaceholderText do nothing until Load runs again.
            textView = null;
        }

        protected override string GetText()
        {
            if (textView == null)
            {
                return string.Empty;
            }

            var text = string.Empty;

            // Starts at 0 with a maximum of 1, so Wait blocks the calling thread until the
            // UI-thread action releases it once after reading the text.
            var s = new SemaphoreSlim(0, 1);
            QAndroidContext.CurrentContext.RunOnUiThread(() =>
            {
                // Checked again because Unload may clear textView between posting and running the
                // action; the release still happens, so the wait ends with an empty result.
                if (textView != null)
                {
                    text = textView.Text;
                }

                s.Release();
            });
            s.Wait();
            s.Dispose();

            return text;
        }

        protected override void SetText(string text)
        {
            if (textView != null)
            {
                // The text is assigned on the UI thread, which raises TextChanged, so it is copied
                // back into Text and restarts the analytics timer when it is not blank.
                QAndroidContext.CurrentContext.RunOnUiThread(() =>
                {
                    textView.Text = text;

                    // Move the cursor to the end of the text
                    if (!string.IsNullOrEmpty(text))
                    {
                        // Null or empty text skips SetSelection; otherwise the cursor goes after
                        // the last character.
                        textView.SetSelection(text.Length);
                    }
                });
            }
        }

        /// <summary>
        /// Same blocking UI-thread read as GetText.
        /// </summary>
        protected override string GetPlaceholderText()
        {
            if (textView == null)
            {
                return string.Empty;
            }

            var text = string.Empty;

            var s = new SemaphoreSlim(0, 1);
            QAndroidContext.CurrentContext.RunOnUiThread(() =>
            {
                if (textView != null)
                {
                    text = textView.Hint;
                }

                s.Release();
            });
            s.Wait();
            s.Dispose();


            return text;
        }

        protected override void SetPlaceholderText(string placeholder)
        {
            if (textView != null)
            {
                QAndroidContext.CurrentContext.RunOnUiThread(() => textView.Hint = placeholder);
            }
        }

        protected override void ClearStylingAttributes()
        {
            // Clears only the underline bit, the one paint flag ApplyStylingAttributesRunnable
            // sets, and keeps the other flags.
            QAndroidContext.CurrentContext.RunOnUiThread(() => { textView.Paint.Flags &= ~PaintFlags.UnderlineText; });
        }

        protected override void SetDefaultStylingAttributes()
        {
            QAndroidContext.CurrentContext.RunOnUiThread(() =>
            {
                textView.Typeface = Typeface.Default;
                textView.TextAlignment = TextAlignment.Inherit;
                textView.SetTextColor(Color.Black);
                textView.SetBackgroundColor(Color.Transparent);
                textView.ApplyBorder(DefaultBorderColor, DefaultBorderThickness, 0f);
            });
        }

        /// <summary>
        /// Applies the current style attributes to the native view.
        /// </summary>
        protected override void ApplyStylingAttributes()
        {
            // The runnable touches textView directly, so the whole styling pass runs on the UI
            // thread.
            QAndroidContext.CurrentContext.RunOnUiThread(ApplyStylingAttributesRunnable);
        }

        protected override void Dispose(bool disposing)
        {
            // The timer is stopped and unhooked, and the EditText is unhooked before disposal,
            // only when disposing is true.
            if (disposing)
            {
                // Clear the analytics timer
                if (textChangedAnalyticsTimer != null)
                {
                    textChangedAnalyticsTimer.Stop();
                    textChangedAnalyticsTimer.OnTimerExpired -= TextChangedAnalyticsTimerOnOnTimerExpired;
                }

                // Clear the text view
                if (textView != null)
                {
                    textView.TextChanged -= TextViewOnTextChanged;
                    textView.Dispose();
                    textView = null;
                }
            }

            base.Dispose(disposing);
        }

        private void ApplyStylingAttributesRunnable()
        {
            // With UseNativeStyles true, every style below is skipped and only padding is applied.
            var textDefaultsInPlace = Style.GetStyle(QStyleKey.UseNativeStyles, false);

            if (!textDefaultsInPlace)
            {
                // Set the default font
                var fontFile = Style.TryGetStyle<string>(QStyleKey.FontName, out var defaultFontPath);
                // The file name without its extension picks the asset: a FontName of
                // fonts/Sans.otf loads fonts/Sans.ttf when the mapper has no match.
                var fontName = System.IO.Path.GetFileNameWithoutExtension(defaultFontPath);
                if (fontFile && !string.IsNullOrEmpty(defaultFontPath) && !string.IsNullOrEmpty(fontName))
                {
                    // A mapped typeface wins, and the asset is tried only when the mapper returns
                    // null.
                    var typeface = QFontMapper.GetFontEquivalent(defaultFontPath);
                    if (typeface == null)
                    {
                        try
                        {
                            typeface = Typeface.CreateFromAsset(QAndroidContext.CurrentContext.Assets,
                                $"fonts/{fontName}.ttf");
                        }
                        catch (Exception ex)
                        {
                            // A missing asset is logged at debug level and the current typeface is
                            // kept.
                            QLog.DebugException(
                                this, new QException(this,
                                    string.Format(CoreResources.FontNotFound, defaultFontPath), ex));
                        }
                    }

                    if (typeface != null)
                    {
                        textView.Typeface = typeface;
                    }
                }

                var fontSizes = new List<float>();
                if (Style.TryGetAllStyles(QStyleKey.FontSize, out fontSizes) && fontSizes.Any())
                {
                    var viewportFontMultiplier = 1f;
                    // Multiplies the sizes in order up to and including the first negative one,
                    // which acts as the base size; later entries are ignored. Example: 1.5, 0.5,
                    // -12, 3 gives 1.5 × 0.5 × -12 = -9, so after negation the text size is 9 dip.
                    foreach (var fontSize in fontSizes)
                    {
                        viewportFontMultiplier *= fontSize;
                        if (fontSize < 0)
                        {
                            break;
                        }
                    }

                    textView.SetTextSize(ComplexUnitType.Dip, -viewportFontMultiplier);
                }

                var bold = Style.GetStyle(QStyleKey.Bold, false);
                var italic = Style.GetStyle(QStyleKey.Italic, false);
                // Weight and slant are derived from the current typeface, which may be the font
                // just set; with neither flag the typeface is left unchanged.
                if (bold && italic)
                {
                    textView.Typeface = Typeface.Create(textView.Typeface, TypefaceStyle.BoldItalic);
                }
                else if (bold)
                {
                    textView.Typeface = Typeface.Create(textView.Typeface, TypefaceStyle.Bold);
                }
                else if (italic)
                {
                    textView.Typeface = Typeface.Create(textView.Typeface, TypefaceStyle.Italic);
                }

                var underline = Style.GetStyle(QStyleKey.Underline, false);
                // Underline is only added here, and ClearStylingAttributes is what removes it.
                if (underline)
                {
                    textView.Paint.Flags |= PaintFlags.UnderlineText;
                }

                // Justify has no gravity counterpart here and maps to left; without the style the
                // gravity stays as it was.
                if (Style.TryGetStyle(QStyleKey.TextAlignment, out QTextAlignment alignment))
                {
                    switch (alignment)
                    {
                        case QTextAlignment.Center:
                            textView.Gravity = GravityFlags.Center;
                            break;
                        case QTextAlignment.Justify:
                            textView.Gravity = GravityFlags.Left;
                            break;
                        case QTextAlignment.Left:
                            textView.Gravity = GravityFlags.Left;
                            break;
                        case QTextAlignment.Right:
                            textView.Gravity = GravityFlags.Right;
                            break;
                        default:
                            textView.Gravity = GravityFlags.Left;
                            break;
                    }
                }

                var color = QColor.Black;
                // Text and background colors change only when their styles are present, so earlier
                // colors otherwise stay.
                if (Style.TryGetStyle(QStyleKey.ForegroundColor, out color))
                {
                    textView.SetTextColor(color.ToColor());
                }

                // Background

                var backgroundColor = QColor.Transparent;
                if (Style.TryGetStyle(QStyleKey.BackgroundColor, out backgroundColor))
                {
                    textView.SetBackgroundColor(backgroundColor.ToColor());
                }

                // Borders
                var borderColor = DefaultBorderColor;
                var borderSize = DefaultBorderThickness;

                // A missing thickness or color falls back to the defaults, and the thickness is
                // then tripled, so a BorderThickness of 2 draws a border of 6 with no corner
                // radius.
                if (Style.TryGetStyle(QStyleKey.BorderThickness, out float size))
                {
                    borderSize = size;
                }

                if (Style.TryGetStyle(QStyleKey.BorderColor, out QColor borderColorStyle))
                {
                    borderColor = borderColorStyle;
                }

                textView.ApplyBorder(borderColor, borderSize * 3f, 0f);
            }

            // Padding
            textView.SetPadding(DefaultHorizontalPadding, DefaultVerticalPadding, DefaultHorizontalPadding,
                DefaultVerticalPadding);
        }

        #endregion Methods
    }
}

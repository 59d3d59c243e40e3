/*
 * Shows a bound text model as a selectable Android text view and turns each formatted span into
 * platform spans for font, size, style, colour, links and inline images. The base class calls
 * SetText, ClearSpans and ApplySpan. Each of these posts its work to the UI thread, so spans are
 * set in the order the base supplies them. Inline images are nested attachment objects: each loads
 * its picture on a worker task, works out a scaled size, and only on load swaps a span carrying
 * the real drawable into the text. Remote images first get a placeholder and are replaced when the
 * image client answers. Callout rotation and width changes only flag the style for another pass.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Cyvator.qdex.Core;
using Cyvator.qdex.Core.Analytics;
using Cyvator.qdex.Core.Bindings;
using Cyvator.qdex.Core.Models;
using Cyvator.qdex.Core.Services;
using Cyvator.qdex.Core.Style;
using Cyvator.qdex.Core.Utilities;
using Cyvator.qdex.Core.Views;
using Cyvator.qdex.Play.Droid.Activities;
using Unity;
using Unity.Resolution;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Text.Method;
using Android.Text.Style;
using Android.Views;
using Java.Lang;

namespace Cyvator.qdex.Play.Droid.Views
{
    /// <summary>
    /// Android text field for an IQText model; it also reacts to width changes by flagging its
    /// style as stale.
    /// </summary>
    public class QViewText : QViewTextBase, IQNotifyWidthChanged
    {
        /// <summary>
        /// Superscript and subscript text is drawn at this fraction of the run's font size.
        /// </summary>
        private const float subscriptSuperscriptRelativeSize = 0.6f;

        public override string EntityName => "TextField";

        /// <summary>
        /// The native view; Unload sets it to null and Load builds it again through Initialize.
        /// </summary>
        private QSpannableTextView textView;

        /// <summary>
        /// Resolved from the container the first time an http-based image is met, then reused for
        /// later images.
        /// </summary>
        private IQImageClient imageClient;

        /// <summary>
        /// Tap target laid over an inspectable image; a tap logs an analytics event and opens the
        /// image in a modal screen.
        /// </summary>
        private class ImageInspectionClickableSpan : ClickableSpan
        {
            private string imageSource;
            private string modelName;
            public ImageInspectionClickableSpan(string imageSource, string modelName)
            {
                this.imageSource = imageSource;
                this.modelName = modelName;
            }

            public override void OnClick(View widget)
            {
                // The event is queued before the activity starts, so it is recorded even if the
                // modal fails to open.
                QContext.Container.Resolve<IQAnalyticsManager>().Enqueue(new QClientAnalyticsEvent() {
                    ModuleId = QContext.CurrentDocument?.LearningModuleId,
                    ViewName = QDocumentReadingActivity.GetViewName(),
                    Action = QAnalyticsEventAction.InspectImage.ToString(),
                    Entity = modelName
                });

                // The modal is told both its type (image) and the image source to show, through
                // intent extras.
                Intent intent = new Intent(QAndroidContext.CurrentContext, typeof(QModalActivity));
                intent.PutExtra(QModalActivity.INTENT_KEY_INT_MODAL_TYPE, QModalActivity.ModalType.IMAGE);
                intent.PutExtra(QModalActivity.INTENT_KEY_STRING_MODAL_DESCRIPTOR, imageSource);
                QAndroidContext.CurrentContext.StartActivity(intent);
            }
        }

        /// <summary>
        /// Applies a given typeface to a text run. It sets it in both the measure and the draw
        /// pass, so the laid-out width matches the drawn glyphs.
        /// </summary>
        private class TypefaceSpan : MetricAffectingSpan
        {
            private Typeface typeface;
            public TypefaceSpan(Typeface typeface)
            {
                this.typeface = typeface;
            }

            public override void UpdateDrawState(TextPaint drawState)
            {
                Apply(drawState);
            }

            public override void UpdateMeasureState(TextPaint paint)
            {
                Apply(paint);
            }

            private void Apply(Paint paint)
            {
                paint.SetTypeface(typeface);
            }
        }

        /// <summary>
        /// Image span that shifts its drawing down by a fixed offset in pixels (up if negative),
        /// relative to the normal baseline alignment.
        /// </summary>
        private class BaselineImageSpan : ImageSpan
        {
            private float baselineOffset;
            public BaselineImageSpan(Drawable d, SpanAlign a, float baselineOffset) : base(d, a)
            {
                this.baselineOffset = baselineOffset;
            }

            public override void Draw(Android.Graphics.Canvas canvas, ICharSequence text, int start, int end, float x, int top, int y, int bottom, Android.Graphics.Paint paint)
            {
                // Save and Restore wrap the translation, so the shift does not carry over to the
                // spans drawn after this one.
                canvas.Save();
                canvas.Translate(0, baselineOffset);
                base.Draw(canvas, text, start, end, x, top, y, bottom, paint);
                canvas.Restore();
            }

            protected override void Dispose(bool disposing)
            {
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Inline image placed over the text range start..end. One instance works out the size and
        /// loads the picture; when loading ends it builds a second instance that carries the real
        /// drawable and sets that one as the span.
        /// </summary>
        private class ImageTextAttachment : BaselineImageSpan
        {
            /// <summary>
            /// Extra shrink factors for over-wide images inside a module callout, picked by whether
            /// the screen density is at most 1.
            /// </summary>
            private const float moduleCalloutImageAttachmentScaleForLowDisplayDensity = 0.865f;
            private const float moduleCalloutImageAttachmentScaleForHighDisplayDensity = 0.545f;
            /// <summary>
            /// Only this share of the callout popup width counts as room for an image.
            /// </summary>
            private const float moduleCalloutUseableSpaceFactor = 0.965f;

            private QSpannableTextView textView;
            private int start;
            private int end;
            
            private float scalingFactor;
            private float fontSize;
            private float baselineOffset;
            /// <summary>
            /// Read from the device once, on first use, then cached.
            /// </summary>
            private float? screenDensity = null;

            public string ImageSource { get; private set; }
            public QImageView ImageView { get; private set; }
            public float ScaledWidth { get; private set; }
            public float ScaledHeight { get; private set; }
            /// <summary>
            /// Ratio of the usable width to the unclamped scaled width; it stays 1 unless
            /// ComputeAndSetScaledBounds had to shrink the image to fit.
            /// </summary>
            public float ScaleToFitToContainerWidth { get; private set; }

            protected float ScreenDensity
            {
                get
                {
                    if (!screenDensity.HasValue)
                    {
                        screenDensity = (float)QContext.Device.ScreenDensity;
                    }

                    return screenDensity.Value;
                }
            }

            /// <summary>
            /// Builds the measuring instance, with no drawable yet; the drawable-carrying copy is
            /// made in OnImageLoadedHandler.
            /// </summary>
            public ImageTextAttachment(string imageSource, QSpannableTextView textView, float scalingFactor, float baselineOffset, float fontSize, int start, int end) : this(imageSource, textView, scalingFactor, baselineOffset, fontSize, start, end, null) { }
            
            /// <summary>
            /// Throws ArgumentNullException for a null image source or text view. Scaled sizes
            /// start at 0 until ComputeAndSetScaledBounds runs.
            /// </summary>
            public ImageTextAttachment(string imageSource, QSpannableTextView textView, float scalingFactor, float baselineOffset, float fontSize, int start, int end, Drawable d) : base(d, SpanAlign.Baseline, baselineOffset)
            {
                if (imageSource == null)
                {
                    throw new ArgumentNullException(nameof(imageSource));
                }

                if (textView == null)
                {
                    throw new ArgumentNullException(nameof(textView));
                }

                ImageSource = imageSource;
                this.textView = textView;
                this.ImageView = new QImageView(ImageSource, string.Empty);
                // The load handler is the only place the span is put into the text, so an image
                // that never loads never shows.
                this.ImageView.OnImageLoaded += OnImageLoadedHandler;
                this.scalingFactor = scalingFactor;
                this.fontSize = fontSize;
                this.baselineOffset = baselineOffset;
                this.ScaleToFitToContainerWidth = 1f;
                this.start = start;
                this.end = end;
                this.ScaledWidth = 0;
                this.ScaledHeight = 0;
            }

            /// <summary>
            /// Runs when the image view finishes loading, possibly off the UI thread, so the work
            /// is posted to the UI thread.
            /// </summary>
            private void OnImageLoadedHandler(object sender, EventArgs e)
            {
                QAndroidContext.CurrentContext.RunOnUiThread(() =>
                {
                    // A zero Handle means the Java peer is gone, so nothing is touched once either
                    // view has been released.
                    if (ImageView != null && ImageView.Handle != IntPtr.Zero && textView != null && textView.Handle != IntPtr.Zero)
                    {
                        // The view's text size in density-independent units, e.g. 24 px at density
                        // 2 gives 12.
                        float scaleToSize = textView.TextSize / (float)ScreenDensity;
                        // Uses the smaller of the requested offset and a descent-based limit.
                        // Example: offset 0.2, fontSize -12, density 2, fit 1 give 4.8; a descent
                        // of 6 with scaleToSize 12 gives 6, so 4.8 is used.
                        float finalBaseline = System.Math.Min(baselineOffset * -fontSize * ScreenDensity * ScaleToFitToContainerWidth, textView.Paint.Descent() * (-fontSize / scaleToSize));
                        Drawable d = ImageView.Drawable;
                        // Uses the size this instance worked out earlier; the new instance never
                        // calls ComputeAndSetScaledBounds itself.
                        d.SetBounds(0, 0, (int)ScaledWidth, (int)ScaledHeight);
                        ImageTextAttachment imgSpan = new ImageTextAttachment(ImageSource, textView, scalingFactor, finalBaseline, fontSize, start, end, d);
                        // The new span covers the same start..end as this placeholder range.
                        textView.SetSpan(imgSpan, start, end, 0);
                        textView.CommitSpans();
                    }
                });
            }

            /// <summary>
            /// Works out the on-screen size from the image's pixel size and scalingFactor, then
            /// clamps the width to the room available. It must run before the image loads, since
            /// the load handler reads ScaledWidth and ScaledHeight.
            /// </summary>
            public void ComputeAndSetScaledBounds()
            {
                using (var d = ImageView.GetImageDataDescriptor())
                {
                    // A scalingFactor of -1 keeps the image's own pixel size, with no width
                    // clamping.
                    if (FloatExtensions.IsValue(this.scalingFactor, -1))
                    {
                        this.ScaledWidth = d.OutWidth;
                        this.ScaledHeight = d.OutHeight;
                    }
                    else
                    {
                        // Width-to-height ratio; it keeps the proportions when the width is
                        // clamped later, e.g. 100x50 gives 2.
                        float ratio = (float)d.OutWidth / (float)d.OutHeight;
                        // A scalingFactor of 0 makes the image as tall as the font's ascent
                        // (Ascent is negative, hence the minus). Placeholders and error images use
                        // this.
                        if (FloatExtensions.IsValue(this.scalingFactor, 0))
                        {
                            ScaledHeight = -textView.Paint.Ascent();
                            ScaledWidth = ratio * ScaledHeight;
                        }
                        else
                        {
                            // Pixels times scale times the font size in dips times density, e.g.
                            // 100x50 at scale 0.1, fontSize -12, density 2 gives 240x120.
                            ScaledWidth = (float)(d.OutWidth * this.scalingFactor * -fontSize * ScreenDensity);
                            ScaledHeight = (float)(d.OutHeight * this.scalingFactor * -fontSize * ScreenDensity);
                        }

                        // Is the picture going to be too wide to fit into the callout? Then resize
                        float modalWidth;
                        // Inside a callout the room is a share of the popup width; otherwise it is
                        // the text view's layout width.
                        if (QAndroidContext.CurrentModuleCallout != null)
                        {
                            modalWidth = QAndroidContext.CurrentModuleCallout.PopupWindowWidth * moduleCalloutUseableSpaceFactor;
                        }
                        else
                        {
                            modalWidth = textView.LayoutParameters.Width;
                        }

                        if (ScaledWidth > modalWidth)
                        {
                            // In a callout, the size is first recomputed with a density-based
                            // smaller factor. The clamp below still applies to whatever width
                            // results.
                            if (QAndroidContext.CurrentModuleCallout != null)
                            {
                                float scalingFactorFactor = (QContext.Device.ScreenDensity <= 1.0) ? moduleCalloutImageAttachmentScaleForLowDisplayDensity : moduleCalloutImageAttachmentScaleForHighDisplayDensity;
                                float recomputedScalingFactor = this.scalingFactor * scalingFactorFactor;
                                ScaledWidth = (float)(d.OutWidth * recomputedScalingFactor * -fontSize * ScreenDensity);
                                ScaledHeight = (float)(d.OutHeight * recomputedScalingFactor * -fontSize * ScreenDensity);
                            }

                            // Example: width 240 with room 200 gives a fit ratio of about 0.833,
                            // width 200 and height 200 / 2 = 100 for ratio 2.
                            ScaleToFitToContainerWidth = modalWidth / ScaledWidth;
                            ScaledWidth = modalWidth;
                            ScaledHeight = ScaledWidth * (1.0f / ratio);
                        }
                    }

                    // The image view is sized to the final values; the casts truncate, e.g. 99.7
                    // becomes 99.
                    ImageView.LayoutParameters = new ViewGroup.LayoutParams((int)ScaledWidth, (int)ScaledHeight);
                }
            }
        }

        /// <summary>
        /// Built by the Unity container from the model, then the native view is set up at once.
        /// </summary>
        [InjectionConstructor]
        public QViewText(IQText model) : base(model)
        {
            Initialize();
        }

        /// <summary>
        /// Creates the native text view and puts it in NativeView. Load also calls this to rebuild
        /// after Unload.
        /// </summary>
        private void Initialize()
        {
            textView = new QSpannableTextView(string.Empty);
            textView.SetTextIsSelectable(true);
            // The link movement method is what lets ClickableSpan instances such as links and
            // image taps respond to touches.
            textView.MovementMethod = LinkMovementMethod.Instance;
            textView.FocusableInTouchMode = false;
            GetMultiline();
            NativeView = textView;

            // Default colours and typeface are posted to the UI thread, so ApplyStyle's values can
            // override them later.
            SetDefaultStylingAttributes();

            if (QAndroidContext.CurrentModuleCallout != null)
            {
                // When a callout is open, its rotation only flags the style for a new pass;
                // Dispose removes this handler.
                QAndroidContext.CurrentModuleCallout.OnCalloutFinishedRotating += CurrentModuleCallout_OnCalloutFinishedRotating;
            }

            // Left null when the bound model is not an IQModelText.
            textView.ContentDescription = ((IQModel)(boundModel as IQModelText))?.Name; //sets the accessibility label
        }

        private void CurrentModuleCallout_OnCalloutFinishedRotating(object sender, EventArgs e)
        {
            StyleNeedsUpdate = true;
        }

        /// <summary>
        /// Runs the base styling and commits the pending spans on the UI thread, then applies
        /// alignment, text colour and background colour from the style.
        /// </summary>
        public override void ApplyStyle()
        {
            QAndroidContext.CurrentContext.RunOnUiThread(() =>
            {
                base.ApplyStyle();
               
                textView.CommitSpans();

                // The other style keys are applied only when the UseNativeStyles style is false or absent.
                if (!Style.GetStyle<bool>(QStyleKey.UseNativeStyles, false))
                {
                    // check for text alignment
                    if (Style.TryGetStyle<QTextAlignment>(QStyleKey.TextAlignment, out QTextAlignment align))
                    {
                        textView.Gravity = align.ToGravity();
                    }

                    // check for font color
                    if (Style.TryGetStyle<QColor>(QStyleKey.ForegroundColor, out QColor color))
                    {
                        textView.SetTextColor(color.ToColor());
                    }

                    // check for background color
                    if (Style.TryGetStyle<QColor>(QStyleKey.BackgroundColor, out QColor backgroundColor))
                    {
                        textView.SetBackgroundColor(backgroundColor.ToColor());
                    }
                }
            });
        }

        /// <summary>
        /// Rebuilds the native view only if an earlier Unload dropped it.
        /// </summary>
        public override void Load()
        {
            base.Load();

            if (textView == null)
            {
                Initialize();
            }
        }

        /// <summary>
        /// Drops the native view after the base unload; the UI-thread lambdas check the Handle or
        /// null before touching it.
        /// </summary>
        public override void Unload()
        {
            base.Unload();

            if (textView != null)
            {
                textView = null;
                NativeView = null;
            }
        }

        /// <summary>
        /// Turns the view's pixel text size into density-independent units, e.g. 36 px at density 3
        /// gives 12.
        /// </summary>
        protected override float GetDefaultDensityIndependentFontSize()
        {
            return textView.TextSize / ScreenDensity;
        }

        /// <summary>
        /// Does nothing once the view is unloaded; otherwise it sets the text on the UI thread
        /// before the spans posted after it.
        /// </summary>
        protected override void SetText(string text)
        {
            if (textView != null)
            {
                QAndroidContext.CurrentContext.RunOnUiThread(() =>
                {
                    textView.SpannableText = text;
                });
            }
        }

        protected override void ClearSpans()
        {
            QAndroidContext.CurrentContext.RunOnUiThread(() =>
            {
                textView?.ClearSpans();
            });
        }

        protected override void SetDefaultStylingAttributes()
        {
            QAndroidContext.CurrentContext.RunOnUiThread(() =>
            {
                textView.Typeface = Typeface.Default;
                textView.TextAlignment = Android.Views.TextAlignment.Inherit;
                textView.SetTextColor(Color.Black);
                textView.SetBackgroundColor(Color.Transparent);
            });
        }

        /// <summary>
        /// Turns one formatted run, starting at start and covering span.Length characters, into
        /// platform spans. All processors run in one UI-thread post, in the listed order.
        /// </summary>
        protected override void ApplySpan(int start, IQFormattedSpan span)
        {
            if (span != null)
            {
                QAndroidContext.CurrentContext.RunOnUiThread(() =>
                {
                    QFormatting formatting = span.Formatting;
                    var end = start + span.Length;

                    ProcessFontBoldItalicSpans(formatting, start, end);
                    ProcessUnderlineSpan(formatting, start, end);
                    ProcessSuperscriptSubscriptSpans(formatting, start, end);
                    ProcessHighlightSpan(formatting, start, end);
                    ProcessForegroundColorSpan(formatting, start, end);
                    ProcessBackgroundColorSpan(formatting, start, end);
                    ProcessLinkSpan(formatting, start, end);
                    ProcessImageSpan(formatting, start, end);
                });
            }
        }

        /// <summary>
        /// Sets the typeface span first, then the absolute size and bold or italic style spans.
        /// </summary>
        private void ProcessFontBoldItalicSpans(QFormatting formatting, int start, int end)
        {
            if (formatting.Styles.HasFlag(QFormattingStyle.Font))
            {
                // The font mapper is tried first. If it has no match, the name is looked up as an
                // asset, e.g. "Body.otf" becomes "fonts/Body.ttf".
                Typeface t = QFontMapper.GetFontEquivalent(formatting.Font);

                if (t == null)
                {
                    try
                    {
                        t = Typeface.CreateFromAsset(QAndroidContext.CurrentContext.Assets, "fonts/" + System.IO.Path.GetFileNameWithoutExtension(formatting.Font) + ".ttf");
                    }
                    catch (System.Exception e)
                    {
                        // A missing font is logged as a warning and the run keeps the default
                        // typeface.
                        QLog.DebugException(this, new QException(this, string.Format(CoreResources.FontNotFound, formatting.Font), e), QLogLevel.Warning);
                    }
                }

                if (t != null)
                {
                    textView.SetSpan(new TypefaceSpan(t), start, end, 0);
                }
            }

            // Superscript and subscript runs get their smaller size in
            // ProcessSuperscriptSubscriptSpans, so the full size is skipped here.
            if (!formatting.Styles.HasFlag(QFormattingStyle.Superscript) && !formatting.Styles.HasFlag(QFormattingStyle.Subscript))
            {
                // FontSize is negated into dips, e.g. a FontSize of -16 gives a 16 dip span.
                textView.SetSpan(new AbsoluteSizeSpan((int)(-formatting.FontSize), true), start, end, 0);
            }

            if (formatting.Styles.HasFlag(QFormattingStyle.Bold))
            {
                textView.SetSpan(new StyleSpan(TypefaceStyle.Bold), start, end, 0);
            }

            if (formatting.Styles.HasFlag(QFormattingStyle.Italic))
            {
                textView.SetSpan(new StyleSpan(TypefaceStyle.Italic), start, end, 0);
            }
        }

        private void ProcessUnderlineSpan(QFormatting formatting, int start, int end)
        {
            if (formatting.Styles.HasFlag(QFormattingStyle.Underline))
            {
                textView.SetSpan(new UnderlineSpan(), start, end, 0);
            }
        }

        private void ProcessSuperscriptSubscriptSpans(QFormatting formatting, int start, int end)
        {
            if (formatting.Styles.HasFlag(QFormattingStyle.Superscript))
            {
                textView.SetSpan(new SuperscriptSpan(), start, end, 0);
                // Example: FontSize -20 gives (int)(-20 * -0.6) = 12 dips.
                textView.SetSpan(new AbsoluteSizeSpan((int)(formatting.FontSize * -subscriptSuperscriptRelativeSize), true), start, end, 0);
            }

            if (formatting.Styles.HasFlag(QFormattingStyle.Subscript))
            {
                textView.SetSpan(new SubscriptSpan(), start, end, 0);
                textView.SetSpan(new AbsoluteSizeSpan((int)(formatting.FontSize * -subscriptSuperscriptRelativeSize), true), start, end, 0);
            }
        }

        private void ProcessHighlightSpan(QFormatting formatting, int start, int end)
        {
        }

        private void ProcessForegroundColorSpan(QFormatting formatting, int start, int end)
        {
            if (formatting.Styles.HasFlag(QFormattingStyle.Foreground))
            {
                textView.SetSpan(new ForegroundColorSpan(formatting.ForegroundColor.ToColor()), start, end, 0);
            }
        }

        private void ProcessBackgroundColorSpan(QFormatting formatting, int start, int end)
        {
            if (formatting.Styles.HasFlag(QFormattingStyle.Background))
            {
                textView.SetSpan(new BackgroundColorSpan(formatting.BackgroundColor.ToColor()), start, end, 0);
            }
        }

        /// <summary>
        /// Adds a tappable link span for runs with the Link flag.
        /// </summary>
        private void ProcessLinkSpan(QFormatting formatting, int start, int end)
        {
            if (formatting.Styles.HasFlag(QFormattingStyle.Link))
            {
                var linkSpan = new QClickableSpan(boundModel, formatting.Url, ModelName);
                textView.SetSpan(linkSpan, start, end, 0);

                // A URL starting with "callout:#" (ordinal match) also carries inline callout text
                // for that link.
                if (formatting.Url.StartsWith("callout:#", StringComparison.Ordinal))
				{
                    linkSpan.SetCalloutContent(formatting.Url, formatting.InlineCalloutText);
                }
            }
        }

        /// <summary>
        /// Local sources are attached at once. Http sources first show a placeholder and then get
        /// the downloaded image, or the not-available image on error.
        /// </summary>
        private void ProcessImageSpan(QFormatting formatting, int start, int end)
        {
            if (formatting.Styles.HasFlag(QFormattingStyle.Image))
            {
                string imgSrc = formatting.Url;
                float scalingFactor = formatting.Scale;
                float baselineOffset = formatting.Baseline;
                float fontSize = formatting.FontSize;

                if (!QUriUtilities.IsHttpBasedUri(imgSrc))
                {
                    CreateAndSetImageAttachment(imgSrc, scalingFactor, baselineOffset, fontSize, textView, start, end, ((formatting.Styles & QFormattingStyle.Inspectable) != QFormattingStyle.None));
                }
                else
                {
                    if (imageClient == null)
                    {
                        imageClient = QContext.Container.Resolve<IQImageClient>();
                    }

                    // A handler is built for each image, so its download is placed at this
                    // image's start and end, with its own formatting and scale.
                    Action<string, IQImageClientResponse<string>> imageClientCompletionHandler = (imageSource, response) =>
                    {
                        QAndroidContext.CurrentContext.RunOnUiThread(() =>
                        {
                            // The reply can come after Unload or after the view is released, so
                            // the work is skipped then.
                            if (textView != null && textView.Handle != IntPtr.Zero)
                            {
                                string img = response.Value;

                                if (response.Error != null)
                                {
                                    img = QViewImageBase.IMAGE_NOT_AVAILABLE_DEFAULT_IMAGE;
                                    // The fallback image is sized to the font ascent rather than
                                    // the requested scale; an error image is never inspectable.
                                    scalingFactor = 0;
                                }

                                CreateAndSetImageAttachment(img, scalingFactor, baselineOffset, fontSize, textView, start, end, ((formatting.Styles & QFormattingStyle.Inspectable) != QFormattingStyle.None && response.Error == null));
                                textView.CommitSpans();
                            }
                        });
                    };

                    // The placeholder uses scale 0, so it is as tall as the font ascent until the
                    // real image arrives.
                    CreateAndSetImageAttachment(QViewImageBase.IMAGE_PLACEHOLDER_DEFAULT_IMAGE, 0, baselineOffset, fontSize, textView, start, end);
                    imageClient.GetImageCacheForImageSource(imgSrc, imageClientCompletionHandler);
                }
            }
        }

        /// <summary>
        /// Makes an attachment, works out its size and starts loading the image on a worker task.
        /// The attachment's own load handler sets the span later; only the inspection tap span is
        /// set here.
        /// </summary>
        private void CreateAndSetImageAttachment(string imageSource, float scalingFactor, float baselineOffset, float fontSize, QSpannableTextView textView, int start, int end, bool inspectable = false)
        {
            // A text of exactly one character is swapped for the two-character string "_ " before
            // the attachment is built.
            if (textView.Text.Length == 1)
            {
                textView.SpannableText = "_ ";
            }
            var imgSpan = new ImageTextAttachment(imageSource, textView, scalingFactor, baselineOffset, fontSize, start, end);
            // The size has to be known before SetImage starts, because the load handler reads it.
            imgSpan.ComputeAndSetScaledBounds();
            Task.Run(() => imgSpan.ImageView.SetImage());

            if (inspectable)
            {
                ImageInspectionClickableSpan imageInspectionSpan = new ImageInspectionClickableSpan(imageSource, ModelName);
                textView.SetSpan(imageInspectionSpan, start, end, 0);
            }
        }

        /// <summary>
        /// Flags the style as stale when the width changes.
        /// </summary>
        public void WidthChanged (int newWidth) 
        {
           StyleNeedsUpdate = true;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            // Unhooks the rotation handler only when the callout still exists at dispose time and
            // the call comes from Dispose rather than a finalizer.
            if (disposing && QAndroidContext.CurrentModuleCallout != null)
            {
                QAndroidContext.CurrentModuleCallout.OnCalloutFinishedRotating -= CurrentModuleCallout_OnCalloutFinishedRotating;
            }
        }
    }
}

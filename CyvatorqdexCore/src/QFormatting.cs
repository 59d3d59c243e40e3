using Cyvator.qdex.Core.Style;

namespace Cyvator.qdex.Core
{
    /// <summary>
    /// Defines the formatting to use for a given span of text.
    /// </summary>
    public struct QFormatting
    {
        /// <summary>
        /// Gets the formatting styles used by the span.
        /// </summary>
        public QFormattingStyle Styles;

        /// <summary>
        /// Gets the foreground color of the span.
        /// </summary>
        public QColor ForegroundColor;

        /// <summary>
        /// Gets the background color of the span.
        /// </summary>
        public QColor BackgroundColor;

        /// <summary>
        /// Gets the font of the span.
        /// </summary>
        public string Font;

        /// <summary>
        /// Gets the font size scale of the span.
        /// </summary>
        public float FontSize;

        /// <summary>
        /// Gets the scale of the span.
        /// </summary>
        public float Scale;

        /// <summary>
        /// Gets the baseline adjustment of the span.
        /// </summary>
        public float Baseline;

        /// <summary>
        /// Gets the URL of the span.
        /// </summary>
        public string Url;

        /// <summary>
        /// Gets the alternate text of the span.
        /// </summary>
        public string AlternateText;

        /// <summary>
        /// The inline callout ot the span.
        /// </summary>
        public string InlineCalloutText;

        /// <summary>
        /// The callout image of the span.
        /// </summary>
        public string InlineCalloutImage;

        /// <summary>
        /// Denotes no scaling.
        /// </summary>
        public const float NO_SCALING = -1.0f;

        /// <summary>
        /// Denotes that the image will be scaled to fit the line in which it resides.
        /// </summary>
        public const float SCALE_TO_LINE = 0;

        /// <summary>
        /// Creates a complete formatting description.
        /// </summary>
        /// <param name="styles">The styles used by the span.</param>
        /// <param name="foreground">The foreground color of the span.</param>
        /// <param name="background">The background color of the span.</param>
        /// <param name="font">The font of the span.</param>
        /// <param name="fontSize">The font size scale of the span.</param>
        /// <param name="scale">The scale of the span.</param>
        /// <param name="baseline">The baseline adjustment of the span.</param>
        /// <param name="url">The URL of the span.</param>
        /// <param name="alternate">The alternate text of the span.</param>
        /// <param name="calloutText">The inline callout text of the span.</param>
        /// <param name="calloutImage">The inline callout image of the span.</param>
        public QFormatting(
            QFormattingStyle styles = QFormattingStyle.None,
            QColor foreground = QColor.Transparent,
            QColor background = QColor.Transparent,
            string font = null,
            float fontSize = 1,
            float scale = 1,
            float baseline = 0,
            string url = null,
            string alternate = null,
            string calloutText = null,
            string calloutImage = null
            )
        {
            Styles = styles;
            ForegroundColor = foreground;
            BackgroundColor = background;
            Font = font;
            FontSize = fontSize;
            Scale = scale;
            Baseline = baseline;
            Url = url;
            AlternateText = alternate;
            InlineCalloutText = calloutText;
            InlineCalloutImage = calloutImage;
        }

        /// <summary>
        /// Merges this instance with the given instance, returning a combined instance.
        /// </summary>
        /// <param name="formatting">The formatting to use.</param>
        /// <returns>A combined instance.</returns>
        public QFormatting Merge(QFormatting formatting)
        {
            // existing holds the styles the other formatting adds that this one lacks; only those
            // values are taken from it, so values already set here win.
            QFormattingStyle existing = ~Styles & formatting.Styles;

            QFormatting merge = this;
            merge.Styles = Styles | formatting.Styles;

            // Background color
            if ((existing & QFormattingStyle.Background) != 0)
            {
                merge.BackgroundColor = formatting.BackgroundColor;
            }
            
            // Foreground color
            if ((existing & QFormattingStyle.Foreground) != 0)
            {
                merge.ForegroundColor = formatting.ForegroundColor;
            }
            
            // Font
            if ((existing & QFormattingStyle.Font) != 0)
            {
                merge.Font = formatting.Font;
            }

            // Font size
            if ((formatting.Styles & QFormattingStyle.FontSize) != 0)
            {
                if ((Styles & QFormattingStyle.FontSize) != 0)
                {
                    if (FontSize >= 0.0F)
                    {
                        // Font sizes set on both sides multiply: 1.5 merged with 2 gives 3. A
                        // negative existing size is left unchanged.
                        merge.FontSize *= formatting.FontSize;
                    }
                }
                else
                {
                    merge.FontSize = formatting.FontSize;
                }
            }

            // Handle image formatting
            if ((existing & QFormattingStyle.Image) != 0)
            {
                // A newly added image replaces the URL, alternate text, baseline and scale
                // together.
                merge.Url = formatting.Url;
                merge.AlternateText = formatting.AlternateText;
                merge.Baseline = formatting.Baseline;
                merge.Scale = formatting.Scale;
            }
            else if ((Styles & QFormattingStyle.Image) == 0)
            {
                // If this is not an image (image is a superset of scale)
                if ((existing & QFormattingStyle.Scale) != 0)
                {
                    merge.Scale = formatting.Scale;
                }

                // Link
                if ((existing & QFormattingStyle.Link) != 0)
                {
                    merge.Url = formatting.Url;
                }
            }

            // Done
            return merge;
        }

        /// <summary>
        /// Subtracts the given formatting from this instance, returning a combined instance.
        /// </summary>
        /// <param name="styles">The formatting styles to remove.</param>
        /// <returns>A combined instance.</returns>
        public QFormatting Difference(QFormattingStyle styles)
        {
            QFormatting diff = this;

            // Remove styles only
            diff.Styles &= ~styles;

            return diff;
        }
    }
}

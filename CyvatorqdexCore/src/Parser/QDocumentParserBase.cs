/*
 * Reads style settings and formatted text out of an XmlReader that sits on document elements,
 * writing styles into the current style set and text into a formatted-text object with formatting
 * runs. The Validate helpers turn attribute and element strings into booleans, numbers, enums,
 * colors and names; on bad input they report through IssueError and return a default. Mixed
 * content starts at ParseMixedContent, which resets the shared buffers and then calls
 * ParseInlineContent, which calls itself through the span parsers for each nested formatting
 * element. Characters gather in the text buffer and are flushed as one run by AddFormattedText
 * before each nested span and at each matching end tag. Every read loop shares the skip flag, so a
 * method that has already moved the reader forward can have the loop handle the current node
 * without calling Read again.
 */
using Cyvator.qdex.Core.Models;
using Cyvator.qdex.Core.Style;
using Cyvator.qdex.Core.Utilities;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Dynamic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Xml;

namespace Cyvator.qdex.Core.Parser
{
    /// <summary>
    /// A helper for parsing .qdoc and .qmrl documents.
    /// </summary>
    public class QDocumentParserBase
    {
        #region Protected Fields

        // A shared constant
        protected const string numberingSuffix = "$num";

        // The source document
        protected XmlReader reader;

        // The (optional) source document URI
        protected string uri;

        // The absolute URI of the source document
        protected string documentUri;

        // The model that contains the content being parsed
        protected IQModel parentModel;

        // The QStyleSet that is currently being parsed
        protected IQStyleSet currentStyleSet;

        #endregion

        #region Private Fields

        /// <summary>
        /// ValidateColor tests for this separator with Contains to pick the channel-list form, such
        /// as "255 128 0", before it tries a named color.
        /// </summary>
        private const string SpaceSeparator = " ";

        // The characters used to split color channels
        private static readonly char[] spaceSeparatorChars = new char[] { ' ' };

        // The style map
        protected Dictionary<string, QStyleKey> styleMap;

        // The (possibly partial) QFormattedText being parsed
        private QFormattedText formattedText;

        // The plain text contents of a mixed content block
        private StringBuilder text;

        // Dynamic spans in a mixed content block
        private List<QFormattedDynamicSpan> dynamicSpans;

        // True if the last text was a CDATA section
        private bool isLastCData;

        // True if the current attribute value has been consumed
        protected bool skip;

        // True if whitespace should be preserved
        protected bool preserveWhiteSpace;

        // Method to call when validation issues (warning/error) occurs
        private QValidationEventHandler validationCallback;

        #endregion        

        #region Constructors

        public QDocumentParserBase(QValidationEventHandler validationCallback = null)
        {
            // The capacity is only an initial size. CreateStyleKey adds custom style and counter
            // names to the same map later.
            this.styleMap = new Dictionary<string, QStyleKey>(57);
            // Both bounds are exclusive, so only the enum members that lie strictly between the
            // two marker keys get a name.
            for (QStyleKey key = QStyleKey.FirstPredefinedStyleSetKey + 1; key < QStyleKey.FirstPredefinedQStyleKey; key++)
            {
                var name = key.ToString();
                // The enum name is camel-cased to match the element names, so a member named
                // MarginLeft would be stored under "marginLeft".
                name = char.ToLowerInvariant(name[0]) + name.Substring(1);
                styleMap.Add(name, key);
            }
            // One buffer serves all the text parsing. ParseTextContent and ParseMixedContent clear
            // it at the start of each element.
            text = new StringBuilder();
            this.validationCallback = validationCallback;
        }

        #endregion

        #region Protected Methods

        // Adds the names to the specified name table
        protected static void AddMixedContentNames(XmlNameTable nameTable)
        {
            // Adding the tag names to the reader's name table atomizes them, so LocalName hands
            // back these stored instances. The ReferenceEquals dispatch used throughout depends on
            // QParserTags holding the same string instances.
            nameTable.Add("aspectRatio");
            nameTable.Add("b"); nameTable.Add("background"); nameTable.Add("bold"); nameTable.Add("borderColor"); nameTable.Add("borderThickness"); nameTable.Add("br");
            nameTable.Add("callout"); nameTable.Add("crossRef");
            nameTable.Add("font"); nameTable.Add("size"); nameTable.Add("foreground"); nameTable.Add("horizontalAlignment");            
            nameTable.Add("i"); nameTable.Add("image"); nameTable.Add("italic");
            nameTable.Add("lineThickness"); nameTable.Add("link"); nameTable.Add("marginBottom"); nameTable.Add("marginLeft"); nameTable.Add("marginRight"); nameTable.Add("marginTop");
            nameTable.Add("numbering");
            nameTable.Add("pattern");
            nameTable.Add("style"); nameTable.Add("sub"); nameTable.Add("subscript"); nameTable.Add("sup"); nameTable.Add("superscript");
            nameTable.Add("textAlignment");
            nameTable.Add("u"); nameTable.Add("underline");
            nameTable.Add("verticalAlignment"); nameTable.Add("visibility");
            nameTable.Add("widthPercentage");
        }

        // Issues the specified error or warning
        protected void IssueError(QSourceException error)
        {
            // A context with no file name takes the parser's source URI, so every reported issue
            // can be tied to a file.
            if (string.IsNullOrWhiteSpace(error.Context.FileName))
            {
                error.Context.FileName = this.uri;
            }

            // When a callback is set, the issue is reported with Error severity and parsing goes
            // on. Without a callback the exception is thrown, so in that case the "return default"
            // lines that follow IssueError calls are never reached.
            if (validationCallback != null)
                validationCallback.Invoke(this, new QValidationEventArgs(QValidationSeverity.Error, error.Context, error.Message));
            else
                throw error;
        }

        // Gets the current XML source context
        protected QSourceContext GetContext()
        {
            // The reader supplies the position and the source URI supplies the file name.
            return new QSourceContext(reader) { FileName = uri };
        }

        // Validates the specified boolean
        protected bool ValidateBoolean(string valueString, bool defaultValue)
        {
            // Only the exact lowercase forms are accepted. "True" or "yes" goes to the error path
            // and returns defaultValue.
            if (valueString == "1" || valueString == "true")
                return true;
            else if (valueString == "0" || valueString == "false")
                return false;

            IssueError(new QParserException(reader, string.Format(CoreResources.InvalidBooleanValue, valueString)));
            return defaultValue;
        }

        // Validates the specified float
        protected float ValidateFloat(string valueString, float defaultValue)
        {
            // A trailing percent sign turns the value into a fraction, so "50%" gives 0.5 and
            // "150%" gives 1.5.
            if (valueString.Length > 0 && valueString[valueString.Length - 1] == '%')
            {
                // The invariant culture plus AllowThousands means "1,000" parses as 1000 and a
                // decimal comma is rejected. A percent string that fails to parse falls through to
                // the error below.
                if (float.TryParse(valueString.TrimEnd('%'), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var value))
                    return value / 100f;
            }
            else if (float.TryParse(valueString, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var value))
                return value;

            IssueError(new QParserException(reader, string.Format(CoreResources.InvalidFloatValue, valueString)));
            return defaultValue;
        }

        // Validates the specified double
        protected bool CheckValidDouble(string valueString, double defaultValue, out double value)
        {
            // Same rules as ValidateFloat but at double precision, and nothing is reported here.
            // The caller decides whether a failure is an error.
            if (valueString.Length > 0 && valueString[valueString.Length - 1] == '%')
            {
                if(double.TryParse(valueString.TrimEnd('%'), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out value))
                {
                    // "25%" yields 0.25 and the method returns true.
                    value = value / 100d;
                    return true;
                }
            }
            else if (double.TryParse(valueString, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out value))
                return true;

            // On failure the out value holds whatever TryParse left in it, which is 0, and
            // defaultValue is not applied here.
            return false;
        }

        // Validates the specified double
        protected double ValidateDouble(string valueString, double defaultValue)
        {
            // ValidateDouble wraps CheckValidDouble with error reporting. It reuses the float
            // error message.
            if (CheckValidDouble(valueString, defaultValue, out var value))
                return value;

            IssueError(new QParserException(reader, string.Format(CoreResources.InvalidFloatValue, valueString)));
            return defaultValue;
        }

        // Validates the specified integer
        protected int ValidateInteger(string valueString, int defaultValue)
        {
            // AllowThousands accepts "1,200" as 1200. Decimals such as "1.5" are rejected and
            // defaultValue is returned after the error.
            if (int.TryParse(valueString, NumberStyles.Integer | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var value))
                return value;

            IssueError(new QParserException(reader, string.Format(CoreResources.InvalidIntegerValue_String, valueString)));
            return defaultValue;
        }

        // Validates the specified enumerated value
        protected T ValidateEnum<T>(string valueString, T defaultValue)
        where T : struct
        {
            // The match ignores case, so "left" and "LEFT" both parse. Enum.TryParse also accepts
            // numeric strings, even ones that name no defined member.
            if (Enum.TryParse<T>(valueString, true, out var value))
                return value;

            IssueError(new QParserException(reader, string.Format(CoreResources.InvalidEnumeratedValue_Value_Name, valueString, typeof(T).Name)));
            return defaultValue;
        }

        // Validates the specified color
        protected bool ValidateColor(string value, QColor defaultColor, out QColor color)
        {
            // The out value starts as the default, so every early false return leaves defaultColor
            // in it, apart from the named-color branch at the end.
            color = defaultColor;

            if (value == null)
                return false;

            // The "application:" form looks up a QColor property of QTheme by name, ignoring case.
            // GetValue(null) reads it as a static property.
            if (value.StartsWith("application:"))
            {
                var appColorName = value.Substring("application:".Length);

                // If no property matches, the loop ends without a return and the method falls
                // through to return false.
                foreach (var colorProperty in typeof(QTheme).GetRuntimeProperties())
                {
                    if (colorProperty.CanRead && 
                        colorProperty.PropertyType.Equals(typeof(QColor)) &&
                        colorProperty.Name.Equals(appColorName, StringComparison.OrdinalIgnoreCase))
                    {
                        color = (QColor)colorProperty.GetValue(null);
                        return true;
                    }
                }
            }
            else if (value.Contains(SpaceSeparator))
            {
                var channels = value.Split(spaceSeparatorChars, StringSplitOptions.RemoveEmptyEntries);
                int n = channels.Length;
                // Three channels are read as red, green and blue with alpha fixed at 255. A fourth
                // channel supplies alpha. Any other count fails.
                if (n == 3 || n == 4)
                {
                    var argb = new byte[4]; argb[3] = 255;
                    for (int i = 0; i < n; i++)
                    {
                        // Each channel must be an integer from 0 to 255. "256" or "1.5" stops the
                        // whole parse with false.
                        if (!byte.TryParse(channels[i], NumberStyles.Integer, CultureInfo.InvariantCulture, out argb[i]))
                            return false;
                    }
                    // Packs the channels into a 32-bit value with alpha highest: "255 0 0" gives
                    // 0xFFFF0000, and "10 20 30 128" gives 0x800A141E.
                    color = (QColor)(uint)((argb[3] << 24) | (argb[0] << 16) | (argb[1] << 8) | argb[2]);
                    return true;
                }
            }
            else if (Enum.TryParse(value, true, out color))
                return true;

            return false;
        }

        // Validates the specified color
        protected QColor ValidateColor(string value, QColor defaultValue)
        {
            // The reporting overload: it emits InvalidColorValue and returns defaultValue for any
            // form the checking overload rejects, including a null string.
            if (ValidateColor(value, defaultValue, out var color))
                return color;

            IssueError(new QParserException(reader, string.Format(CoreResources.InvalidColorValue, value)));
            return defaultValue;
        }

        // Validates the specified name
        protected string ValidateName(string name)
        {
            // Name rule: the first character is a letter or underscore, and the rest are letters,
            // digits or underscores. "_a1" passes, while "1a" and "a-b" are reported and give
            // null.
            if (string.IsNullOrEmpty(name))
            {
                IssueError(new QParserException(reader, string.Format(CoreResources.InvalidNameAttribute_Name, name)));
                return null;
            }

            char ch = name[0];
            if (ch != '_' && !char.IsLetter(ch))
            {
                IssueError(new QParserException(reader, string.Format(CoreResources.InvalidNameAttribute_Name, name)));
                return null;
            }
            for (int i = 1; i < name.Length; i++)
            {
                ch = name[i];
                if (ch != '_' && !char.IsLetterOrDigit(ch))
                {
                    IssueError(new QParserException(reader, string.Format(CoreResources.InvalidNameAttribute_Name, name)));
                    return null;
                }
            }
            return name;
        }

        // Get the value of the cascading attribute
        protected bool GetCascadingAttribute(bool defaultValue = false)
        {
            // With no cascading attribute the method returns the given default, which the style
            // parsers leave at false.
            var valueString = reader.GetAttribute(QParserConstants.CascadingAttribute);
            if (valueString != null)
                defaultValue = ValidateBoolean(valueString, defaultValue);

            return defaultValue;
        }

        // Parses a boolean style element
        private void ParseBooleanStyle(QStyleKey key)
        {
            // The style is stored with the negation of the cascading flag as the third argument.
            var cascading = GetCascadingAttribute();
            // ReadElementContentAsString consumes the element and its end tag. An empty element
            // such as <b/> reads as "", which is reported as invalid and then set to true.
            var value = ValidateBoolean(reader.ReadElementContentAsString(), true);
            currentStyleSet.SetStyle(key, value, !cascading);
            // The reader now sits on the node after the element, so skip tells the enclosing loop
            // to handle that node instead of reading past it.
            skip = true;
        }

        // Parses a float style element
        private void ParseFloatStyle(QStyleKey key, float defaultValue)
        {
            var cascading = GetCascadingAttribute();
            // The element's text is the value, and a percent is allowed:
            // <marginLeft>10%</marginLeft> stores 0.1.
            var value = ValidateFloat(reader.ReadElementContentAsString(), defaultValue);
            currentStyleSet.SetStyle(key, value, !cascading);
            skip = true;
        }

        // Parses an enumerated value style element
        private void ParseEnumStyle<T>(QStyleKey key, T defaultValue)
        where T : struct
        {
            var cascading = GetCascadingAttribute();
            var value = ValidateEnum(reader.ReadElementContentAsString(), defaultValue);
            currentStyleSet.SetStyle(key, value, !cascading);
            // As in ParseBooleanStyle, the content read has already moved the reader, so the loop
            // must not call Read again.
            skip = true;
        }

        // Validates that the reader is currently on a self-closing element
        protected void ValidateSelfClosingElement()
        {
            // A self-closing element leaves the reader where it is. Otherwise the issue is
            // reported and Skip moves the reader past the element's whole subtree.
            if (!reader.IsEmptyElement)
            {
                IssueError(new QParserException(reader, string.Format(CoreResources.ElementNotSelfClosing, reader.LocalName)));
                reader.Skip();
            }
        }

        // Parses a color style element
        private void ParseColorStyle(QStyleKey key, QColor defaultValue)
        {
            var cascading = GetCascadingAttribute();
            QColor value;
            // Unlike the boolean and float styles, the color comes from an attribute, so the
            // element is expected to be self-closing.
            var valueString = reader.GetAttribute(QParserConstants.ColorAttribute);
            if (valueString == null)
            {
                // A missing color attribute is reported and the key-specific default is still
                // stored, so the style is always set.
                IssueError(new QParserException(reader, string.Format(CoreResources.MissingAttributeValue_Name, QParserConstants.ColorAttribute)));
                value = defaultValue;
            }
            else
                value = ValidateColor(valueString, defaultValue);
            currentStyleSet.SetStyle(key, value, !cascading);
            ValidateSelfClosingElement();
        }

        // Parses a font style element
        private void ParseFontStyle()
        {
            var cascading = GetCascadingAttribute();
            var valueString = reader.GetAttribute(QParserConstants.NameAttribute);
            // A missing or blank name is reported and "normal" is stored as the font name.
            if (string.IsNullOrWhiteSpace(valueString))
            {
                IssueError(new QParserException(reader, string.Format(CoreResources.MissingAttributeValue_Name, QParserConstants.NameAttribute)));
                valueString = "normal";
            }
            currentStyleSet.SetStyle(QStyleKey.FontName, valueString, !cascading);
            ValidateSelfClosingElement();
        }

        // Gets the font size
        private float GetFontSizeAttribute()
        {
            // A scale keyword maps to a fixed factor: xsmall 0.5, small 0.75, normal 1, large
            // 1.33, xlarge 2.
            var value = 1f; // the relative font size
            var attributeValue = reader.GetAttribute(QParserConstants.ScaleAttribute);
            if (attributeValue != null)
            {
                switch (attributeValue)
                {
                    case "xsmall": value = 0.5f; break;
                    case "small": value = 0.75f; break;
                    case "normal": value = 1f; break;
                    case "large": value = 1.33f; break;
                    case "xlarge": value = 2f; break;
                    // Any other scale text is read as a number, so scale="150%" gives 1.5.
                    // Unparsable text gives 1 after the error.
                    default: value = ValidateFloat(attributeValue, 1.0f); break;
                }
            }
            else
            {
                // The points attribute is read only when scale is absent, and its value is
                // returned negated: points="12" gives -12, and an invalid points value gives -10.
                attributeValue = reader.GetAttribute(QParserConstants.PointsAttribute);
                if (attributeValue != null)
                    value = -ValidateFloat(attributeValue, 10);
            }
            // With neither attribute present the result is the relative size 1.
            return value;
        }

        // Parses a relative font size style element
        private void ParseFontSizeStyle()
        {
            var cascading = GetCascadingAttribute();
            var value = GetFontSizeAttribute();
            currentStyleSet.SetStyle(QStyleKey.FontSize, value, !cascading);
            ValidateSelfClosingElement();
        }

        // Creates a style key for the specified style
        protected QStyleKey CreateStyleKey(string name)
        {
            // The same name always maps to the same key within this parser. Unknown names get a
            // fresh key from QStyle.NewKey, which is remembered for later lookups.
            if (!styleMap.TryGetValue(name, out var styleKey))
            {
                styleKey = QStyle.NewKey();
                styleMap.Add(name, styleKey);
            }
            return styleKey;
        }

        // Parses the 'numbering' element
        private void ParseNumberingStyle()
        {
            var numbering = new QNumbering();

            // The counter name gets the "$num" suffix before the lookup, so counter="chapter" uses
            // the key "chapter$num". An invalid counter makes ValidateName return null, and the
            // key name becomes just "$num".
            var counter = ValidateName(reader.GetAttribute(QParserConstants.CounterAttribute)) + numberingSuffix;
            // A '$' cannot appear in a C# enum member name, so the counter key never collides with
            // the predefined names loaded in the constructor.
            numbering.Counter = CreateStyleKey(counter);
            var valueString = reader.GetAttribute(QParserConstants.NumberingModeAttribute);
            if (valueString != null)
                numbering.Mode = ValidateEnum(valueString, QNumberingMode.Hierarchical);
            valueString = reader.GetAttribute(QParserConstants.SuffixAttribute);
            if (valueString != null)
                numbering.UseSuffix = ValidateBoolean(valueString, false);
            valueString = reader.GetAttribute(QParserConstants.PatternAttribute);
            if (valueString != null)
                numbering.Pattern = valueString;

            // The numbering is stored before any child elements are parsed. A <pattern> child then
            // writes to the same numbering variable.
            currentStyleSet.SetStyle(QStyleKey.Numbering, numbering, true);

            if (!reader.IsEmptyElement)
            {
                var startDepth = reader.Depth;

                var pending = true;
                // The skip-or-Read pattern: when an earlier step already moved the reader, the
                // current node is processed without another Read.
                while (pending && (skip || reader.Read()))
                {
                    var name = reader.LocalName;
                    skip = false;

                    switch (reader.NodeType)
                    {
                        case XmlNodeType.Element:
                            if (ReferenceEquals(name, QParserTags.Pattern))
                            {
                                // ReadInnerXml returns the child's inner markup as a string and
                                // moves the reader past its end tag. That is why skip is set, and
                                // why a child pattern replaces any pattern attribute.
                                numbering.Pattern = reader.ReadInnerXml();
                                skip = true;
                            }
                            else if (QParserTags.IsTag(name))
                            {
                                IssueError(new QParserException(reader, string.Format(CoreResources.ElementNotAllowed, name)));
                                reader.Skip();
                            }
                            else
                            {
                                IssueError(new QParserException(reader, string.Format(CoreResources.UnrecognizedElementInDocument, name)));
                                reader.Skip();
                            }
                            break;
                        case XmlNodeType.EndElement:
                            // The loop stops at </numbering>. A different end tag is reported, and
                            // the loop also stops once that tag is at or above the numbering
                            // element's depth.
                            if (ReferenceEquals(name, QParserTags.Numbering))
                                pending = false;
                            else
                            {
                                IssueError(new QParserException(reader, string.Format(CoreResources.ElementNotClosed, QParserTags.Numbering)));
                                if (reader.Depth <= startDepth)
                                    pending = false;
                            }
                            break;
                    }
                }
                // Reports the numbering element as unclosed when the reader stops deeper than the
                // element's start tag.
                if (reader.Depth > startDepth)
                {
                    IssueError(new QParserException(reader, string.Format(CoreResources.MissingEndElement, QParserTags.Numbering)));
                }
            }
        }

        // Parses a style element within a namespace element
        protected bool ParseInlineStyleSetElement(string name)
        {
            // Each long and short tag pair, such as bold and b, maps to one key. The value given
            // to each parser is the default used when the content or attribute is invalid.
            if (ReferenceEquals(name, QParserTags.Bold) || ReferenceEquals(name, QParserTags.B))
                ParseBooleanStyle(QStyleKey.Bold);
            else if (ReferenceEquals(name, QParserTags.Italic) || ReferenceEquals(name, QParserTags.I))
                ParseBooleanStyle(QStyleKey.Italic);
            else if (ReferenceEquals(name, QParserTags.Underline) || ReferenceEquals(name, QParserTags.U))
                ParseBooleanStyle(QStyleKey.Underline);
            else if (ReferenceEquals(name, QParserTags.Superscript) || ReferenceEquals(name, QParserTags.Sup))
                ParseBooleanStyle(QStyleKey.Superscript);
            else if (ReferenceEquals(name, QParserTags.Subscript) || ReferenceEquals(name, QParserTags.Sub))
                ParseBooleanStyle(QStyleKey.Subscript);
            else if (ReferenceEquals(name, QParserTags.Foreground))
                ParseColorStyle(QStyleKey.ForegroundColor, QColor.Blue);
            else if (ReferenceEquals(name, QParserTags.Background))
                ParseColorStyle(QStyleKey.BackgroundColor, QColor.White);
            else if (ReferenceEquals(name, QParserTags.FontSize))
                ParseFontSizeStyle();
            else if (ReferenceEquals(name, QParserTags.Font))
                ParseFontStyle();
            else if (ReferenceEquals(name, QParserTags.MarginLeft))
                ParseFloatStyle(QStyleKey.MarginLeft, 0);
            else if (ReferenceEquals(name, QParserTags.MarginRight))
                ParseFloatStyle(QStyleKey.MarginRight, 0);
            else if (ReferenceEquals(name, QParserTags.MarginTop))
                ParseFloatStyle(QStyleKey.MarginTop, 0);
            else if (ReferenceEquals(name, QParserTags.MarginBottom))
                ParseFloatStyle(QStyleKey.MarginBottom, 0);
            else if (ReferenceEquals(name, QParserTags.WidthPercentage))
                ParseFloatStyle(QStyleKey.WidthPercentage, 1f);
            else if (ReferenceEquals(name, QParserTags.HorizontalAlignment))
                ParseEnumStyle(QStyleKey.HorizontalAlignment, QHorizontalAlignment.Left);
            else if (ReferenceEquals(name, QParserTags.VerticalAlignment))
                ParseEnumStyle(QStyleKey.VerticalAlignment, QVerticalAlignment.Top);
            else if (ReferenceEquals(name, QParserTags.TextAlignment))
                ParseEnumStyle(QStyleKey.TextAlignment, QTextAlignment.Justify);
            else if (ReferenceEquals(name, QParserTags.Visibility))
                ParseEnumStyle(QStyleKey.Visibility, QVisibility.Visible);
            else if (ReferenceEquals(name, QParserTags.BorderColor))
                ParseColorStyle(QStyleKey.BorderColor, QColor.Black);
            else if (ReferenceEquals(name, QParserTags.BorderThickness))
                ParseFloatStyle(QStyleKey.BorderThickness, 0);
            else if (ReferenceEquals(name, QParserTags.LineThickness))
                ParseFloatStyle(QStyleKey.LineThickness, 0);
            else if (ReferenceEquals(name, QParserTags.AspectRatio))
                ParseFloatStyle(QStyleKey.AspectRatio, 1.77778f);
            else if (ReferenceEquals(name, QParserTags.Numbering))
                ParseNumberingStyle();
            else
                return false;
            // Returning false for unrecognized names lets the caller decide whether to report them
            // or parse them as something else.
            return true;
        }

        // Parses an anonymous style element
        private void ParseAnonymousStyle()
        {
            // An inline style element is anonymous, so a name attribute is reported but otherwise
            // ignored.
            if (reader.GetAttribute(QParserConstants.NameAttribute) != null)
                IssueError(new QParserException(reader, CoreResources.StyleCannotBeNamed));
            if (!reader.IsEmptyElement)
            {
                var startDepth = reader.Depth;
                var parentStyleSet = currentStyleSet;
                // While the element is parsed, style children write into the model's own style
                // set. The previous set is restored in the finally block, even when IssueError
                // throws.
                currentStyleSet = parentModel.Style;
                try
                {
                    var pending = true;
                    while (pending && (skip || reader.Read()))
                    {
                        var name = reader.LocalName;
                        skip = false;

                        switch (reader.NodeType)
                        {
                            case XmlNodeType.Element:
                                // Style children such as bold or margin are dispatched to the
                                // style parsers. Other elements are only reported, and the loop
                                // goes on reading into their content.
                                if (!ParseInlineStyleSetElement(name))
                                {
                                    if (QParserTags.IsTag(name))
                                        IssueError(new QParserException(reader, string.Format(CoreResources.ElementNotAllowed, name)));
                                    else
                                        IssueError(new QParserException(reader, string.Format(CoreResources.UnrecognizedElementInDocument, name)));
                                }
                                break;
                            case XmlNodeType.EndElement:
                                // Only the </style> end tag ends the loop. Any other end tag is
                                // reported and the loop keeps reading.
                                if (ReferenceEquals(name, QParserTags.Style))
                                    pending = false;
                                else
                                    IssueError(new QParserException(reader, string.Format(CoreResources.ElementNotClosed, QParserTags.Style)));
                                break;
                        }
                    }
                    if (reader.Depth > startDepth)
                    {
                        IssueError(new QParserException(reader, string.Format(CoreResources.MissingEndElement, QParserTags.Style)));
                    }
                }
                finally
                {
                    currentStyleSet = parentStyleSet;
                }
            }
        }

        // Parses text within a mixed content element
        private void ParseText()
        {
            // Append the raw value if whitespace is being preserved
            if (preserveWhiteSpace)
            {
                // With whitespace preserved, the text is copied exactly as it is, with no
                // collapsing.
                text.Append(reader.Value);
                return;
            }

            // Determine if the last (non-empty) character is whitespace
            bool ignoreWhitespace;
            // A preceding CDATA section counts as non-whitespace, so a space right after it is
            // kept. At the very start of the content, leading whitespace is dropped.
            if (isLastCData)
                ignoreWhitespace = false;
            else if (text.Length > 0)
                ignoreWhitespace = char.IsWhiteSpace(text[text.Length - 1]);
            else if (formattedText.Text.Length > 0)
                ignoreWhitespace = char.IsWhiteSpace(formattedText.Text[formattedText.Text.Length - 1]);
            else
                ignoreWhitespace = true;

            // Append the text up to the last (non-whitespace) character
            var value = reader.Value;
            // Each run of whitespace collapses to one space: with empty buffers, "  a \n b "
            // becomes "a b ". The final trailing space is removed later, when the element
            // finishes.
            for (int i = 0; i < value.Length; i++)
            {
                var ch = value[i];
                if (char.IsWhiteSpace(ch))
                {
                    // Preserve a single whitespace character
                    if (!ignoreWhitespace)
                    {
                        ignoreWhitespace = true;
                        text.Append(' ');
                    }
                }
                else
                {
                    // Preserve all other text
                    ignoreWhitespace = false;
                    text.Append(ch);
                }
            }
            isLastCData = false;
        }

        // Parses a CData section within a mixed content element
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void ParseCData()
        {
            // CDATA is appended as it is. Setting isLastCData keeps the next whitespace and stops
            // the trailing trim at the end of the element.
            text.Append(reader.Value);
            isLastCData = true;
        }

        // Parses significant whitespace within a mixed content element
        private void ParseSignificantWhiteSpace()
        {
            // Uses the same "last character" rule as ParseText, so a significant-whitespace node
            // adds one space only if the text does not already end in whitespace.
            bool ignoreWhitespace;
            if (isLastCData)
                ignoreWhitespace = false;
            else if (text.Length > 0)
                ignoreWhitespace = char.IsWhiteSpace(text[text.Length - 1]);
            else if (formattedText.Text.Length > 0)
                ignoreWhitespace = char.IsWhiteSpace(formattedText.Text[formattedText.Text.Length - 1]);
            else
                ignoreWhitespace = true;

            if (!ignoreWhitespace)
                text.Append(' ');
            isLastCData = false;
        }

        // Adds the pending formatted text with the specified formatting
        private void AddFormattedText(QFormatting formatting)
        {
            // Empty buffers produce no run. This is why every span parser can call it first
            // without creating zero-length runs.
            if (text.Length > 0)
            {
                // The whole pending buffer becomes one run with the given formatting, so text
                // before a nested element keeps the outer formatting.
                formattedText.Append(text.ToString(), formatting);
                text.Clear();
            }
        }

        // Parses a Boolean '<b>', '<i>', '<u>', '<sup>' and '<sub>' element within a mixed content element
        private void ParseBooleanSpan(QFormattingStyle key, QFormatting formatting)
        {
            // Add any pending text
            AddFormattedText(formatting);
            // Parse inline content
            if (!reader.IsEmptyElement)
            {
                // The span adds only its style flag; the colors are transparent and the scales
                // neutral. Merge then combines it with the outer formatting before the content is
                // parsed recursively.
                var spanFormatting = new QFormatting(key, QColor.Transparent, QColor.Transparent, null, 1.0f, 1.0f, 0.0f, null, null, null, null);
                ParseInlineContent(spanFormatting.Merge(formatting));
            }
        }

        // Parses a Color '<foreground>' and '<background>' element within a mixed content element
        private void ParseColorSpan(QFormattingStyle key, QColor defaultValue, QFormatting formatting)
        {
            // Add any pending text
            AddFormattedText(formatting);
            // Get the color
            var value = ValidateColor(reader.GetAttribute(QParserConstants.ColorAttribute), defaultValue);
            // Parse inline content
            if (!reader.IsEmptyElement)
            {
                // The parsed color is passed as both the foreground and background argument. The
                // style flag decides which one the span applies.
                var spanFormatting = new QFormatting(key, value, value, null, 1.0f, 1.0f, 0.0f, null, null, null, null);
                ParseInlineContent(spanFormatting.Merge(formatting));
            }
        }

        // Parses a span tnhat is, at this time, unknown
        private void ParseUnknownSpan(string name, QFormatting formatting)
        {
            // Add any pending text
            AddFormattedText(formatting);
            // Parse inline content
            if (!reader.IsEmptyElement)
                ParseInlineContent(formatting);
        }

        // Parses an embedded inline tag
        private void ParseInlineText()
        {
            // Collects plain text up to the matching end tag, for the link, callout,
            // cross-reference and image elements. Their callers flush the collected text with
            // their own formatting.
            var elementName = reader.LocalName;
            var startDepth = reader.Depth;
            var pending = true;
            while (pending && (skip || reader.Read()))
            {
                var name = reader.LocalName;
                skip = false;

                switch (reader.NodeType)
                {
                    // ParseText and ParseCData write into the shared text buffer, so the collected
                    // text joins any text still pending there.
                    case XmlNodeType.Text:
                        ParseText();
                        break;
                    case XmlNodeType.CDATA:
                        ParseCData();
                        break;
                    case XmlNodeType.SignificantWhitespace:
                        ParseSignificantWhiteSpace();
                        break;
                    case XmlNodeType.EndElement:
                        if (ReferenceEquals(name, elementName))
                            pending = false;
                        else
                        {
                            IssueError(new QParserException(reader, string.Format(CoreResources.ElementNotClosed, elementName)));
                            if (reader.Depth <= startDepth)
                                pending = false;
                        }
                        break;
                    case XmlNodeType.Element:
                        // Nested elements are reported. The loop does not skip them, so it goes on
                        // reading into their content.
                        if (QParserTags.IsTag(name))
                            IssueError(new QParserException(reader, string.Format(CoreResources.ElementNotAllowed, name)));
                        else
                            IssueError(new QParserException(reader, string.Format(CoreResources.UnrecognizedElementInDocument, name)));
                        break;
                    case XmlNodeType.Attribute:
                        break;
                }
            }
            if (reader.Depth > startDepth)
            {
                IssueError(new QParserException(reader, string.Format(CoreResources.MissingEndElement, elementName)));
            }
        }

        // Parses a 'link' element within a mixed content element
        private void ParseLink(QFormatting formatting)
        {
            // Add any pending text
            AddFormattedText(formatting);
            // Get the URI
            var uriString = reader.GetAttribute(QParserConstants.URLAttribute);
            // A link without a URL is reported and still emitted, with an empty target.
            if (uriString == null)
            {
                IssueError(new QParserException(reader, string.Format(CoreResources.MissingAttributeValue_Name, QParserConstants.URLAttribute)));
                uriString = string.Empty;
            }

            // Parse inline text
            var linkFormatting = new QFormatting(QFormattingStyle.Link, QColor.Transparent, QColor.Transparent, null, 1.0f, 1.0f, 0.0f, uriString, null, null, null);
            if (!reader.IsEmptyElement)
            {
                ParseInlineText();
            }
            // The collected text is flushed with the link formatting: <link url="x">see</link>
            // gives one run "see" that targets "x".
            AddFormattedText(linkFormatting.Merge(formatting));
        }

        /// <summary>
        /// Produces an identifier-shaped string: 01234567-89ab-cdef-0123-456789abcdef becomes
        /// G01234567_89AB_CDEF_0123_456789ABCDEF. The leading G and the underscores let it meet the
        /// ValidateName rules.
        /// </summary>
        private string GuidToString(Guid guid)
        {
            return "G" + guid.ToString("D").ToUpper().Replace('-', '_');
        }

        // Parses a 'callout' element within a mixed content element
        private void ParseCallout(QFormatting formatting)
        {
            AddFormattedText(formatting);
            var reference = reader.GetAttribute(QParserConstants.ReferenceAttribute);
            // This local holds the text attribute and hides the text buffer field, so the buffer
            // is reached as this.text below.
            var text = reader.GetAttribute(QParserConstants.TextAttribute);
            var image = reader.GetAttribute(QParserConstants.ImageAttribute);
            // The callout target is "callout:#" plus the reference, or just "callout:#" when the
            // attribute is absent. The text and image attributes travel inside the formatting.
            var uriText = "callout:#" + reference;

            // Parse inline text
            var linkFormatting = new QFormatting(QFormattingStyle.Link, QColor.Transparent, QColor.Transparent, null, 1.0f, 1.0f, 0.0f, uriText, null, text, image);
            var isEmptyElement = reader.IsEmptyElement;
            if (!isEmptyElement)
                ParseInlineText();
            linkFormatting = linkFormatting.Merge(formatting);

            // Add text (if any)
            if (this.text.Length == 0)
            {
                // When no inner text was collected, a zero-length dynamic span is recorded at the
                // current end of the formatted text. Inserting at index 0 keeps the list in
                // reverse document order.
                if (dynamicSpans == null)
                    dynamicSpans = new List<QFormattedDynamicSpan>(1);
                dynamicSpans.Insert(0, new QFormattedDynamicSpan(formattedText.Text.Length, this.text.Length, linkFormatting, false));
            }
            AddFormattedText(linkFormatting);
            // A self-closing callout marks the position as not whitespace, so a space that follows
            // it is kept and not collapsed away.
            if (isEmptyElement)
                isLastCData = true;
        }

        // Parses a 'crossRef' element within a mixed content element
        private void ParseCrossReference(QFormatting formatting)
        {
            AddFormattedText(formatting);
            var reference = reader.GetAttribute(QParserConstants.ReferenceAttribute);
            if (string.IsNullOrWhiteSpace(reference))
            {
                IssueError(new QParserException(reader, string.Format(CoreResources.MissingAttributeValue_Name, QParserConstants.ReferenceAttribute)));
                // A missing reference is reported, and the link then points at the parent model,
                // by its name or else by its ID formatted by GuidToString.
                reference = parentModel.Name == null ? GuidToString(parentModel.ID) : parentModel.Name;
            }
            // Parse inline text
            var linkFormatting = new QFormatting(QFormattingStyle.Link, QColor.Transparent, QColor.Transparent, null, 1.0f, 1.0f, 0.0f, '#' + reference, null, null, null);
            var isEmptyElement = reader.IsEmptyElement;
            if (!isEmptyElement)
                ParseInlineText();
            linkFormatting = linkFormatting.Merge(formatting);

            // Add text (if any)
            if (text.Length == 0)
            {
                // As with callouts, an element with no text records a zero-length dynamic span at
                // the current end of the formatted text.
                if (dynamicSpans == null)
                    dynamicSpans = new List<QFormattedDynamicSpan>(1);
                dynamicSpans.Insert(0, new QFormattedDynamicSpan(formattedText.Text.Length, text.Length, linkFormatting, false));
            }
            AddFormattedText(linkFormatting);
            if (isEmptyElement)
                isLastCData = true;
        }

        // Gets the absolute URI
        protected string GetAbsoluteUri(string url, bool removeResourceScheme = false)
        {
            var absoluteUri = url;
            // A null source URI or a blank URL returns the input unchanged. Otherwise the URL is
            // resolved against the source URI, and new Uri throws if that source is not an
            // absolute URI.
            if (uri != null && !string.IsNullOrWhiteSpace(url))
            {
                var absoluteUriRef = new Uri(new Uri(uri), url);

                // For a "resource:" source the result is made relative to documentUri and
                // unescaped, so documentUri must then hold an absolute URI.
                if (removeResourceScheme && uri.StartsWith("resource:"))
                {
                    var docPathRef = new Uri(documentUri);
                    absoluteUriRef = docPathRef.MakeRelativeUri(absoluteUriRef);

                    absoluteUri = Uri.UnescapeDataString(absoluteUriRef.ToString());
                }
                else
                    absoluteUri = absoluteUriRef.AbsoluteUri.ToString();
            }
            return absoluteUri;
        }

        // Parses a 'image' element within a mixed content element
        private void ParseImageSpan(QFormatting formatting)
        {
            var styleFlags = QFormattingStyle.None;

            // Add any pending text
            AddFormattedText(formatting);
            // Get the source
            var source = reader.GetAttribute(QParserConstants.SourceAttribute);
            // A missing source is reported and the image is still emitted, with the source left as
            // read.
            if (string.IsNullOrWhiteSpace(source))
                IssueError(new QParserException(reader, string.Format(CoreResources.MissingAttributeValue_Name, QParserConstants.SourceAttribute)));
            else
                source = GetAbsoluteUri(source, true);

            var altText = reader.GetAttribute(QParserConstants.AltTextAttribute);
            // Without a scale attribute the size scale is 0, whereas an invalid scale falls back
            // to 1 after the error.
            var sizeScale = 0.0f;
            var sizeScaleAttributeValue = reader.GetAttribute(QParserConstants.ScaleAttribute);
            if (sizeScaleAttributeValue != null) sizeScale = ValidateFloat(sizeScaleAttributeValue, 1.0f);

            var baseline = 0.0f;
            var baselineAttributeValue = reader.GetAttribute(QParserConstants.BaselineAttribute);
            if (baselineAttributeValue != null) baseline = ValidateFloat(baselineAttributeValue, 0.0f);

            var inspectAttributeValue = reader.GetAttribute(QParserConstants.InspectAttribute);
            if (inspectAttributeValue != null && ValidateBoolean(inspectAttributeValue, false))
                styleFlags |= QFormattingStyle.Inspectable;

            // The image takes up one placeholder character in the text. Marking it like CDATA
            // keeps a following space from being collapsed.
            text.Append('_');
            isLastCData = true;
            var imageFormatting = new QFormatting(QFormattingStyle.Image | styleFlags, QColor.Transparent, QColor.Transparent, null, 1.0f, sizeScale, baseline, source, altText, null, null);

            // Parse inline content
            var isEmptyElement = reader.IsEmptyElement;
            if (!isEmptyElement)
                ParseInlineText();
            // The placeholder and any inner text are flushed as one image run: <image
            // source="a.png">cap</image> gives "_cap".
            AddFormattedText(imageFormatting.Merge(formatting));

            // A non-empty image already had its content read by ParseInlineText, so the reader now
            // sits on the end tag. The check therefore runs only for a self-closing image.
            if (isEmptyElement)
                ValidateSelfClosingElement();
        }

        // Parses a 'br' element within a mixed content element
        private void ParseLineBreak(QFormatting formatting)
        {
            // The newline joins the pending text without a flush, so it takes the formatting of
            // the run it ends up in. Because '\n' is whitespace, the leading whitespace of the
            // next text node is dropped.
            text.Append('\n');
            isLastCData = false;
            ValidateSelfClosingElement();
        }

        // Parses a 'font' element within a mixed content element
        private void ParseFontSpan(QFormatting formatting)
        {
            // Add any pending text
            AddFormattedText(formatting);
            // Get the font name
            var name = reader.GetAttribute(QParserConstants.NameAttribute);
            // A missing or blank name is reported, and "normal" is used as the span's font name.
            if (string.IsNullOrWhiteSpace(name))
            {
                IssueError(new QParserException(reader, string.Format(CoreResources.MissingAttributeValue_Name, QParserConstants.NameAttribute)));
                name = "normal";
            }
            // Parse inline content
            if (!reader.IsEmptyElement)
            {
                var fontFormatting = new QFormatting(QFormattingStyle.Font, QColor.Transparent, QColor.Transparent, name, 1.0f, 1.0f, 0.0f, null, null, null, null);
                ParseInlineContent(fontFormatting.Merge(formatting));
            }
        }

        // Parses a 'size' element within a mixed content element
        private void ParseFontSizeSpan(QFormatting formatting)
        {
            // Add any pending text
            AddFormattedText(formatting);
            // Get the font size
            var size = GetFontSizeAttribute();
            // Parse inline content
            if (!reader.IsEmptyElement)
            {
                // The size goes in the font-size argument slot. An empty size element only flushes
                // the pending text.
                var fontFormatting = new QFormatting(QFormattingStyle.FontSize, QColor.Transparent, QColor.Transparent, null, size, 1.0f, 0.0f, null, null, null, null);
                ParseInlineContent(fontFormatting.Merge(formatting));
            }
        }

        #endregion

        #region Protected Methods

        // Parses a tagged content element
        protected string ParseTextContent()
        {
            // Reads an element's text only, with no formatting runs. The element name and depth
            // recorded here decide which end tag stops the loop.
            var elementName = reader.LocalName;
            var startDepth = reader.Depth;
            text.Clear();
            // A fresh formatted text is needed because ParseText looks at its last character to
            // decide how to handle whitespace.
            formattedText = new QFormattedText();
            isLastCData = false;
            var pending = true;
            while (pending && (skip || reader.Read()))
            {
                var name = reader.LocalName;
                skip = false;
                switch (reader.NodeType)
                {
                    // Child elements are reported and not skipped, so their text still flows into
                    // the result.
                    case XmlNodeType.Element:
                        if (QParserTags.IsTag(name))
                            IssueError(new QParserException(reader, string.Format(CoreResources.ElementNotAllowed, name)));
                        else
                            IssueError(new QParserException(reader, string.Format(CoreResources.UnrecognizedElementInDocument, name)));
                        break;
                    case XmlNodeType.EndElement:
                        if (ReferenceEquals(name, elementName))
                            pending = false;
                        else
                        {
                            IssueError(new QParserException(reader, string.Format(CoreResources.ElementNotClosed, elementName)));
                            if (reader.Depth <= startDepth)
                                pending = false;
                        }
                        break;
                    case XmlNodeType.Text:
                        // Whitespace handling follows the preserveWhiteSpace field as last set by
                        // ParseMixedContent. This method does not change it.
                        ParseText();
                        break;
                    case XmlNodeType.CDATA:
                        ParseCData();
                        break;
                    case XmlNodeType.SignificantWhitespace:
                        text.Append(' ');
                        isLastCData = false;
                        break;
                    case XmlNodeType.Attribute:
                        break;
                }
            }
            if (reader.Depth > startDepth)
            {
                IssueError(new QParserException(reader, string.Format(CoreResources.MissingEndElement, elementName)));
            }
            // One trailing whitespace character is removed when the text has more than one
            // character and did not end in CDATA: "a " returns "a", while a lone " " is kept.
            if (!isLastCData && text.Length > 1 && char.IsWhiteSpace(text[text.Length - 1]))
                text.Remove(text.Length - 1, 1);
            return text.ToString();
        }

        // Parses a mixed content element
        private void ParseInlineContent(QFormatting formatting)
        {
            // Captures the element it was called on, so nested calls for <b>, <font> and similar
            // elements each stop at their own end tag.
            var elementName = reader.LocalName;
            var startDepth = reader.Depth;
            var pending = true;
            while (pending && (skip || reader.Read()))
            {
                var name = reader.LocalName;
                skip = false;
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        // Each formatting element flushes the pending text and then recurses with
                        // merged formatting. Link-like elements and images collect plain text
                        // instead.
                        if (ReferenceEquals(name, QParserTags.Image))
                            ParseImageSpan(formatting);
                        else if (ReferenceEquals(name, QParserTags.Bold) || ReferenceEquals(name, QParserTags.B))
                            ParseBooleanSpan(QFormattingStyle.Bold, formatting);
                        else if (ReferenceEquals(name, QParserTags.Italic) || ReferenceEquals(name, QParserTags.I))
                            ParseBooleanSpan(QFormattingStyle.Italic, formatting);
                        else if (ReferenceEquals(name, QParserTags.Underline) || ReferenceEquals(name, QParserTags.U))
                            ParseBooleanSpan(QFormattingStyle.Underline, formatting);
                        else if (ReferenceEquals(name, QParserTags.Link))
                            ParseLink(formatting);
                        else if (ReferenceEquals(name, QParserTags.Callout))
                            ParseCallout(formatting);
                        else if (ReferenceEquals(name, QParserTags.CrossReference))
                            ParseCrossReference(formatting);
                        else if (ReferenceEquals(name, QParserTags.Superscript) || ReferenceEquals(name, QParserTags.Sup))
                            ParseBooleanSpan(QFormattingStyle.Superscript, formatting);
                        else if (ReferenceEquals(name, QParserTags.Subscript) || ReferenceEquals(name, QParserTags.Sub))
                            ParseBooleanSpan(QFormattingStyle.Subscript, formatting);
                        else if (ReferenceEquals(name, QParserTags.Foreground))
                            ParseColorSpan(QFormattingStyle.Foreground, QColor.Black, formatting);
                        else if (ReferenceEquals(name, QParserTags.Background))
                            ParseColorSpan(QFormattingStyle.Background, QColor.White, formatting);
                        else if (ReferenceEquals(name, QParserTags.FontSize))
                            ParseFontSizeSpan(formatting);
                        else if (ReferenceEquals(name, QParserTags.Font))
                            ParseFontSpan(formatting);
                        else if (ReferenceEquals(name, QParserTags.Br))
                            ParseLineBreak(formatting);
                        else if (ReferenceEquals(name, QParserTags.Style))
                            ParseAnonymousStyle();
                        else if (QParserTags.IsTag(name))
                        {
                            // Unsupported or unknown elements are reported, but their content is
                            // still parsed with the outer formatting, so the text is not lost.
                            IssueError(new QParserException(reader, string.Format(CoreResources.ElementNotAllowed, name)));
                            ParseUnknownSpan(name, formatting);
                        }
                        else
                        {
                            IssueError(new QParserException(reader, string.Format(CoreResources.UnrecognizedElementInDocument, name)));
                            ParseUnknownSpan(name, formatting);
                        }
                        break;
                    case XmlNodeType.EndElement:
                        if (ReferenceEquals(name, elementName))
                        {
                            pending = false;
                            // The end of this element flushes the pending text with this level's
                            // formatting before control returns to the enclosing level.
                            AddFormattedText(formatting);
                        }
                        else
                        {
                            IssueError(new QParserException(reader, string.Format(CoreResources.ElementNotClosed, elementName)));
                            if (reader.Depth <= startDepth)
                                pending = false;
                        }
                        break;
                    // Plain whitespace nodes are treated as text and collapse under the same
                    // rules.
                    case XmlNodeType.Whitespace:
                    case XmlNodeType.Text:
                        ParseText();
                        break;
                    case XmlNodeType.CDATA:
                        ParseCData();
                        break;
                    case XmlNodeType.SignificantWhitespace:
                        text.Append(' ');
                        isLastCData = false;
                        break;
                    case XmlNodeType.Attribute:
                        break;
                }
            }
            if (reader.Depth > startDepth)
            {
                IssueError(new QParserException(reader, string.Format(CoreResources.MissingEndElement, elementName)));
            }
        }

        // Parses a mixed content element
        protected QFormattedText ParseMixedContent(out List<QFormattedDynamicSpan> dynamicSpans, bool preserveWhiteSpace = false)
        {
            // Resets all shared buffers, so the output never contains state left over from an
            // earlier element.
            this.dynamicSpans = null;
            this.formattedText = new QFormattedText();
            text.Clear();
            // The reader must sit on the element's start tag. A self-closing element returns an
            // empty formatted text and null spans.
            if (!reader.IsEmptyElement)
            {
                this.isLastCData = false;
                this.preserveWhiteSpace = preserveWhiteSpace;
                var formatting = new QFormatting();
                ParseInlineContent(formatting);
                // Flushes any text still pending if the loop ended somewhere other than this
                // element's own end tag.
                AddFormattedText(formatting);
                // Removes one trailing whitespace character from the finished text unless
                // whitespace is preserved or the text ended in CDATA, so "Hello " becomes "Hello".
                if (!isLastCData && !preserveWhiteSpace && formattedText.Text.Length > 1 && char.IsWhiteSpace(formattedText.Text[formattedText.Text.Length - 1]))
                    formattedText.Remove(formattedText.Text.Length - 1, 1);
            }
            // The span list stays null when no empty callout or cross-reference was found.
            dynamicSpans = this.dynamicSpans;
            return formattedText;
        }

        #endregion
    }
}

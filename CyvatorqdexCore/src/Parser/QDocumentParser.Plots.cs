using System;
using System.Linq;
using System.Runtime.CompilerServices;
using Cyvator.qdex.Core.Bindings;
using Cyvator.qdex.Core.Data;
using Cyvator.qdex.Core.Models;
using Cyvator.qdex.Core.Numerics;
using Cyvator.qdex.Core.Parser;
using Cyvator.qdex.Core.Scripting;
using Cyvator.qdex.Core.Style;

namespace Cyvator.qdex.Core.Parser
{
    /// <summary>
    /// Processes sources in qdeX format.
    /// </summary>
    public partial class QDocumentParser : IQParser
    {
        /// <summary>
        /// Internal class for parsing documents in qdeX format.
        /// </summary>
        private partial class DocumentParser : QDocumentParserBase
        {
            /// <summary>
            /// Parses the "{http://qdex/1/0}web" element.
            /// </summary>
            private void ParseWeb()
            {
                IQModelGroup parent = (IQModelGroup)parentModel;
                QModelWeb web = new QModelWeb(parent);
                web.Style.AddLinkToStyles(QStyleKey.Webs);
                ParseStandardAttributes(web);
                ParseOnDocumentOpenedAttribute();
                if (!string.IsNullOrWhiteSpace(web.Name))
                {
                    // Register web.
                    AddVariable(GetContext(), web.ID, web.Name, web);
                }
                // Extract the URI to the web content.
                string uri = reader.GetAttribute("url");
                if (uri == null)
                {
                    IssueError(new QParserException(GetContext(), string.Format(CoreResources.MissingAttributeValue_Name, "url")));
                }
                else
                {
                    // Convert URL into an absolute URI, absolute URIs are allowed
                    uri = GetAbsoluteUri(uri, true);
                }
                // A missing "url" leaves Url null after the error, and the web view is still
                // added.
                web.Url = uri;

                // Added before the paginator is told about children and before the child parse,
                // which goes through the same parent.
                parent.AddChild(web);

                // Check if this web is in a new section.
                bool sectionView = NotifyPaginatorOfSectionElement(web, parent);
                ParseOnActivePageChangedAttribute();
                ParseChildren(web, "web", ParseStandardChild);
                if (sectionView)
                {
                    // Closes only a section this element opened.
                    paginator.EndSectionElement(web);
                }
            }

            /// <summary>
            /// Parses the "{http://qdex/1/0}title" element when a simple title is expected. Assigns the
            /// content to "parentModel" as a title.
            /// </summary>
            private void ParseSimpleTitle()
            {
                ((IQModelSimpleTitle)parentModel).Title = ParseTextContent();
            }

            /// <summary>
            /// Parses the "{http://qdex/1/0}axis" child element.
            /// </summary>
            /// <param name="name">The local name of the element.</param>
            /// <param name="endTag">The name of the parent's closing tool. Used when "name" is null to stop parsing.</param>
            /// <returns>True if element has a parser; false otherwise.</returns>
            private bool ParseAxisChild(string name, string endTag)
            {
                if (name == "title")
                {
                    // Specifies the title for the axis.
                    ParseSimpleTitle();
                }
                else
                {
                    return ParseStandardChild(name, endTag);
                }
                return true;
            }

            /// <summary>
            /// Parses the "{http://qdex/1/0}axis" element. Assumes "parentModel" is a plot.
            /// </summary>
            private void ParseAxis()
            {
                IQModelPlot plot = (IQModelPlot)parentModel;
                // Determine the default settings for the axis.
                QAxisDimension dim = QAxisDimension.X;
                string attr = reader.GetAttribute("dim");
                if (attr != null)
                {
                    // An invalid value falls back to X, and so does a missing attribute after its
                    // error.
                    dim = ValidateEnum<QAxisDimension>(attr, QAxisDimension.X);
                }
                else
                {
                    IssueError(new QParserException(GetContext(), string.Format(CoreResources.MissingAttributeValue_Name, "dim")));
                }
                IQModelAxis plotAxis;
                if (dim == QAxisDimension.Y)
                {
                    plotAxis = plot.YAxis;
                }
                else
                {
                    plotAxis = plot.XAxis;
                }
                // Defaults start from the plot's current axis so that attributes left out keep the
                // plot type's own settings.
                QAxisDefaults defaults = new QAxisDefaults
                {
                    Type = plotAxis.Type,
                    Scaling = plotAxis.Scaling,
                    Min = plotAxis.Min,
                    Max = plotAxis.Max,
                    DisplayMajorGridLines = plotAxis.DisplayMajorGridLines,
                    DisplayMinorGridLines = plotAxis.DisplayMinorGridLines
                };
                attr = reader.GetAttribute("scale");
                if (attr != null)
                {
                    defaults.Type = ValidateEnum<QAxisType>(attr, defaults.Type);
                }
                bool hasMin = false;
                attr = reader.GetAttribute("min");
                if (attr != null)
                {
                    // Check if the User changed from default values which
                    // we will use if invalid.
                    defaults.Min = ValidateDouble(attr, defaults.Min);
                    hasMin = true;
                }
                bool hasMax = false;
                attr = reader.GetAttribute("max");
                if (attr != null)
                {
                    defaults.Max = ValidateDouble(attr, defaults.Max);
                    hasMax = true;
                }
                // Checked after both bounds are read so an inverted or equal range is reported;
                // the axis is still built with those values.
                if (defaults.Min >= defaults.Max)
                {
                    IssueError(new QParserException(GetContext(), string.Format(CoreResources.MinimumValueExceedsMaximum_Minimum_Maximm, defaults.Min, defaults.Max)));
                }
                attr = reader.GetAttribute("auto");
                if (attr != null)
                {
                    defaults.Scaling = ValidateEnum<QAxisScaling>(attr, defaults.Scaling);
                }
                attr = reader.GetAttribute("major");
                if (attr != null)
                {
                    defaults.DisplayMajorGridLines = ValidateBoolean(attr, defaults.DisplayMajorGridLines);
                }
                attr = reader.GetAttribute("minor");
                if (attr != null)
                {
                    defaults.DisplayMinorGridLines = ValidateBoolean(attr, defaults.DisplayMinorGridLines);
                }

                // Logarithmic axes need a positive range: a missing or non-positive bound is
                // replaced with 1 for the minimum or 10000 for the maximum. An explicit max below
                // the replaced min is not re-checked.
                if (defaults.Type == QAxisType.Logarithmic)
                {
                    // Check if a range was imply invalid or non existant for logarithmic
                    if (!hasMin || defaults.Min < double.Epsilon)
                    {
                        defaults.Min = 1;
                    }
                    if (!hasMax || defaults.Max < double.Epsilon)
                    {
                        defaults.Max = 10000;
                    }
                }

                QModelAxis axis = new QModelAxis(plot, dim, defaults);
                axis.Style.AddLinkToStyles(QStyleKey.Axes);

                ParseStandardAttributes(axis);
                ParseOnDocumentOpenedAttribute();
                ParseOnActivePageChangedAttribute();
                // Check if we need to assign the defaults.
                axis.SetDefaults();
                try
                {
                    // A failure to attach, for example for an unsupported dimension, is reported
                    // and parsing continues; the axis is still registered and its children parsed.
                    plot.AddChild(axis);
                }
                catch (Exception e)
                {
                    IssueError(new QParserException(GetContext(), string.Format(CoreResources.InvalidAxis_Dimension, dim.ToString()), e));
                }
                if (!String.IsNullOrWhiteSpace(axis.Name))
                {
                    // Register axis.
                    AddVariable(GetContext(), axis.ID, axis.Name, axis);
                }

                // Parse for children elements
                ParseChildren(axis, "axis", ParseAxisChild);
            }

            /// <summary>
            /// Parses the "{http://qdex/1/0}subtitle" element when a simple subtitle is expected. Assigns the
            /// content to "parentModel" as a subtitle.
            /// </summary>
            private void ParseSimpleSubtitle()
            {
                ((QModelPlot)parentModel).Subtitle = ParseTextContent();
            }

            /// <summary>
            /// Extracts a matrix from either an inner element or the source attribute.
            /// </summary>
            /// <param name="allowEmpty">True to allow a nil value or empty element (content is ignored), false otherwise.</param>
            /// <returns>A matrix or null on empty element.</returns>
            private matrixf GetMatrixForElement(bool allowEmpty = false)
            {
                matrixf data;
                string uri = reader.GetAttribute("src");
                if (uri != null)
                {
                    // Read matrix from URI
                    data = ReadMatrix(uri, 0f, ValidateFloat);
                    // With "src" the element must not also carry inline content.
                    ValidateSelfClosingElement();
                }
                else if (allowEmpty && reader.IsEmptyElement)
                {
                    // This is allowed, we will return null.
                    data = null;
                }
                else
                {
                    // Parse matrix from content.
                    string content = ParseTextContent();
                    data = ValidateMatrix(content, 0f, ValidateFloat);
                }
                return data;
            }

            /// <summary>
            /// Parses the "{http://qdex/1/0}data" element. Expected to have a parent of type QModelDataSeriesPoint.
            /// </summary>
            private void ParseData()
            {
                QModelDataSeriesPoint sp = (QModelDataSeriesPoint)parentModel;
                matrixf data = GetMatrixForElement();
                // A bad column count skips the data entirely, leaving the series points unchanged.
                if (data.columnCount != 2)
                {
                    IssueError(new QParserException(GetContext(), string.Format(CoreResources.InvalidColumnDimension_Expected_Actual, 2, data.columnCount)));
                    return;
                }
                // The point buffer is replaced, not resized, when the data has more rows than it
                // holds, so a later data element with more rows than the current capacity discards
                // earlier points; a smaller one is added to the existing buffer.
                if (data.rowCount > sp.Points.Capacity)
                {
                    // Expand the circular buffer
                    sp.Points = new QCircularBufferPoint(data.rowCount);
                }
                sp.Points.Add(data);
            }

            /// <summary>
            /// Parses the "{http://qdex/1/0}colors" element. Expected to have a parent of type QModelDataSeriesPoint.
            /// </summary>
            private void ParseColors()
            {
                QModelDataSeriesPoint sp = (QModelDataSeriesPoint)parentModel;
                colors colorData;
                string uri = reader.GetAttribute("src");
                if (uri != null)
                {
                    // Read matrix from URI
                    colorData = ReadColors(uri, QColor.Transparent);
                    ValidateSelfClosingElement();
                }
                else
                {
                    // Parse matrix from content.
                    string content = ParseTextContent();
                    colorData = ValidateColors(content, QColor.Transparent);
                }
                // Same rule as for points: more colors than the buffer holds replaces it with one
                // sized to the new data.
                if (colorData.count > sp.Colors.Capacity)
                {
                    // Expand the circular buffer
                    sp.Colors = new QCircularBufferColor(colorData.count);
                }
                sp.Colors.Add(colorData);
            }

            /// <summary>
            /// Parses the "{http://qdex/1/0}transform" element. Expected to have a parent of type QModelDataSeriesPoint.
            /// </summary>
            private void ParseTransform()
            {
                QModelDataSeriesPoint sp = (QModelDataSeriesPoint)parentModel;
                matrixf data = GetMatrixForElement();
                // A matrix that is not 4x4 is still assigned after the error is reported.
                if (data.rowCount != 4 || data.columnCount != 4)
                {
                    IssueError(new QParserException(GetContext(), string.Format(CoreResources.InvalidMatrixDimension_ExpectedRows_ExpectedColumns_ActualRows_ActualColumns, 4, 4, data.rowCount, data.columnCount)));
                }
                sp.Transform = data;
            }

            /// <summary>
            /// Parses the "{http://qdex/1/0}textureCoords" element. Expected to have a parent of type QModelDataSeriesPoint.
            /// </summary>
            private void ParseTextureCoordinates()
            {
                QModelTextureCoordinates textureCoords = null;

                // Read texture's name.
                string refString = reader.GetAttribute("ref");
                if (refString == null)
                {
                    // Report error
                    IssueError(new QParserException(GetContext(), string.Format(CoreResources.MissingAttributeValue_Name, "ref")));
                }

                // Attempt to find the reference model. Assumes reference is within the same branch, ln process
                // ordering will raise an error.
                QModelDataSeriesPoint sp = (QModelDataSeriesPoint)parentModel;
                // The texture must be declared earlier inside the same plot; a later declaration
                // or one in another plot is not found. A missing "ref" gives a null name, which
                // matches only a texture without a name.
                IQModelTexture texture = ((QModelPlot)sp.Parent).Textures.FirstOrDefault(t => t.Name == refString);
                if (texture == null)
                {
                    // Report error
                    IssueError(new QParserException(GetContext(), string.Format(CoreResources.UnableToResolveReference_Name, refString)));
                }

                // Fetch wrap modes.
                QTextureCoordinateWrapMode wrapS = QTextureCoordinateWrapMode.ClampToEdge;
                string attr = reader.GetAttribute("wrapS");
                if (attr != null)
                {
                    wrapS = ValidateEnum<QTextureCoordinateWrapMode>(attr, QTextureCoordinateWrapMode.ClampToEdge);
                }
                QTextureCoordinateWrapMode wrapT = QTextureCoordinateWrapMode.ClampToEdge;
                attr = reader.GetAttribute("wrapT");
                if (attr != null)
                {
                    wrapT = ValidateEnum<QTextureCoordinateWrapMode>(attr, QTextureCoordinateWrapMode.ClampToEdge);
                }

                // Fetch matrix of texture coordinates.
                matrixf data = GetMatrixForElement(true);
                // An empty textureCoords element yields a buffer sized to the point capacity, to
                // be filled later; a missing texture still leaves Texture null here.
                if (data == null)
                {
                    // The texture coordinates will be provided by a script at a later time. 
                    textureCoords = new QModelTextureCoordinates(sp.Points.Capacity);
                    textureCoords.Texture = texture;
                    sp.TextureCoordinates = textureCoords;
                }
                else if (data.columnCount != 2)
                {
                    IssueError(new QParserException(GetContext(), string.Format(CoreResources.InvalidColumnDimension_Expected_Actual, 2, data.columnCount)));
                }
                else
                {
                    // Capacity grows to the row count when the given coordinates exceed the point
                    // buffer, so no coordinate is dropped.
                    int capacity = sp.Points.Capacity;
                    if (data.rowCount > capacity)
                    {
                        // Expand circular buffer
                        capacity = data.rowCount;
                    }
                    textureCoords = new QModelTextureCoordinates(capacity);
                    textureCoords.Texture = texture;
                    var addOnlyWrapper = new QMatrixToPointEnumerable(data);
                    textureCoords.Points.Add(addOnlyWrapper);
                    sp.TextureCoordinates = textureCoords;
                }
                // Null only when the column check failed, in which case the series keeps its
                // previous texture coordinates and the wrap modes are not applied.
                textureCoords?.SetWrapModes(wrapS, wrapT);
            }

            /// <summary>
            /// Parses the "{http://qdex/1/0}series" child element.
            /// </summary>
            /// <param name="name">The local name of the element.</param>
            /// <param name="endTag">The name of the parent's closing tool. Used when "name" is null to stop parsing.</param>
            /// <returns>True if element has a parser; false otherwise.</returns>
            private bool ParseSeriesChild(string name, string endTag)
            {
                if (name == "data")
                {
                    // Series data: a matrix that is applied to the series, and the "points" that
                    // make-up the difference primitives in the plot.
                    ParseData();
                }
                else if (name == "colors")
                {
                    ParseColors();
                }
                else if (name == "title")
                {
                    ParseSimpleTitle();
                }
                else if (name == "transform")
                {
                    ParseTransform();
                }
                else if (name == "textureCoords")
                {
                    ParseTextureCoordinates();
                }
                else
                {
                    return ParseStandardChild(name, endTag);
                }
                return true;
            }

            /// <summary>
            /// Parses the "{http://qdex/1/0}series" element. Assumes "parentModel" is a plot.
            /// </summary>
            private void ParseSeries()
            {
                QModelPlot plot = (QModelPlot)parentModel;
                // Default ring-buffer capacity of 5000 points, also used when the attribute is
                // unparsable or below 1.
                int capacity = 5000;
                string attr = reader.GetAttribute("capacity");
                if (attr != null)
                {
                    capacity = ValidateInteger(attr, 5000);
                    if (capacity < 1)
                    {
                        // Only allow non-zero positive numbers.
                        IssueError(new QParserException(GetContext(), string.Format(CoreResources.ValueOutOfRange_Value, attr)));
                        capacity = 5000;
                    }
                }

                // By default, series are points
                QModelDataSeriesPoint series = new QModelDataSeriesPoint(plot, capacity);
                ParseOnDocumentOpenedAttribute();
                ParseOnActivePageChangedAttribute();
                series.Style.AddLinkToStyles(QStyleKey.Series);
                // Add additional styles
                int idx = 0;
                if (plot.DataSeries != null)
                {
                    // Picks one of six rotating series styles from the number of series already on
                    // the plot, e.g. the eighth series (Count 7) gets Series2.
                    idx = plot.DataSeries.Count % NumPredefinedSeriesStyles;
                }
                // This relies on Series1 and the five keys after it being consecutive values in
                // QStyleKey.
                series.Style.AddLinkToStyles((QStyleKey)((uint)QStyleKey.Series1 + idx));
                // Parse attributes
                ParseStandardAttributes(series);
                // Optional
                attr = reader.GetAttribute("visible");
                if (attr != null)
                {
                    series.Visible = ValidateBoolean(attr, true);
                }
                attr = reader.GetAttribute("legend");
                if (attr != null)
                {
                    series.ShownInLegend = ValidateBoolean(attr, true);
                }
                attr = reader.GetAttribute("manual");
                if (attr != null)
                {
                    // Manual update is inverse of automatic draw buffer update.
                    series.AutoUpdateDrawBuffer = !ValidateBoolean(attr, false);
                }
                attr = reader.GetAttribute("draw");
                if (attr != null)
                {
                    series.DrawMode = ValidateEnum<QDrawMode>(attr, QDrawMode.Line);
                }
                attr = reader.GetAttribute("ignore");
                if (attr != null)
                {
                    series.IgnoreForAutoscaling = ValidateBoolean(attr, false);
                }
                attr = reader.GetAttribute("anchor");
                if (attr != null)
                {
                    series.Anchor = ValidateEnum<QSeriesAnchor>(attr, QSeriesAnchor.Axes);
                }
                try
                {
                    // Attach failures are reported and parsing goes on; the series is still
                    // registered and its children parsed.
                    plot.AddChild(series);
                }
                catch (Exception e)
                {
                    IssueError(new QParserException(GetContext(), CoreResources.InvalidSeries, e));
                }
                if (!String.IsNullOrWhiteSpace(series.Name))
                {
                    // Register series.
                    AddVariable(GetContext(), series.ID, series.Name, series);
                }

                // Children are parsed after the series is attached, because data, colors and
                // texture coordinates read its buffers and its parent plot.
                ParseChildren(series, "series", ParseSeriesChild);
            }

            /// <summary>
            /// Parses the "{http://qdex/1/0}onPan" child element.
            /// </summary>
            private void ParseOnPan()
            {
                string code = ReadScriptContent(lineMaps);
                // Whitespace-only script bodies add no handler.
                if (!string.IsNullOrWhiteSpace(code))
                {
                    IQScriptCallback function = AddCallback(lineMaps, code, "state");
                    ((QModelPlot)parentModel).OnPan += delegate (QPan state)
                    {
                        TryCallFunction(function, state);
                    };
                }
            }

            /// <summary>
            /// Parses the "{http://qdex/1/0}onTap" child element.
            /// </summary>
            private void ParseOnTap()
            {
                string code = ReadScriptContent(lineMaps);
                if (!string.IsNullOrWhiteSpace(code))
                {
                    // The script receives the tap position as the parameters x and y.
                    IQScriptCallback function = AddCallback(lineMaps, code, "x", "y");
                    ((QModelPlot)parentModel).OnTap += delegate (float x, float y)
                    {
                        TryCallFunction(function, x, y);
                    };
                }
            }

            /// <summary>
            /// Parses the "{http://qdex/1/0}onZoom" child element.
            /// </summary>
            private void ParseOnZoom()
            {
                string code = ReadScriptContent(lineMaps);
                if (!string.IsNullOrWhiteSpace(code))
                {
                    IQScriptCallback function = AddCallback(lineMaps, code, "x", "y");
                    ((QModelPlot)parentModel).OnZoom += delegate (float x, float y)
                    {
                        TryCallFunction(function, x, y);
                    };
                }
            }

            /// <summary>
            /// Parses the "{http://qdex/1/0}image" child element.
            /// </summary>
            private void ParseTextureImage()
            {
                QModelTexture texture = (QModelTexture)parentModel;
                QModelTextureImage texImage = new QModelTextureImage(texture, null);

                string attr = reader.GetAttribute("level");
                if (attr != null)
                {
                    int mipMapLevel = ValidateInteger(attr, 0);
                    // Negative levels are reported and replaced with level 0.
                    if (mipMapLevel < 0)
                    {
                        // Minimum level is 0.
                        IssueError(new QParserException(GetContext(), CoreResources.InvalidMipMapLevel_Level));
                        mipMapLevel = 0;
                    }
                    texImage.MipMapLevel = mipMapLevel;
                }

                // Extract the URI to the image.
                string uri = reader.GetAttribute("src");
                if (uri == null)
                {
                    IssueError(new QParserException(GetContext(), string.Format(CoreResources.MissingAttributeValue_Name, "src")));
                }
                else
                {
                    // Convert URL into an absolute URI, absolute URIs are allowed
                    uri = GetAbsoluteUri(uri, true);
                }
                // Assigned even when null so the image keeps a missing source after the error.
                texImage.ImageSource = uri;
                texture.AddChild(texImage);
            }

            /// <summary>
            /// Parses the "{http://qdex/1/0}texture" child element.
            /// </summary>
            /// <param name="name">The local name of the element.</param>
            /// <param name="endTag">The name of the parent's closing tool. Used when "name" is null to stop parsing.</param>
            /// <returns>True if element has a parser; false otherwise.</returns>
            private bool ParseTextureChild(string name, string endTag)
            {
                if (name == "image")
                {
                    ParseTextureImage();
                }
                else
                {
                    return ParseStandardChild(name, endTag);
                }
                return true;
            }

            /// <summary>
            /// Parses the "{http://qdex/1/0}texture" element.
            /// </summary>
            private void ParseTexture()
            {
                QModelPlot plot = (QModelPlot)parentModel;
                QModelTexture texture = new QModelTexture(plot);
                ParseStandardAttributes(texture);

                try
                {
                    // Attach failures are reported and parsing goes on; the texture is still
                    // registered and its children parsed.
                    plot.AddChild(texture);
                }
                catch (Exception e)
                {
                    IssueError(new QParserException(GetContext(), CoreResources.InvalidTexture, e));
                }
                if (!string.IsNullOrWhiteSpace(texture.Name))
                {
                    // Register texture.
                    AddVariable(GetContext(), texture.ID, texture.Name, texture);
                }
                ParseChildren(texture, "texture", ParseTextureChild);
            }

            /// <summary>
            /// Parses the "{http://qdex/1/0}legend" element.
            /// </summary>
            private void ParseLegend()
            {
                QModelPlot plot = (QModelPlot)parentModel;
                QModelLegend legend = new QModelLegend(plot);
                // The legend uses the shared plot style.
                legend.Style.AddLinkToStyles(QStyleKey.Plots);

                ParseStandardAttributes(legend);

                string attr = reader.GetAttribute("shown");
                if (attr != null)
                {
                    legend.Show = ValidateBoolean(attr, true);
                }
                attr = reader.GetAttribute("position");
                if (attr != null)
                {
                    legend.Position = ValidateEnum<QLegendPosition>(attr, QLegendPosition.Right);
                }
                plot.Legend = legend;
                // Runs after assigning plot.Legend so a title child is written to the legend as
                // parentModel.
                ParseContainer(plot, legend, ParseLegendChild, true);

                // Check if a title was specified, if not provide a default title.
                if (legend.Title == null)
                {
                    legend.Title = CoreResources.DefaultLegendTitle;
                }
            }

            /// <summary>
            /// Parses the "{http://qdex/1/0}legend" child element.
            /// </summary>
            /// <param name="name">The local name of the element.</param>
            /// <param name="endTag">The name of the parent's closing tool. Used when "name" is null to stop parsing.</param>
            /// <returns>True if element has a parser; false otherwise.</returns>
            private bool ParseLegendChild(string name, string endTag)
            {
                if (name == "title")
                {
                    // Specifies the title for the legend.
                    ParseSimpleTitle();
                }
                else
                {
                    return ParseStandardChild(name, endTag);
                }
                return true;
            }

            /// <summary>
            /// Parses the "{http://qdex/1/0}plot" child element. Assumes "parentModel" is a group or derived.
            /// </summary>
            /// <param name="name">The local name of the element.</param>
            /// <param name="endTag">The name of the parent's closing tool. Used when "name" is null to stop parsing.</param>
            /// <returns>True if element has a parser; false otherwise.</returns>
            private bool ParsePlotChild(string name, string endTag)
            {
                if (name == "title")
                {
                    // Specifies the title for the plot.
                    ParseSimpleTitle();
                }
                else if (name == "subtitle")
                {
                    // Specifies the subtitle for the plot.
                    ParseSimpleSubtitle();
                }
                else if (name == "legend")
                {
                    ParseLegend();
                }
                else if (name == "axis")
                {
                    // Configures the axis.
                    ParseAxis();
                }
                else if (name == "series")
                {
                    // Note child elements are not parsed here because additional configuration
                    // occurs after setting the child.
                    ParseSeries();
                }
                else if (name == "onPan")
                {
                    ParseOnPan();
                }
                else if (name == "onTap")
                {
                    ParseOnTap();
                }
                else if (name == "onZoom")
                {
                    ParseOnZoom();
                }
                else if (name == "texture")
                {
                    ParseTexture();
                }
                else
                {
                    return ParseStandardChild(name, endTag);
                }
                return true;
            }

            /// <summary>
            /// Parses a plot, from the point where the element tag is loaded.
            /// </summary>
            /// <param name="defaults">The default settings for the plot.</param>
            /// <param name="style">[OPTIONAL] The key to use to assign shared settings (defaults to "Plots").</param>
            private void ParsePlot(IQPlotDefaults defaults, QStyleKey style = QStyleKey.Plots)
            {
                IQModelGroup parent = (IQModelGroup)parentModel;
                QModelPlot plot = new QModelPlot(parent, defaults);
                bool sectionView = false;
                plot.Style.AddLinkToStyles(style);
                ParseStandardAttributes(plot);
                // Decided before AddChild, and closed with EndSectionElement only after all
                // children are parsed.
                sectionView = NotifyPaginatorOfSectionElement(plot, parent);
                // Ensure the plot is added to its parent before attribute check, since it
                // needs the paginator, and paginator relies on being able to determine the
                // type of element.
                parent.AddChild(plot);

                ParseOnDocumentOpenedAttribute();
                ParseOnActivePageChangedAttribute();
                // Handlers given as attributes are compiled here; onPan, onTap and onZoom child
                // elements add further handlers rather than replacing these.
                string attr = reader.GetAttribute("onPan");
                if (attr != null)
                {
                    IQScriptCallback function = AddCallback(GetContext(), attr, "state");
                    plot.OnPan += delegate (QPan state)
                    {
                        TryCallFunction(function, state);
                    };
                }
                attr = reader.GetAttribute("onTap");
                if (attr != null)
                {
                    IQScriptCallback function = AddCallback(GetContext(), attr, "x", "y");
                    plot.OnTap += delegate (float x, float y)
                    {
                        TryCallFunction(function, x, y);
                    };
                }
                attr = reader.GetAttribute("onZoom");
                if (attr != null)
                {
                    IQScriptCallback function = AddCallback(GetContext(), attr, "x", "y");
                    plot.OnZoom += delegate (float x, float y)
                    {
                        TryCallFunction(function, x, y);
                    };
                }

                // Check for optional number of series.
                int numSeries = 1;
                attr = reader.GetAttribute("series");
                if (attr != null)
                {
                    numSeries = ValidateInteger(attr, 1);
                    // Values below 1 are reported and replaced with 1, so every plot gets at least
                    // one series.
                    if (numSeries < 1)
                    {
                        // Minimum value of 1.
                        IssueError(new QParserException(GetContext(), string.Format(CoreResources.ArgumentOutOfRange_Name_Value, "series", numSeries)));
                        numSeries = 1;
                    }
                }

                // Check if the plot has manual configuration.
                attr = reader.GetAttribute("manual");
                if (attr != null)
                {
                    plot.Manual = ValidateBoolean(attr, false);
                }
                attr = reader.GetAttribute("pan");
                if (attr != null)
                {
                    plot.PanMode = ValidateEnum<QGestureMode>(attr, plot.PanMode);
                }
                attr = reader.GetAttribute("tap");
                if (attr != null)
                {
                    plot.TapMode = ValidateEnum<QGestureMode>(attr, plot.TapMode);
                }
                attr = reader.GetAttribute("zoom");
                if (attr != null)
                {
                    plot.ZoomMode = ValidateEnum<QGestureMode>(attr, plot.ZoomMode);
                }
                // An unnamed plot still pushes a scope so the pop count stays the same for named
                // and unnamed plots.
                if (string.IsNullOrWhiteSpace(plot.Name))
                {
                    // Variables/series/constants will be auto-scoped in our parent's scope.
                    PushScope(GetContext());
                }
                else
                {
                    // Create a scope for keeping variables/series/constants in this plot separate from others.
                    PushScope(GetContext(), plot.ID, plot.Name, plot);
                }

                // Parse children.
                int prev = parentScopes;
                // Since we added a scope, we need to make sure it is popped from the stack
                parentScopes = 1;
                // The scope pushed above is counted in parentScopes so the loop below pops it
                // together with any scopes that nested child parsing left open; the finally block
                // restores the caller's count even when parsing throws, so an enclosing plot still
                // pops only its own scopes.
                try
                {
                    ParseChildren(plot, reader.Name, ParsePlotChild);
                    // Runs after the children so that series declared in markup count toward the
                    // "series" attribute; only the shortfall is added as default series, never
                    // removing any.
                    EnsurePlotHasSeries(plot, numSeries);
                    // Make sure all scopes on the stack are popped, including any that were left conditionally
                    // open in down the "parse chain".
                    while (parentScopes-- > 0)
                    {
                        PopScope(GetContext());
                    }
                }
                finally
                {
                    parentScopes = prev;
                }
                if (sectionView)
                {
                    paginator.EndSectionElement(plot);
                }
            }

            /// <summary>
            /// Set's the specified number of series for the plot by adding default series.
            /// </summary>
            /// <param name="plot">The plot to add series to.</param>
            /// <param name="numSeries">The desired number of series.</param>
            private void EnsurePlotHasSeries(QModelPlot plot, int numSeries)
            {
                if (plot.DataSeries == null || plot.DataSeries.Count < numSeries)
                {
                    // Must add more series to inner collection to reach the desired number
                    int currentNumber = 0;
                    if (plot.DataSeries != null)
                    {
                        currentNumber = plot.DataSeries.Count;
                    }
                    // Default series continue the palette index from the current count, so with
                    // two declared series and series="4" the added ones take Series2 and Series3.
                    for (int i=currentNumber;i<numSeries;i++)
                    {
                        QModelDataSeriesPoint series = new QModelDataSeriesPoint(plot);
                        series.Style.AddLinkToStyles(QStyleKey.Series);
                        // The same modulo-6 cycle as ParseSeries, so the seventh series (index 6)
                        // shares the Series1 style.
                        series.Style.AddLinkToStyles((QStyleKey)((uint)QStyleKey.Series1 + (i % NumPredefinedSeriesStyles)));
                        plot.AddChild(series);
                    }
                }
            }

            /// <summary>
            /// Parses the "{http://qdex/1/0}drawing" child element. Assumes "parentModel" is a group or derived.
            /// </summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            private void ParseDrawing()
            {
                ParsePlot(QDrawingDefaults.Instance, QStyleKey.Drawings);
            }

            /// <summary>
            /// Parses the "{http://qdex/1/0}timePlot" child element. Assumes "parentModel" is a group or derived.
            /// </summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            private void ParseTimePlot()
            {
                ParsePlot(QTimePlotDefaults.Instance);
            }

            /// <summary>
            /// Parses the "{http://qdex/1/0}xyPlot" child element. Assumes "parentModel" is a group or derived.
            /// </summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            private void ParseXYPlot()
            {
                ParsePlot(QXYPlotDefaults.Instance);
            }

            /// <summary>
            /// Parses the "{http://qdex/1/0}choice" child element.
            /// </summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            private void ParseChoice()
            {
                ParseGenericButton((IQModelGroup parent) =>
                {
                    return new QModelChoice(parent);
                }, QStyleKey.Choices, ParseButtonChild);
            }

            /// <summary>
            /// Parses the "{http://qdex/1/0}choiceList" child element.
            /// </summary>
            /// <param name="name">The local name of the element.</param>
            /// <param name="endTag">The name of the parent's closing tool. Used when "name" is null to stop parsing.</param>
            /// <returns>True if element has a parser; false otherwise.</returns>
            private bool ParseChoiceListChild(string name, string endTag)
            {
                if (name == "choice")
                {
                    // Parse a radio button option in the list
                    ParseChoice();
                }
                else if (name == "onValueChanged")
                {
                    ParseOnValueChanged();
                }
                else
                {
                    return ParseStandardChild(name, endTag);
                }
                return true;
            }

            /// <summary>
            /// Parses the "{http://qdex/1/0}choiceList" child element.
            /// </summary>
            private void ParseChoiceList()
            {
                IQModelGroup parent = (IQModelGroup)parentModel;
                QModelChoiceList cl = new QModelChoiceList(parent);
                string attr = reader.GetAttribute("value");
                string onValueChanged = reader.GetAttribute("onValueChanged");
                if (onValueChanged != null)
                {
                    IQScriptCallback function = AddCallback(GetContext(), onValueChanged, "value");
                    cl.OnValueChanged += delegate (int selectedIndex)
                    {
                        TryCallFunction(function, selectedIndex);
                    };
                }
                ParseOnDocumentOpenedAttribute();
                ParseOnActivePageChangedAttribute();
                cl.Style.AddLinkToStyles(QStyleKey.ChoiceLists);

                ParseStandardAttributes(cl);
                // The value is applied only after the children are parsed so the index refers to
                // choices that already exist, and silently so the onValueChanged handler is not
                // run during loading.
                ParseContainer(parent, cl, ParseChoiceListChild, true);
                // The value is set after parsing the inner choices to make sure
                // the CheckState property is set. This method relies on the CheckState
                // being assigned by the users.
                if (attr != null)
                {
                    cl.SetValueSilently(ValidateInteger(attr, 0));
                }
            }

            /// <summary>
            /// Parses the "{http://qdex/1/0}option" child element.
            /// </summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            private void ParseOption()
            {
                ParseGenericButton((IQModelGroup parent) =>
                {
                    return new QModelOption(parent);
                }, QStyleKey.Options, ParseButtonChild);
            }

            /// <summary>
            /// Parses the "{http://qdex/1/0}multiSelectList" child element.
            /// </summary>
            /// <param name="name">The local name of the element.</param>
            /// <param name="endTag">The name of the parent's closing tool. Used when "name" is null to stop parsing.</param>
            /// <returns>True if element has a parser; false otherwise.</returns>
            private bool ParseMultiSelectListChild(string name, string endTag)
            {
                if (name == "option")
                {
                    // Parse a radio button option in the list
                    ParseOption();
                }
                else if (name == "onValueChanged")
                {
                    ParseOnValueChanged();
                }
                else
                {
                    return ParseStandardChild(name, endTag);
                }
                return true;
            }

            /// <summary>
            /// Parses the "{http://qdex/1/0}multiSelectList" child element.
            /// </summary>
            private void ParseMultiSelectList()
            {
                IQModelGroup parent = (IQModelGroup)parentModel;
                QModelMultiSelectList msl = new QModelMultiSelectList(parent);
                string attr = reader.GetAttribute("value");
                string onValueChanged = reader.GetAttribute("onValueChanged");
                if (onValueChanged != null)
                {
                    IQScriptCallback function = AddCallback(GetContext(), onValueChanged, "value");
                    msl.OnValueChanged += delegate (vector selectedIndices)
                    {
                        TryCallFunction(function, selectedIndices);
                    };
                }
                ParseOnDocumentOpenedAttribute();
                ParseOnActivePageChangedAttribute();
                msl.Style.AddLinkToStyles(QStyleKey.MultiSelectLists);

                ParseStandardAttributes(msl);
                ParseContainer(parent, msl, ParseMultiSelectListChild, true);
                // The value is set after parsing the inner choices to make sure
                // the CheckState property is set. This method relies on the CheckState
                // being assigned by the users.
                if (attr != null)
                {
                    // The attribute is read as integer indices and widened to doubles for the
                    // vector; an empty list leaves the current selection as it is.
                    double[] selected = ValidateIntegerVector(attr, 0).Select(x => (double)x).ToArray();
                    if (selected.Any())
                    {
                        // Set silently for the same reason as in ParseChoiceList: no handler call
                        // while loading.
                        msl.SetValueSilently(new vector(selected));
                    }
                }
            }
        }
    }
}

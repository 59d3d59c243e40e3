/*
 * Lists the names the parser recognises as string constants and lets callers ask whether a string
 * is one of them. IsTag finds the names by reflecting over this class's own fields at run time.
 * Adding a const here is enough for IsTag to accept the new value, with no separate table to
 * update. Matching is on the string values, not the field names, and is case-sensitive.
 */
using System.Reflection;

namespace Cyvator.qdex.Core.Parser
{
    /// <summary>
    /// Static and holding only constants. Each field name is the C# handle, and each value is the
    /// literal text that IsTag compares.
    /// </summary>
    public static class QParserTags
    {
        /// <summary>
        /// Values are written in lower camel case, such as accessRights and bibliographicCitation.
        /// IsTag compares them exactly, so "AccessRights" does not match.
        /// </summary>
        public const string Abstract = "abstract";
        public const string Accelerometer = "accelerometer";
        public const string AccessRights = "accessRights";
        public const string AccrualMethod = "accrualMethod";
        public const string AccrualPeriodicity = "accrualPeriodicity";
        public const string AccrualPolicy = "accrualPolicy";
        public const string Alternative = "alternative";
        public const string AspectRatio = "aspectRatio";
        public const string Audience = "audience";
        public const string Available = "available";
        public const string Axis = "axis";
        public const string B = "b";
        public const string Background = "background";
        public const string BibliographicCitation = "bibliographicCitation";
        public const string Bold = "bold";
        public const string BorderColor = "borderColor";
        public const string BorderThickness = "borderThickness";
        public const string Br = "br";
        public const string Break = "break";
        public const string Button = "button";
        public const string Callout = "callout";
        public const string Client = "client";
        public const string Choice = "choice";
        public const string ChoiceList = "choiceList";
        public const string Clock = "clock";
        public const string Colors = "colors";
        public const string Column = "column";
        public const string Compare = "compare";
        public const string ConformsTo = "conformsTo";
        public const string Constant = "constant";
        public const string Content = "content";
        public const string Contributor = "contributor";
        public const string Counter = "counter";
        public const string Coverage = "coverage";
        public const string CoverImage = "coverImage";
        public const string Created = "created";
        public const string Creator = "creator";
        /// <summary>
        /// The value is shorter than the field name: IsTag("crossRef") is true and
        /// IsTag("CrossReference") is false, because only values are compared.
        /// </summary>
        public const string CrossReference = "crossRef";
        public const string Data = "data";
        public const string Date = "date";
        public const string DateAccepted = "dateAccepted";
        public const string DateCopyrighted = "dateCopyrighted";
        public const string DateSubmitted = "dateSubmitted";
        public const string Description = "description";
        /// <summary>
        /// Demultiplexer and Multiplexer use the short values "demux" and "mux"; the longer field
        /// names are never seen by IsTag.
        /// </summary>
        public const string Demultiplexer = "demux";
        public const string Derivative = "derivative";
        public const string Divide = "divide";
        public const string Document = "document";
        public const string Drawing = "drawing";
        public const string EducationLevel = "educationLevel";
        public const string Equation = "equation";
        public const string Extent = "extent";
        public const string Feedback = "feedback";
        public const string Figure = "figure";
        public const string Font = "font";
        public const string Format = "format";
        /// <summary>
        /// FontSize holds the bare value "size". IsTag has no context, so it reports "size" as a
        /// tag wherever the string comes from.
        /// </summary>
        public const string FontSize = "size";
        public const string Footer = "footer";
        public const string Foreground = "foreground";
        public const string Fragment = "fragment";
        public const string Gain = "gain";
        public const string Gyroscope = "gyroscope";
        public const string HasFormat = "hasFormat";
        public const string HasPart = "hasPart";
        public const string HasVersion = "hasVersion";
        public const string Head = "head";
        public const string Header = "header";
        public const string HorizontalAlignment = "horizontalAlignment";
        public const string I = "i";
        public const string Identifier = "identifier";
        public const string Image = "image";
        public const string Include = "include";
        public const string Increment = "increment";
        public const string Input = "input";
        public const string InstructionalMethod = "instructionalMethod";
        public const string Integrator = "integrator";
        public const string IsFormatOf = "isFormatOf";
        public const string IsPartOf = "isPartOf";
        public const string IsReferencedBy = "isReferencedBy";
        public const string IsReplacedBy = "isReplacedBy";
        public const string IsRequiredBy = "isRequiredBy";
        public const string Issued = "issued";
        public const string IsVersionOf = "isVersionOf";
        public const string Italic = "italic";
        public const string Item = "item";
        public const string Label = "label"; 
        public const string Language = "language";
        public const string Legend = "legend";
        public const string License = "license";
        public const string LineThickness = "lineThickness";
        public const string Link = "link";
        public const string List = "list";
        public const string Location = "location";
        public const string Logic = "logic";
        public const string Magnetometer = "magnetometer";
        public const string MarginBottom = "marginBottom";
        public const string MarginLeft = "marginLeft";
        public const string MarginRight = "marginRight";
        public const string MarginTop = "marginTop";
        public const string Math = "math";
        public const string Mediator = "mediator";
        public const string Medium = "medium";
        public const string Memory = "memory";
        public const string MetaData = "metadata";
        public const string Modified = "modified";
        public const string MultiSelectList = "multiSelectList";
        public const string Multiplexer = "mux";
        /// <summary>
        /// NoParent holds "none", so IsTag("none") is true even though no field is named None.
        /// </summary>
        public const string NoParent = "none";
        public const string Numbering = "numbering";
        /// <summary>
        /// The on-prefixed constants from here to OnZoom are ordinary string constants. They are
        /// case-sensitive like the rest, so "onclick" does not match OnClick's "onClick".
        /// </summary>
        public const string OnActivePageChanged = "onActivePageChanged";
        public const string OnClick = "onClick";
        public const string OnConnected = "onConnected";
        public const string OnDerivatives = "onDerivatives";
        public const string OnDisconnected = "onDisconnected";
        public const string OnDocumentOpened = "onDocumentOpened";
        public const string OnDuration = "onDuration";
        public const string OnError = "onError";
        public const string OnImageSourceChanged = "onImageSourceChanged";
        public const string OnOutputs = "onOutputs";
        public const string OnPan = "onPan";
        public const string OnPlaceholderTextChanged = "onPlaceholderTextChanged";
        public const string OnReceive = "onReceive";
        public const string OnStateChanged = "onStateChanged";
        public const string OnTap = "onTap";
        public const string OnTextChanged = "onTextChanged";
        public const string OnUpdate = "onUpdate";
        public const string OnValueChanged = "onValueChanged";
        public const string OnZoom = "onZoom";
        public const string Option = "option";
        public const string Output = "output";
        public const string P = "p";
        public const string PageBreak = "pageBreak";
        public const string Paragraph = "paragraph";
        public const string Parallel = "parallel";
        public const string Pattern = "pattern";
        public const string Placeholder = "placeholder";
        public const string Plot = "plot";
        public const string Probe = "probe";
        public const string Product = "product";
        public const string Provenance = "provenance";
        public const string Publisher = "publisher";
        public const string Ramp = "ramp";
        public const string References = "references";
        public const string Relation = "relation";
        public const string Replaces = "replaces";
        public const string Requires = "requires";
        public const string Rights = "rights";
        public const string RightsHolder = "rightsHolder";
        public const string Row = "row";
        public const string Saturation = "saturation";
        public const string Sawtooth = "sawtooth";
        public const string Script = "script";
        public const string Section = "section";
        /// <summary>
        /// Section and SectionNoTitle are distinct values. IsTag needs the whole string, so
        /// "section" matches only Section.
        /// </summary>
        public const string SectionNoTitle = "sectionNoTitle";
        public const string Selector = "selector";
        public const string Series = "series";
        public const string Signal = "signal";
        public const string SignalGenerator = "signalGenerator";
        public const string Simulation = "simulation";
        public const string Sine = "sine";
        public const string Slider = "slider";
        public const string Solver = "solver";
        public const string Source = "source";
        public const string Spatial = "spatial";
        public const string Square = "square";
        public const string Stack = "stack";
        public const string StateSpace = "stateSpace";
        public const string Step = "step";
        public const string Stream = "stream";
        public const string Style = "style";
        public const string Sub = "sub";
        public const string Subject = "subject";
        public const string Subscript = "subscript";
        public const string Subtitle = "subtitle";
        public const string Subtract = "subtract";
        public const string Sum = "sum";
        public const string Sup = "sup";
        public const string Superscript = "superscript";
        public const string Switch = "switch";
        public const string System = "system";
        /// <summary>
        /// Like CrossReference, SystemReference and TextureCoordinates store shortened values,
        /// "systemRef" and "textureCoords".
        /// </summary>
        public const string SystemReference = "systemRef";
        public const string Table = "table";
        public const string Temporal = "temporal";
        public const string TextAlignment = "textAlignment";
        public const string TextField = "textField";
        public const string TextInput = "textInput";
        public const string Texture = "texture";
        public const string TextureCoordinates = "textureCoords";
        public const string Theme = "theme";
        public const string TimePlot = "timePlot";
        public const string Title = "title";
        public const string Toggle = "toggle";
        public const string TransferFunction = "transferFunction";
        public const string Transform = "transform";
        public const string Triangle = "triangle";
        public const string Type = "type";
        public const string U = "u";
        public const string Underline = "underline";
        public const string Using = "using";
        public const string Valid = "valid";
        public const string Version = "version";
        public const string VerticalAlignment = "verticalAlignment";
        public const string Video = "video";
        public const string Visibility = "visibility";
        public const string Web = "web";
        public const string WidthPercentage = "widthPercentage";
        public const string Wire = "wire";
        public const string XYPlot = "xyPlot";

        /// <summary>
        /// Returns true when name equals the value of any const field of this class. It scans every
        /// field on each call, so its cost grows with the number of constants. A null name throws a
        /// NullReferenceException because Equals is called on it.
        /// </summary>
        public static bool IsTag(string name)
        {
            // GetRuntimeFields returns the type's fields, the constants included. Field order does
            // not matter, because the loop stops at the first match.
            foreach (FieldInfo fi in typeof(QParserTags).GetRuntimeFields())
            {
                // string.Equals(object) is true only for a string with the same characters,
                // compared ordinally and case-sensitively. The Literal flag limits matches to
                // const fields, so a static readonly field with a matching value would not count.
                // GetValue still runs on each field before the flag is tested.
                if (name.Equals(fi.GetValue(null)) && (fi.Attributes & FieldAttributes.Literal) != 0)
                {
                    return true;
                }
            }
            // Reached when no constant's value matches; for example, IsTag("Bold") is false
            // because the stored value is "bold".
            return false;
        }
    }
}

/*
 * Converts an XML document, read from a stream, a URI string, a Uri or a TextReader, into a
 * QDocumentRoot model tree. Each public Parse call builds a fresh nested DocumentParser, so no
 * parse state carries over between calls, and the outer class keeps only the resolver and script
 * factory. The nested parser keeps the XML reader position, the current parentModel, a pre-filled
 * name table and a skip flag that its element handlers share. Its helpers turn attribute and
 * element text into GUIDs, vectors, matrices, colors, dates, versions and URIs. On bad input they
 * report through IssueError and return a default, so parsing goes on after an error. ParseChildren
 * drives the element loop and hands each child to a callback, while ParseTitle and the metadata
 * parsers attach new models to whatever parentModel is current, so that field must be set first.
 */
using System;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Xml;
using MathNet.Numerics.LinearAlgebra;
using Cyvator.qdex.Core.Models;
using Cyvator.qdex.Core.Numerics;
using Cyvator.qdex.Core.Scripting;
using Cyvator.qdex.Core.Style;
using Cyvator.qdex.Core.Utilities;

namespace Cyvator.qdex.Core.Parser
{
    public partial class QDocumentParser : IQParser
    {
        /// <summary>
        /// Stores the two collaborators that every later Parse call passes on to a new
        /// DocumentParser; neither is checked for null here.
        /// </summary>
        public QDocumentParser(IQUriResolver resolver, IQScriptFactory scriptFactory)
        {
            this.resolver = resolver;
            this.scriptFactory = scriptFactory;
        }
        
        /// <summary>
        /// Creates a new parser for each call, so paginator and validation callback apply to this
        /// parse only and parsers are never reused.
        /// </summary>
        public QDocumentRoot Parse(Stream stream, IQPaginator paginator, QValidationEventHandler validationCallback = null)
        {
            DocumentParser parser = new DocumentParser(resolver, scriptFactory, paginator, validationCallback);
            return parser.Parse(stream);
        }

        /// <summary>
        /// Same as the overload above, but passes a null paginator to the parser.
        /// </summary>
        public QDocumentRoot Parse(Stream stream, QValidationEventHandler validationCallback = null)
        {
            DocumentParser parser = new DocumentParser(resolver, scriptFactory, null, validationCallback);
            return parser.Parse(stream);
        }

        /// <summary>
        /// Hands the URI string to the nested parser, which resolves and opens it through the
        /// resolver given to the constructor.
        /// </summary>
        public QDocumentRoot Parse(string uri, IQPaginator paginator = null, QValidationEventHandler validationCallback = null)
        {
            DocumentParser parser = new DocumentParser(resolver, scriptFactory, paginator, validationCallback);
            return parser.Parse(uri);
        }

        /// <summary>
        /// Turns the Uri into its string form and follows the string overload's path.
        /// </summary>
        public QDocumentRoot Parse(Uri uri, IQPaginator paginator = null, QValidationEventHandler validationCallback = null)
        {
            DocumentParser parser = new DocumentParser(resolver, scriptFactory, paginator, validationCallback);
            return parser.Parse(uri.ToString());
        }

        /// <summary>
        /// Same as the Uri overload above with a null paginator.
        /// </summary>
        public QDocumentRoot Parse(Uri uri, QValidationEventHandler validationCallback = null)
        {
            DocumentParser parser = new DocumentParser(resolver, scriptFactory, null, validationCallback);
            return parser.Parse(uri.ToString());
        }

        /// <summary>
        /// The optional uri is passed on with the reader, since a TextReader has no location of its
        /// own.
        /// </summary>
        public QDocumentRoot Parse(TextReader textReader, IQPaginator paginator = null, QValidationEventHandler validationCallback = null, string uri = null)
        {
            DocumentParser parser = new DocumentParser(resolver, scriptFactory, paginator, validationCallback);
            return parser.Parse(textReader, uri);
        }

        /// <summary>
        /// Reads the stream node by node and discards every node without building a model, so only
        /// the XmlReader's own well-formedness checks apply and any XmlException from Read escapes
        /// to the caller.
        /// </summary>
        public void ParseTest(Stream stream)
        {
            using (XmlReader reader = XmlReader.Create(stream))
            {
                // The do-while runs its empty body once before the first Read, then loops until
                // Read returns false at end of input.
                do
                {

                } while (reader.Read());
            }
        }

        private partial class DocumentParser : QDocumentParserBase
        {
            /// <summary>
            /// Sets up all per-parse state: the document root, empty reference, line map and code
            /// collections, the included-file list and the name table; the paginator may be null
            /// when a Parse overload without one is used.
            /// </summary>
            public DocumentParser(IQUriResolver resolver, IQScriptFactory scriptFactory, IQPaginator paginator, QValidationEventHandler validationCallback = null)
                : base(validationCallback)
            {
                // The root gets its script object from the factory here, so each parse owns a
                // separate script instance.
                root = new QDocumentRoot(scriptFactory.CreateScript());
                references = new System.Collections.Generic.List<QParserReference>();
                lineMaps = new System.Collections.Generic.List<QScriptLineMap>();
                codeBuilder = new StringBuilder();

                // The list is created with one entry, so it is never empty once construction
                // finishes.
                includedFiles = new System.Collections.Generic.List<string>(1);
                includedFiles.Add("none");

                this.paginator = paginator;
                this.resolver = resolver;

                // Must run last in the constructor; it replaces nameTable with a new filled
                // instance.
                InitializeNameTable();
            }

            /// <summary>
            /// Builds a NameTable holding the mixed-content names, the element names below and the
            /// property names after the existing comment; NameTable.Add atomizes each string, so
            /// later lookups of equal text return the same instance and allow reference comparison.
            /// </summary>
            private void InitializeNameTable()
            {
                nameTable = new NameTable();

                // Mixed-content names are added first from a shared helper; adding an already
                // present name again returns the existing atom and does no harm.
                AddMixedContentNames(nameTable);

                nameTable.Add("accelerometer");
                nameTable.Add("axis");
                nameTable.Add("break");
                nameTable.Add("button");
                nameTable.Add("client");
                nameTable.Add("choice");
                nameTable.Add("choiceList");
                nameTable.Add("clock");
                nameTable.Add("colors");
                nameTable.Add("column");
                nameTable.Add("compare");
                nameTable.Add("constant");
                nameTable.Add("content");
                nameTable.Add("counter");
                nameTable.Add("data");
                nameTable.Add("demux");
                nameTable.Add("derivative");
                nameTable.Add("divide");
                nameTable.Add("document");
                nameTable.Add("drawing");
                nameTable.Add("equation");
                nameTable.Add("feedback");
                nameTable.Add("figure");
                nameTable.Add("footer");
                nameTable.Add("fragment");
                nameTable.Add("gain");
                nameTable.Add("gyroscope");
                nameTable.Add("head");
                nameTable.Add("header");
                nameTable.Add("include");
                nameTable.Add("increment");
                nameTable.Add("input");
                nameTable.Add("integrator");
                nameTable.Add("item");
                nameTable.Add("label");
                nameTable.Add("legend");
                nameTable.Add("list");
                nameTable.Add("location");
                nameTable.Add("logic");
                nameTable.Add("magnetometer");
                nameTable.Add("math");
                nameTable.Add("memory");
                nameTable.Add("metadata");
                nameTable.Add("mux");
                nameTable.Add("multiSelectList");
                nameTable.Add("numbering");
                nameTable.Add("onActivePageChanged");
                nameTable.Add("onClick");
                nameTable.Add("onConnected");
                nameTable.Add("onDerivatives");
                nameTable.Add("onDisconnected");
                nameTable.Add("onDocumentOpened");
                nameTable.Add("onDuration");
                nameTable.Add("onError");
                nameTable.Add("onOutputs");
                nameTable.Add("onPan");
                nameTable.Add("onReceive");
                nameTable.Add("onTap");
                nameTable.Add("onTextChanged");
                nameTable.Add("onStateChanged");
                nameTable.Add("onUpdate");
                nameTable.Add("onValueChanged");
                nameTable.Add("onZoom");
                nameTable.Add("option");
                nameTable.Add("output");
                nameTable.Add("p");
                nameTable.Add("pageBreak");
                nameTable.Add("paragraph");
                nameTable.Add("parallel");
                nameTable.Add("placeholder");
                nameTable.Add("plot");
                nameTable.Add("probe");
                nameTable.Add("product");
                nameTable.Add("ramp");
                nameTable.Add("row");
                nameTable.Add("saturation");
                nameTable.Add("sawtooth");
                nameTable.Add("script");
                nameTable.Add("section");
                nameTable.Add("sectionNoTitle");
                nameTable.Add("selector");
                nameTable.Add("series");
                nameTable.Add("signal");
                nameTable.Add("signalGenerator");
                nameTable.Add("simulation");
                nameTable.Add("sine");
                nameTable.Add("slider");
                nameTable.Add("solver");
                nameTable.Add("square");
                nameTable.Add("stack");
                nameTable.Add("stateSpace");
                nameTable.Add("step");
                nameTable.Add("stream");
                nameTable.Add("subtitle");
                nameTable.Add("subtract");
                nameTable.Add("sum");
                nameTable.Add("switch");
                nameTable.Add("system");
                nameTable.Add("systemRef");
                nameTable.Add("table");
                nameTable.Add("textInput");
                nameTable.Add("textField");
                nameTable.Add("texture");
                nameTable.Add("textureCoords");
                nameTable.Add("theme");
                nameTable.Add("timePlot");
                nameTable.Add("title");
                nameTable.Add("toggle");
                nameTable.Add("transferFunction");
                nameTable.Add("transform");
                nameTable.Add("triangle");
                nameTable.Add("using");
                nameTable.Add("video");
                nameTable.Add("web");
                nameTable.Add("wire");
                nameTable.Add("xyPlot");

                // DC properties

                nameTable.Add("abstract");
                nameTable.Add("accessRights");
                nameTable.Add("accrualMethod");
                nameTable.Add("accrualPeriodicity");
                nameTable.Add("accrualPolicy");
                nameTable.Add("alternative");
                nameTable.Add("audience");
                nameTable.Add("available");
                nameTable.Add("bibliographicCitation");
                nameTable.Add("conformsTo");
                nameTable.Add("contributor");
                nameTable.Add("coverage");
                nameTable.Add("coverImage");
                nameTable.Add("created");
                nameTable.Add("creator");
                nameTable.Add("date");
                nameTable.Add("dateAccepted");
                nameTable.Add("dateCopyrighted");
                nameTable.Add("dateSubmitted");
                nameTable.Add("description");
                nameTable.Add("educationLevel");
                nameTable.Add("extent"); 
                nameTable.Add("format");
                nameTable.Add("hasFormat");
                nameTable.Add("hasPart");
                nameTable.Add("hasVersion");
                nameTable.Add("identifier");
                nameTable.Add("instructionalMethod");
                nameTable.Add("isFormatOf");
                nameTable.Add("isPartOf");
                nameTable.Add("isReferencedBy");
                nameTable.Add("isReplacedBy");
                nameTable.Add("isRequiredBy");
                nameTable.Add("issued");
                nameTable.Add("isVersionOf");
                nameTable.Add("language");
                nameTable.Add("license");
                nameTable.Add("mediator");
                nameTable.Add("medium");
                nameTable.Add("modified");
                nameTable.Add("provenance");
                nameTable.Add("publisher");
                nameTable.Add("references");
                nameTable.Add("relation");
                nameTable.Add("replaces");
                nameTable.Add("requires");
                nameTable.Add("rights");
                nameTable.Add("rightsHolder");
                nameTable.Add("source");
                nameTable.Add("spatial");
                nameTable.Add("subject");
                nameTable.Add("temporal");
                nameTable.Add("type");
                nameTable.Add("valid");
                nameTable.Add("version");
            }

            /// <summary>
            /// Converts an id attribute into a Guid through QUriUtilities; if that fails, an error
            /// is reported and a freshly generated Guid is used, so the model still gets a unique
            /// ID and parsing continues.
            /// </summary>
            private Guid ValidateGuid(string id)
            {
                if (!QUriUtilities.TryIdToGuid(id, out Guid guid))
                {
                    IssueError(new QParserException(GetContext(), string.Format(CoreResources.InvalidIdentifierAttribute, id)));
                    guid = Guid.NewGuid();
                }
                return guid;
            }

            /// <summary>
            /// Builds a vector from delimited text; RemoveEmptyEntries means repeated separators
            /// make no empty elements, and each part is turned into a double by the caller's
            /// validate delegate, which also gets defaultValue to use on bad parts.
            /// </summary>
            private vector ValidateVector(string text, double defaultValue, Func<string, double, double> validate)
            {
                // Parse individual elements
                string[] parts = text.Split(matrixColumnSeparator, StringSplitOptions.RemoveEmptyEntries);
                // Text made only of separators or whitespace-free nothing gives zero parts; an
                // error is reported and a one-element vector holding defaultValue is returned in
                // its place.
                if (parts.Length < 1)
                {
                    // Matrix is empty
                    IssueError(new QParserException(GetContext(), CoreResources.ValueIsEmpty));
                    return new Cyvator.qdex.Core.Numerics.vector(Vector<double>.Build.Dense(1, defaultValue));
                }
                var vector = Vector<double>.Build.Dense(parts.Length);
                for (int i = 0; i < parts.Length; ++i)
                {
                    vector.At(i, validate(parts[i], defaultValue));
                }
                return new Cyvator.qdex.Core.Numerics.vector(vector);
            }

            /// <summary>
            /// Integer counterpart of ValidateVector: same splitting and empty handling, with each
            /// part going through ValidateInteger and defaultValue as its fallback.
            /// </summary>
            private int[] ValidateIntegerVector(string text, int defaultValue = 0)
            {
                // Parse individual elements
                string[] parts = text.Split(matrixColumnSeparator, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length < 1)
                {
                    // Matrix is empty
                    IssueError(new QParserException(GetContext(), CoreResources.ValueIsEmpty));
                    return new int[] { defaultValue };
                }
                int[] vector = new int[parts.Length];
                for (int i = 0; i < parts.Length; ++i)
                {
                    vector[i] = ValidateInteger(parts[i], defaultValue);
                }
                return vector;
            }

            /// <summary>
            /// Parses rows split on ';' and elements split on matrixColumnSeparator, with the first
            /// row fixing the column count; for example, if the first row has three entries, a
            /// second row with two gets defaultValue in its third column and a row with four loses
            /// its fourth entry.
            /// </summary>
            private matrix ValidateMatrix(string text, double defaultValue, Func<string, double, double> validate)
            {
                // Parse individual rows
                string[] rows = text.Split(';');

                int columns = -1;
                double[][] matrix = new double[rows.Length][];
                for (int row = 0; row < rows.Length; ++row)
                {
                    // Parse individual elements
                    string[] cols = rows[row].Split(matrixColumnSeparator, StringSplitOptions.RemoveEmptyEntries);

                    // columns is -1 until the first row sets it; after that it never changes, so
                    // every row array has that same length, which DenseOfRowArrays needs.
                    if (columns == -1)
                        columns = cols.Length;

                    matrix[row] = new double[columns];
                    int col;
                    // Copies only as many entries as both the fixed width and this row allow; the
                    // loop that follows fills any shortfall with defaultValue.
                    for (col = 0; col < Math.Min(columns, cols.Length); ++col)
                    {
                        matrix[row][col] = validate(cols[col], defaultValue);
                    }
                    for (; col < columns; ++col)
                    {
                        matrix[row][col] = defaultValue;
                    }
                }

                // columns is below one when the first row has no entries, for example empty text
                // or text starting with ';'; then an error is reported and a 1x1 matrix of
                // defaultValue is returned.
                if (rows.Length < 1 || columns < 1)
                {
                    // Matrix is empty
                    IssueError(new QParserException(GetContext(), CoreResources.ValueIsEmpty));
                    return Cyvator.qdex.Core.Numerics.matrix.dense(1, 1, defaultValue);
                }
                return new Cyvator.qdex.Core.Numerics.matrix(Matrix<double>.Build.DenseOfRowArrays(matrix));
            }

            /// <summary>
            /// Single-precision version of the matrix parser above with the same row, padding and
            /// empty rules, returning a matrixf.
            /// </summary>
            private matrixf ValidateMatrix(string text, float defaultValue, Func<string, float, float> validate)
            {
                // Parse individual rows
                string[] rows = text.Split(';');

                int columns = -1;
                var matrix = new float[rows.Length][];
                for (int row = 0; row < rows.Length; ++row)
                {
                    // Parse individual elements
                    string[] cols = rows[row].Split(matrixColumnSeparator, StringSplitOptions.RemoveEmptyEntries);

                    if (columns == -1)
                        columns = cols.Length;

                    matrix[row] = new float[columns];
                    int col;
                    for (col = 0; col < Math.Min(columns, cols.Length); ++col)
                    {
                        matrix[row][col] = validate(cols[col], defaultValue);
                    }
                    for (; col < columns; ++col)
                    {
                        matrix[row][col] = defaultValue;
                    }
                }

                if (rows.Length < 1 || columns < 1)
                {
                    // Matrix is empty
                    IssueError(new QParserException(GetContext(), CoreResources.ValueIsEmpty));
                    return matrixf.dense(1, 1, defaultValue);
                }
                return new matrixf(Matrix<float>.Build.DenseOfRowArrays(matrix));
            }

            /// <summary>
            /// Loads a float matrix from a CSV file found through the resolver; only names ending
            /// in .csv (any case) are read, and if the format is unsupported or the file cannot be
            /// opened, the returned matrix is 1x1 holding defaultValue.
            /// </summary>
            private matrixf ReadMatrix(string matrixUri, float defaultValue, Func<string, float, float> validate)
            {
                matrixf matrix = matrixf.dense(1, 1, defaultValue);
                try
                {
                    // Get absolute path of matrix
                    if (matrixUri.EndsWith(".csv", StringComparison.OrdinalIgnoreCase))
                    {
                        string matrixFileName = GetAbsoluteUri(matrixUri);
                        using (Stream fileStream = resolver.GetStream(matrixFileName))
                        {
                            QCsvParser csvParser = new QCsvParser(fileStream);
                            var rowList = new System.Collections.Generic.List<float[]>();
                            // Leading rows count as heading rows until the first row whose fields
                            // all pass CheckValidDouble; that row sets numCols and becomes the
                            // first data row.
                            bool inHeading = true;
                            int numCols = 0;
                            // The loop ends only when ReadFields returns an empty array; errors on
                            // a single line are reported inside the loop and reading goes on with
                            // the next line.
                            while (true)
                            {
                                try
                                {
                                    string[] words = csvParser.ReadFields();
                                    if (words.Length == 0)
                                        break;

                                    if (inHeading)
                                    {
                                        // i stops at the first field that is not a valid double,
                                        // so i equals words.Length only when every field parsed;
                                        // e.g. a heading row "t,x" stops at i=0 and stays a
                                        // heading, while "0,1.5" ends at i=2 and ends the heading.
                                        int i;
                                        for (i = 0; i < words.Length; ++i)
                                        {
                                            string word = words[i];
                                            if (!CheckValidDouble(word, 0.0, out double data))
                                                break;
                                        }
                                        inHeading = i < words.Length;
                                        if (!inHeading)
                                            numCols = words.Length;
                                    }

                                    if (!inHeading)
                                    {
                                        // Data rows whose width differs from numCols are reported
                                        // with their file line and column and left out of the
                                        // matrix, so all stored rows share one length.
                                        if (words.Length != numCols)
                                        {
                                            IssueError(new QParserException(new QSourceContext(matrixUri, csvParser.LineNumber, csvParser.Column), string.Format(CoreResources.InvalidColumnDimension_Expected_Actual, numCols, words.Length)));
                                            continue;
                                        }

                                        // Read Matrix
                                        var row = new float[numCols];
                                        for (int column = 0; column < numCols; column++)
                                        {
                                            row[column] = validate(words[column], defaultValue);
                                        }
                                        rowList.Add(row);
                                    }
                                }
                                catch (Exception e)
                                {
                                    // Reports a failure on a single line with the file's own
                                    // location rather than the XML context, then continues with
                                    // the next line.
                                    QSourceContext ctx = new QSourceContext(matrixUri, csvParser.LineNumber, csvParser.Column);
                                    IssueError(new QParserException(ctx, CoreResources.InvalidCsv + " " + e.Message, e));
                                }
                            }
                            // The matrix is built only after the whole file has been read; if no
                            // data row was accepted, the result comes from an empty row list.
                            matrix = new matrixf(MathNet.Numerics.LinearAlgebra.Matrix<float>.Build.DenseOfRowArrays(rowList));
                        }
                    }
                    else
                    {
                        IssueError(new QParserException(GetContext(), string.Format(CoreResources.UnrecognizedFileFormat_Extension, Path.GetExtension(matrixUri))));
                    }
                }
                catch (Exception e)
                {
                    // Failures to resolve or open the source are reported against the current XML
                    // position, and the 1x1 default matrix set at the start is returned.
                    IssueError(new QParserException(GetContext(), string.Format(CoreResources.CannotOpenDataSource_URI, matrixUri), e));
                }
                return matrix;
            }

            /// <summary>
            /// Splits on both ';' and space, dropping empty entries, and parses each entry with
            /// ValidateColor; for example "red; blue" gives two elements.
            /// </summary>
            private colors ValidateColors(string text, QColor defaultValue)
            {
                // Parse individual elements
                string[] elements = text.Split("; ".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                QColor[] colors = new QColor[elements.Length];
                for (int i = 0; i < elements.Length; ++i)
                {
                    colors[i] = ValidateColor(elements[i], defaultValue);
                }
                // This check runs after the loop, but when there are no elements the loop does
                // nothing, so an empty result is still replaced by one defaultValue color plus an
                // error.
                if (elements.Length < 1)
                {
                    // Matrix is empty
                    IssueError(new QParserException(GetContext(), CoreResources.ValueIsEmpty));
                    return Cyvator.qdex.Core.Numerics.colors.dense(1, defaultValue);
                }
                return new Cyvator.qdex.Core.Numerics.colors(colors);
            }

            /// <summary>
            /// Loads a color list from a CSV file with exactly one color per line; like ReadMatrix
            /// it accepts only .csv names, and on an unsupported format or open failure it returns
            /// a single defaultColor.
            /// </summary>
            private colors ReadColors(string colorUri, QColor defaultColor)
            {
                colors colors = colors.dense(1, defaultColor);
                try
                {
                    // Get absolute path of color
                    if (colorUri.EndsWith(".csv", StringComparison.OrdinalIgnoreCase))
                    {
                        string colorFileName = GetAbsoluteUri(colorUri);
                        using (Stream fileStream = resolver.GetStream(colorFileName))
                        {
                            QCsvParser csvParser = new QCsvParser(fileStream);
                            var outColors = new System.Collections.Generic.List<QColor>();
                            while (true)
                            {
                                try
                                {
                                    string[] words = csvParser.ReadFields();
                                    if (words.Length == 0)
                                        break;

                                    // color starts as defaultColor, so a line that fails, or has
                                    // the wrong field count, still adds one entry and the list
                                    // stays aligned with the file's lines.
                                    QColor color = defaultColor;
                                    if (words.Length == 1)
                                    {
                                        if (!ValidateColor(words[0], defaultColor, out color))
                                        {
                                            IssueError(new QParserException(new QSourceContext(colorUri, csvParser.LineNumber, csvParser.Column), string.Format(CoreResources.InvalidColorValue, colors)));
                                        }
                                    }
                                    else
                                    {
                                        // Lines with more than one field are reported with their
                                        // file position and stored as defaultColor.
                                        IssueError(new QParserException(new QSourceContext(colorUri, csvParser.LineNumber, csvParser.Column), string.Format(CoreResources.InvalidColumnDimension_Expected_Actual, 1, words.Length)));
                                    }
                                    outColors.Add(color);
                                }
                                catch (Exception e)
                                {
                                    QSourceContext ctx = new QSourceContext(colorUri, csvParser.LineNumber, csvParser.Column);
                                    IssueError(new QParserException(ctx, CoreResources.InvalidCsv + " " + e.Message, e));
                                }
                            }
                            colors = new colors(outColors.ToArray());
                        }
                    }
                    else
                    {
                        IssueError(new QParserException(GetContext(), string.Format(CoreResources.UnrecognizedFileFormat_Extension, Path.GetExtension(colorUri))));
                    }
                }
                catch (Exception e)
                {
                    IssueError(new QParserException(GetContext(), string.Format(CoreResources.CannotOpenDataSource_URI, colorUri), e));
                }
                return colors;
            }

            /// <summary>
            /// Applies the id, name and style attributes of the current element to a model; the ID
            /// is always set, from the id attribute or as a new Guid, while name and style apply
            /// only when present.
            /// </summary>
            private void ParseStandardAttributes(QModel model)
            {
                string idString = reader.GetAttribute("id");
                if (idString != null)
                {
                    model.ID = ValidateGuid(idString);
                }
                else
                {
                    model.ID = Guid.NewGuid();
                }

                string name = reader.GetAttribute("name");
                if (name != null)
                {
                    // Only the value returned by ValidateName is stored, so what counts as a valid
                    // name is decided there.
                    model.Name = ValidateName(name);
                }

                string style = reader.GetAttribute("style");
                if (style != null)
                {
                    // Add styles from the style attribute (which could be a space-separated list)
                    string[] styles = style.Split(new[] { ' ' });
                    // Each style name that passes ValidateName becomes a style key linked to the
                    // model, in attribute order; names that fail are dropped without adding a link
                    // here.
                    foreach (string styleElement in styles)
                    {
                        if (ValidateName(styleElement) != null)
                        {
                            QStyleKey styleKey = CreateStyleKey(styleElement);
                            model.Style.AddLinkToStyles(styleKey);
                        }
                    }
                }
            }

            /// <summary>
            /// Reads the current element's children until endTag, passing each child element to
            /// parseChild; parentModel points to model during the loop and is restored in finally,
            /// so nested calls return their callers' parent.
            /// </summary>
            private void ParseChildren(IQModel model, string endTag, Func<string, string, bool> parseChild)
            {
                // A self-closing element has no children and no end tag, so the reader is left
                // alone.
                if (!reader.IsEmptyElement)
                {
                    var saveParent = parentModel;
                    try
                    {
                        parentModel = model;

                        // Remembers the depth at the start so that a mismatched end tag ends the
                        // loop only once the reader is back at or above this element's level.
                        int devProjectDepth = reader.Depth;
                        bool finished = false;
                        // When skip is set, a child handler has already moved the reader onto the
                        // next node, so that node is handled without calling Read; skip is cleared
                        // before each node.
                        while (!finished && (skip || reader.Read()))
                        {
                            string tagName = reader.LocalName;
                            skip = false;
                            switch (reader.NodeType)
                            {
                                case XmlNodeType.Element:
                                    // A false result from parseChild means the element is not
                                    // allowed here: names known to QParserTags are reported as not
                                    // allowed and others as unrecognized, and in both cases
                                    // reader.Skip moves past the whole element.
                                    if (!parseChild(tagName, endTag))
                                    {
                                        // Error!
                                        if (QParserTags.IsTag(tagName))
                                        {
                                            IssueError(new QParserException(GetContext(), string.Format(CoreResources.ElementNotAllowed, tagName)));
                                            reader.Skip();
                                        }
                                        else
                                        {
                                            IssueError(new QParserException(GetContext(), string.Format(CoreResources.UnrecognizedElementInDocument, tagName)));
                                            reader.Skip();
                                        }
                                    }
                                    break;
                                case XmlNodeType.EndElement:
                                    // Only the expected end tag finishes normally; any other end
                                    // tag is reported as the element not being closed.
                                    if (tagName == endTag)
                                    {
                                        finished = true;
                                    }
                                    else
                                    {
                                        IssueError(new QParserException(GetContext(), string.Format(CoreResources.ElementNotClosed, endTag)));
                                        if (reader.Depth <= devProjectDepth)
                                            finished = true;
                                    }
                                    break;
                            }
                        }
                    }
                    catch (XmlException e)
                    {
                        // Malformed XML stops the loop and is reported instead of being thrown, so
                        // the caller carries on with whatever children were read.
                        IssueError(new QParserException(GetContext(), CoreResources.InvalidXML + " " + e.Message, e));
                    }
                    finally
                    {
                        parentModel = saveParent;
                    }
                }
            }

            /// <summary>
            /// Tells the paginator an element starts only when its parent is a section; the
            /// returned flag tells the caller whether it must later call EndSectionElement.
            /// </summary>
            private bool NotifyPaginatorOfSectionElement(IQModel element, IQModel parent)
            {
                if (parent is IQModelSection)
                {
                    paginator.StartSectionElement(element);
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Creates a single-line text model as the title of the current parentModel, which must
            /// be a group that also implements IQModelTitle, since both casts fail otherwise.
            /// </summary>
            private void ParseTitle(bool notifyPaginator = true)
            {
                IQModelGroup parent = (IQModelGroup)parentModel;

                QModelText title = new QModelText(parent, documentUri, uri);
                ((IQModelTitle)parent).Title = title;
                title.IsMultiline = false;
                QModelSection parentSection = parent as QModelSection;
                if (parentSection != null)
                {
                    title.Style.AddLinkToStyles(QStyleKey.SectionHeadings);
                    // Section levels up to six each get their own heading style, at offset level
                    // minus one from SectionLevel1Headings; e.g. level 3 links
                    // SectionLevel1Headings + 2, and deeper levels keep only the general
                    // SectionHeadings style.
                    if (parentSection.Level <= NumPredefinedSectionLevelStyles)
                        title.Style.AddLinkToStyles((QStyleKey)((uint)QStyleKey.SectionLevel1Headings + parentSection.Level - 1));
                }
                else if (parent is QModelFigure)
                {
                    title.Style.AddLinkToStyles(QStyleKey.FigureCaptions);
                }
                ParseStandardAttributes(title);
                // notifyPaginator is overwritten with the result of the start call, so
                // EndSectionElement at the end runs only when a matching StartSectionElement ran.
                if (notifyPaginator)
                    notifyPaginator = NotifyPaginatorOfSectionElement(title, parent);

                // The context is taken before the content is read, so errors from SetModelText
                // point at the title's start.
                QSourceContext ctx = GetContext();
                var oldParent = parentModel;
                try
                {
                    // While mixed content is read, the title is the parent, so anything created
                    // inside it attaches to the title; finally puts the old parent back even if
                    // parsing throws.
                    parentModel = title;
                    var formattedText = ParseMixedContent(out System.Collections.Generic.List<QFormattedDynamicSpan> formattedSpans, false);
                    SetModelText(ctx, title, formattedText, formattedSpans);
                }
                finally
                {
                    parentModel = oldParent;
                }
                if (notifyPaginator)
                    paginator.EndSectionElement(title);
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            private IQModelText ParseMetadataParagraph()
            {
                // Metadata paragraphs go through the normal paragraph parser with the Paragraphs
                // style key.
                return ParseParagraph(true, QStyleKey.Paragraphs);
            }

            private DateTime ValidateDateTime(string valueString, DateTime defaultValue)
            {
                // new DateTimeFormatInfo() gives culture-independent parsing; AssumeUniversal with
                // AdjustToUniversal reads text without an offset as UTC and returns UTC, and
                // leading, trailing and inner whitespace is allowed.
                if (DateTime.TryParse(valueString, new DateTimeFormatInfo(), DateTimeStyles.AdjustToUniversal | DateTimeStyles.AllowInnerWhite | DateTimeStyles.AllowLeadingWhite | DateTimeStyles.AllowTrailingWhite | DateTimeStyles.AssumeUniversal, out DateTime result))
                {
                    return result;
                }

                IssueError(new QParserException(GetContext(), string.Format(CoreResources.InvalidDateTimeValue_Value, valueString)));
                return defaultValue;
            }

            /// <summary>
            /// Reads the element's text as a date, adds a date model to the current group parent
            /// and returns the parsed value; bad text gives an error and the current UTC time.
            /// </summary>
            private DateTime ParseMetadataDate()
            {
                IQModelGroup parent = (IQModelGroup)parentModel;

                QModelDateTime date = new QModelDateTime(parentModel);
                ParseStandardAttributes(date);

                QSourceContext ctx;
                var valueString = ReadElementContentAsString(out ctx);
                date.Value = ValidateDateTime(valueString, DateTime.UtcNow);

                parent.AddChild(date);
                // Only named models are registered with AddVariable; unnamed ones are still added
                // as children.
                if (!string.IsNullOrWhiteSpace(date.Name))
                {
                    AddVariable(GetContext(), date.ID, date.Name, date);
                }
                // Set after the element content has been consumed, so ParseChildren handles the
                // reader's current node instead of reading past it.
                skip = true;

                return date.Value;
            }

            /// <summary>
            /// Reads a start date and an optional end date separated by a single space; a missing
            /// end date leaves EndingDate as the model set it, and any parts after the second are
            /// ignored.
            /// </summary>
            private QDateRange ParseMetadataDateRange()
            {
                IQModelGroup parent = (IQModelGroup)parentModel;

                QModelDateTimeRange dateRange = new QModelDateTimeRange(parentModel);
                ParseStandardAttributes(dateRange);

                QSourceContext ctx;
                var text = ReadElementContentAsString(out ctx);
                // Splitting on one space means two spaces in a row produce an empty second part,
                // which then fails date parsing and falls back to the current UTC time.
                var parts = text.Split(' ');
                if (parts != null)
                {
                    if (parts.Length > 0)
                    {
                        dateRange.Range.StartingDate = ValidateDateTime(parts[0], DateTime.UtcNow);
                    }
                    if (parts.Length > 1)
                    {
                        dateRange.Range.EndingDate = ValidateDateTime(parts[1], DateTime.UtcNow);
                    }
                }

                parent.AddChild(dateRange);
                if (!string.IsNullOrWhiteSpace(dateRange.Name))
                {
                    AddVariable(GetContext(), dateRange.ID, dateRange.Name, dateRange);
                }
                skip = true;

                return dateRange.Range;
            }

            /// <summary>
            /// Stores the element's text without checking it and registers the model by name when
            /// one is given; skip is set for the same reason as in ParseMetadataDate.
            /// </summary>
            private string ParseMetadataSimpleText()
            {
                IQModelGroup parent = (IQModelGroup)parentModel;

                QModelSimpleText simpleText = new QModelSimpleText(parentModel);
                ParseStandardAttributes(simpleText);

                QSourceContext ctx;
                simpleText.Text = ReadElementContentAsString(out ctx);

                parent.AddChild(simpleText);
                if (!string.IsNullOrWhiteSpace(simpleText.Name))
                {
                    AddVariable(GetContext(), simpleText.ID, simpleText.Name, simpleText);
                }
                skip = true;

                return simpleText.Text;
            }

            /// <summary>
            /// Uses Version.TryParse, so text needs two to four numeric components such as "2.1";
            /// anything else gives an error and defaultValue.
            /// </summary>
            private Version ValidateVersion(string valueString, Version defaultValue)
            {
                if (Version.TryParse(valueString, out Version result))
                {
                    return result;
                }
                IssueError(new QParserException(GetContext(), string.Format(CoreResources.InvalidVersionValue_Value, valueString)));
                return defaultValue;
            }

            /// <summary>
            /// Parses a version element, falling back to 1.0 on bad text, attaches it to the
            /// current group and returns the value.
            /// </summary>
            private Version ParseMetadataVersion()
            {
                IQModelGroup parent = (IQModelGroup)parentModel;

                QModelVersion version = new QModelVersion(parentModel);
                ParseStandardAttributes(version);

                QSourceContext ctx;
                var valueString = ReadElementContentAsString(out ctx);
                version.Version = ValidateVersion(valueString, new Version(1, 0));

                parent.AddChild(version);
                if (!string.IsNullOrWhiteSpace(version.Name))
                {
                    AddVariable(GetContext(), version.ID, version.Name, version);
                }
                skip = true;

                return version.Version;
            }

            /// <summary>
            /// Accepts only well-formed absolute URIs; relative references such as "docs/a.html"
            /// are reported and replaced by defaultValue.
            /// </summary>
            private Uri ValidateUri(string valueString, Uri defaultValue)
            {
                if (Uri.IsWellFormedUriString(valueString, UriKind.Absolute))
                {
                    return new Uri(valueString);
                }
                IssueError(new QParserException(GetContext(), string.Format(CoreResources.InvalidUriValue_Value, valueString)));
                return defaultValue;
            }

            /// <summary>
            /// Parses a link element, falling back to cyvatorUri on an invalid value, then attaches
            /// and registers it like the other metadata parsers.
            /// </summary>
            private Uri ParseMetadataUri()
            {
                IQModelGroup parent = (IQModelGroup)parentModel;

                QModelLink uri = new QModelLink(parentModel);
                ParseStandardAttributes(uri);

                QSourceContext ctx;
                var valueString = ReadElementContentAsString(out ctx);
                uri.Link = ValidateUri(valueString, cyvatorUri);

                parent.AddChild(uri);
                if (!string.IsNullOrWhiteSpace(uri.Name))
                {
                    AddVariable(GetContext(), uri.ID, uri.Name, uri);
                }
                skip = true;

                return uri.Link;
            }

            private const int AbstractMinLength = 100;
            private const int AbstractMaxLength = 500;

            private const int NumPredefinedSeriesStyles = 6;
            /// <summary>
            /// ParseTitle uses this bound: section levels above it get no level-specific heading
            /// style.
            /// </summary>
            private const int NumPredefinedSectionLevelStyles = 6;

            private const string predefinedThemeNamespace = "core:";
            private const string predefinedThemePrefix = "resource://qdex.Core/Cyvator/qdex/Core/Parser/Resources/";
            private const string defaultTheme = "resource://qdex.Core/Cyvator/qdex/Core/Parser/Resources/default.xml";

            private const string counterSuffix = "$ctr";

            private int depth;
            private int parentScopes;

            /// <summary>
            /// Created once in the constructor with its own script and never replaced during a
            /// parse.
            /// </summary>
            private readonly QDocumentRoot root;

            private System.Collections.Generic.List<QParserReference> references;
            private System.Collections.Generic.List<QScriptLineMap> lineMaps;
            private StringBuilder codeBuilder;

            private System.Collections.Generic.List<string> includedFiles;

            /// <summary>
            /// Filled by InitializeNameTable when the parser is built.
            /// </summary>
            private XmlNameTable nameTable;

            /// <summary>
            /// May be null when a Parse overload without a paginator created this parser.
            /// </summary>
            private IQPaginator paginator;
            private IQUriResolver resolver;

            private QModelSolver solver;
        }

        /// <summary>
        /// Handed to every DocumentParser; the outer parser uses it only to build those instances.
        /// </summary>
        private IQScriptFactory scriptFactory;
        /// <summary>
        /// Shared with each DocumentParser, which resolves URIs and opens data streams through it.
        /// </summary>
        private IQUriResolver resolver;
    }
}

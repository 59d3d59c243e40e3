/*
 * Turns the metadata block, include files, tables, page breaks, script hooks and solver system
 * elements of a qdex XML document into model objects. Each Parse method reads the shared reader
 * field and works on the model held in parentModel. ParseChildren and ParseContainer pass child
 * element names to dispatch callbacks such as ParseMetadataChild, ParseTableChild and
 * ParseRowChild, which return false for names they do not handle. Most problems are reported
 * through IssueError with a source context, and parsing goes on. Includes swap the reader and uri
 * fields and put them back afterwards.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Xml;

using Cyvator.qdex.Core.Bindings;
using Cyvator.qdex.Core.Models;
using Cyvator.qdex.Core.Numerics;
using Cyvator.qdex.Core.Scripting;
using Cyvator.qdex.Core.Style;
using Cyvator.qdex.Core.Utilities;

namespace Cyvator.qdex.Core.Parser
{
    public partial class QDocumentParser : IQParser
    {
        private partial class DocumentParser : QDocumentParserBase
        {
            /// <summary>
            /// Dispatch callback for the children of the metadata element. It returns true when it
            /// handled the name and false otherwise. Single-valued fields are assigned, so a
            /// repeated element keeps only its last value. bibliographicCitation, contributor,
            /// isReferencedBy, isRequiredBy, isVersionOf, references, relation, replaces and
            /// requires are appended to collections, so every occurrence is kept.
            /// </summary>
            private bool ParseMetadataChild(string name, string endTag)
            {
                // parentModel must be the QModelMetadata that ParseMetaData pushed; any other
                // model makes this cast throw.
                var metadata = (QModelMetadata)parentModel;
                if (name == "title")
                {
                    // The title is not assigned in this method: ParseTitle is called for its side
                    // effects, and ParseMetaData later checks metadata.Title.
                    ParseTitle (true);
                }
                else if (name == "abstract")
                {
                    // Free-text fields from here to temporal are read as metadata paragraphs.
                    metadata.Abstract = ParseMetadataParagraph();
                }
                else if (name == "creator")
                {
                    metadata.Creator = ParseMetadataParagraph();
                }
                else if (name == "accessRights")
                {
                    metadata.AccessRights = ParseMetadataParagraph();
                }
                else if (name == "accrualMethod")
                {
                    metadata.AccrualMethod = ParseMetadataParagraph();
                }
                else if (name == "accrualPeriodicity")
                {
                    metadata.AccrualPeriodicity = ParseMetadataParagraph();
                }
                else if (name == "accrualPolicy")
                {
                    metadata.AccrualPolicy = ParseMetadataParagraph();
                }
                else if (name == "alternative")
                {
                    metadata.AlternativeTitle = ParseMetadataParagraph();
                }
                else if (name == "audience")
                {
                    metadata.Audience = ParseMetadataParagraph();
                }
                else if (name == "bibliographicCitation")
                {
                    // Citations are added to a list rather than replacing a single value.
                    metadata.BibliographicCitations.Add(ParseMetadataParagraph());
                }
                else if (name == "conformsTo")
                {
                    metadata.ConformsTo = ParseMetadataParagraph();
                }
                else if (name == "contributor")
                {
                    metadata.Contributors.Add(ParseMetadataParagraph());
                }
                else if (name == "description")
                {
                    metadata.Description = ParseMetadataParagraph();
                }
                else if (name == "educationLevel")
                {
                    metadata.EducationLevel = ParseMetadataParagraph();
                }
                else if (name == "instructionalMethod")
                {
                    metadata.InstructionalMethod = ParseMetadataParagraph();
                }
                else if (name == "license")
                {
                    metadata.License = ParseMetadataParagraph();
                }
                else if (name == "mediator")
                {
                    metadata.Mediator = ParseMetadataParagraph();
                }
                else if (name == "medium")
                {
                    metadata.Medium = ParseMetadataParagraph();
                }
                else if (name == "provenance")
                {
                    metadata.Provenance = ParseMetadataParagraph();
                }
                else if (name == "publisher")
                {
                    metadata.Publisher = ParseMetadataParagraph();
                }
                else if (name == "rights")
                {
                    metadata.Rights = ParseMetadataParagraph();
                }
                else if (name == "rightsHolder")
                {
                    metadata.RightsHolder = ParseMetadataParagraph();
                }
                else if (name == "spatial")
                {
                    metadata.Spatial = ParseMetadataParagraph();
                }
                else if (name == "subject")
                {
                    metadata.Subject = ParseMetadataParagraph();
                }
                else if (name == "temporal")
                {
                    metadata.Temporal = ParseMetadataParagraph();
                }
                else if (name == "coverImage")
                {
                    // The cover image reuses the general image parser instead of a metadata text
                    // reader.
                    metadata.CoverImage = ParseImage(false);
                }
                else if (name == "created")
                {
                    // The date fields from created to modified are all read by ParseMetadataDate.
                    metadata.Created = ParseMetadataDate();
                }
                else if (name == "date")
                {
                    metadata.Date = ParseMetadataDate();
                }
                else if (name == "dateAccepted")
                {
                    metadata.DateAccepted = ParseMetadataDate();
                }
                else if (name == "dateCopyrighted")
                {
                    metadata.DateCopyrighted = ParseMetadataDate();
                }
                else if (name == "dateSubmitted")
                {
                    metadata.DateSubmitted = ParseMetadataDate();
                }
                else if (name == "issued")
                {
                    metadata.Issued = ParseMetadataDate();
                }
                else if (name == "modified")
                {
                    metadata.Modified = ParseMetadataDate();
                }
                else if (name == "hasFormat")
                {
                    // URI-valued relations start here. The singular ones such as hasFormat and
                    // source overwrite their value, while the plural ones add to a collection.
                    metadata.HasFormat = ParseMetadataUri();
                }
                else if (name == "hasPart")
                {
                    metadata.HasPart = ParseMetadataUri();
                }
                else if (name == "hasVersion")
                {
                    metadata.HasVersion = ParseMetadataUri();
                }
                else if (name == "isFormatOf")
                {
                    metadata.IsFormatOf = ParseMetadataUri();
                }
                else if (name == "isPartOf")
                {
                    metadata.IsPartOf = ParseMetadataUri();
                }
                else if (name == "isReferencedBy")
                {
                    metadata.IsReferencedBy.Add(ParseMetadataUri());
                }
                else if (name == "isReplacedBy")
                {
                    metadata.IsReplacedBy = ParseMetadataUri();
                }
                else if (name == "isRequiredBy")
                {
                    metadata.IsRequiredBy.Add(ParseMetadataUri());
                }
                else if (name == "isVersionOf")
                {
                    metadata.IsVersionOf.Add(ParseMetadataUri());
                }
                else if (name == "references")
                {
                    metadata.References.Add(ParseMetadataUri());
                }
                else if (name == "relation")
                {
                    metadata.Relation.Add(ParseMetadataUri());
                }
                else if (name == "replaces")
                {
                    metadata.Replaces.Add(ParseMetadataUri());
                }
                else if (name == "requires")
                {
                    metadata.Requires.Add(ParseMetadataUri());
                }
                else if (name == "source")
                {
                    metadata.Source = ParseMetadataUri();
                }
                else if (name == "coverage")
                {
                    // Coverage, extent, format, identifier, language and type are kept as simple
                    // text, not as paragraphs.
                    metadata.Coverage = ParseMetadataSimpleText();
                }
                else if (name == "extent")
                {
                    metadata.Extent = ParseMetadataSimpleText();
                }
                else if (name == "format")
                {
                    metadata.Format = ParseMetadataSimpleText();
                }
                else if (name == "identifier")
                {
                    metadata.Identifier = ParseMetadataSimpleText();
                }
                else if (name == "language")
                {
                    metadata.Language = ParseMetadataSimpleText();
                }
                else if (name == "type")
                {
                    metadata.Type = ParseMetadataSimpleText();
                }
                else if (name == "available")
                {
                    // available and valid hold a date range rather than a single date.
                    metadata.Available = ParseMetadataDateRange();
                }
                else if (name == "valid")
                {
                    metadata.Valid = ParseMetadataDateRange();
                }
                else if (name == "version")
                {
                    metadata.Version = ParseMetadataVersion();
                }
                else
                {
                    // Unknown names are handed back to the caller by returning false.
                    return false;
                }
                return true;
            }
            /// <summary>
            /// Parses the metadata element under the document. It creates the QModelMetadata, reads
            /// its standard attributes and sets it as document.Metadata before any child is read.
            /// It then opens a scope, parses the children through ParseMetadataChild and reports
            /// each required element that never appeared.
            /// </summary>
            private void ParseMetaData()
            {
                var document = (QModelDocument)parentModel;
                var metadata = new QModelMetadata(document);
                ParseStandardAttributes(metadata);
                document.Metadata = metadata;
                var context = GetContext();
                // A named scope, registered with the metadata's ID and name, is pushed only when a
                // Name attribute is present; otherwise an anonymous scope is pushed.
                if (String.IsNullOrWhiteSpace(metadata.Name))
                {
                    PushScope(context);
                }
                else
                {
                    PushScope(context, metadata.ID, metadata.Name, metadata);
                }
                // The loop below pops as many scopes as parentScopes holds once the children are
                // parsed, starting from 1 for the scope pushed above. The outer value is saved
                // here and restored in the finally, even if parsing throws.
                var parentScopesBefore = this.parentScopes;
                this.parentScopes = 1;
                try
                {
                    try
                    {
                        // PushModel makes the metadata the parentModel seen by ParseMetadataChild.
                        // The finally makes the document current again even when child parsing
                        // throws.
                        PushModel(metadata);
                        ParseChildren(metadata, reader.LocalName, ParseMetadataChild);
                    }
                    finally
                    {
                        PopModel(document);
                    }
                    // The metadata joins the document's children only after its own children have
                    // been parsed. An exception skips both this step and the scope pops.
                    document.AddChild(metadata);
                    // The post-decrement test runs the body once per unit of the counter. With
                    // parentScopes at 1 it pops one scope and leaves the counter at -1, which the
                    // finally then overwrites.
                    while (this.parentScopes-- > 0)
                    {
                        PopScope(GetContext());
                    }
                }
                finally
                {
                    this.parentScopes = parentScopesBefore;
                }
                // Title, creator and abstract are required. Each missing one raises its own error,
                // using the context captured at the element's start.
                if (metadata.Title == null)
                {
                    IssueError(new QParserException(context, String.Format(CoreResources.MissingElement_Name, "title")));
                }
                if (metadata.Creator == null)
                {
                    IssueError(new QParserException(context, String.Format(CoreResources.MissingElement_Name, "creator")));
                }
                if (metadata.Abstract == null)
                {
                    IssueError(new QParserException(context, String.Format(CoreResources.MissingElement_Name, "abstract")));
                }
            }

            /// <summary>
            /// Parses an included file by making includeReader the current reader, then restores
            /// the caller's reader in the finally so the outer parse resumes where it stopped. When
            /// the shared skip flag is set, the current node is handled without calling Read first;
            /// the flag is cleared on every pass.
            /// </summary>
            void ParseIncludeFile(XmlReader includeReader)
            {
                var oldReader = reader;
                try
                {
                    reader = includeReader;
                    var done = false;
                    while (!done && (skip || reader.Read()))
                    {
                        var elementName = reader.LocalName;
                        skip= false;
                        switch (reader.NodeType)
                        {
                            case XmlNodeType.Element:
                                // The include root must be a fragment. At the document root its
                                // children are parsed as top-level document content; anywhere else
                                // they are parsed as section content, so one file can be included
                                // at either level.
                                if (elementName == "fragment")
                                {
                                    if (parentModel == root.Model)
                                    {
                                        ParseChildren(parentModel, "fragment", ParseDocumentChild);
                                    }
                                    else
                                    {
                                        ParseSectionContent("fragment");
                                    }
                                }
                                else
                                {
                                    // Any other root element is reported and ends the include.
                                    IssueError(new QParserException(GetContext(), String.Format(CoreResources.InvalidIncludeFileRoot, "fragment", elementName)));
                                    done = true;
                                }
                                break;
                            case XmlNodeType.EndElement:
                                // A stray end tag is reported. At depth 0 or 1 it also ends the
                                // include; at deeper levels reading continues.
                                IssueError(new QParserException(GetContext(), String.Format(CoreResources.InvalidEndOfElement, elementName)));
                                if (reader.Depth <= 1)
                                {
                                    done = true;
                                }
                                break;
                        }
                    }
                }
                catch (XmlException e)
                {
                    // Malformed XML ends the include with an error that carries the XmlException
                    // message. The outer document keeps parsing.
                    IssueError(new QParserException(GetContext(), CoreResources.InvalidXML + " " + e.Message, e));
                }
                finally
                {
                    reader = oldReader;
                }
            }

            /// <summary>
            /// Processing instructions and comments are dropped, so those nodes never reach the
            /// parse loops. The shared nameTable atomizes names from every reader, includes as
            /// well, into one table. closeInput decides whether disposing the reader also closes
            /// the stream; by default the stream stays open for the caller.
            /// </summary>
            XmlReader GetDocumentReader(Stream stream, bool closeInput = false)
            {
                var settings = new XmlReaderSettings();
                settings.IgnoreProcessingInstructions = true;
                settings.IgnoreComments = true;
                settings.CloseInput = closeInput;
                settings.NameTable = nameTable;
                return XmlReader.Create(stream, settings);
            }

            /// <summary>
            /// Opens the address through the resolver and passes true for closeInput, so disposing
            /// the returned reader also closes that stream. ParseInclude's using block relies on
            /// this.
            /// </summary>
            XmlReader GetDocumentReader(string docUri)
            {
                var stream = resolver.GetStream(docUri);
                return GetDocumentReader(stream, true);
            }

            /// <summary>
            /// Same settings as the stream overload, for text input.
            /// </summary>
            XmlReader GetDocumentReader(TextReader documentReader, bool closeInput = false)
            {
                var settings = new XmlReaderSettings();
                settings.IgnoreProcessingInstructions = true;
                settings.IgnoreComments = true;
                settings.CloseInput = closeInput;
                settings.NameTable = nameTable;
                return XmlReader.Create(documentReader, settings);
            }

            /// <summary>
            /// Handles an include element: resolves its src attribute, reads the file as a fragment
            /// and restores the previous uri afterwards. A missing or blank src is reported, and
            /// nothing is read.
            /// </summary>
            private void ParseInclude()
            {
                var attributeValue = reader.GetAttribute("src");
                if (String.IsNullOrWhiteSpace(attributeValue))
                {
                    IssueError(new QParserException(GetContext(), String.Format(CoreResources.InvalidSourceAttribute, attributeValue)));
                    return;
                }
                var oldUri = uri;
                // While the include is parsed, uri holds its absolute address; the finally puts
                // the old value back even on failure.
                uri = GetAbsoluteUri(attributeValue, false);
                try
                {
                    // includedFiles holds the includes that are currently open: an address is
                    // added before parsing and removed after. A file that includes itself,
                    // directly or through others, is therefore skipped silently. The same file can
                    // still be included again at a later sibling position. Example: A includes B
                    // and B includes B; the inner B is skipped.
                    if (!includedFiles.Contains(uri))
                    {
                        includedFiles.Add(uri);
                        using (var documentReader = GetDocumentReader(uri))
                        {
                            ParseIncludeFile(documentReader);
                        }
                        includedFiles.Remove(uri);
                    }
                }
                catch (QParserException)
                {
                    // Parser exceptions propagate unchanged.
                    throw;
                }
                catch (Exception e)
                {
                    // Any other exception, such as one thrown while opening the stream, is
                    // reported as an error, and parsing continues.
                    IssueError(new QParserException(GetContext(), e.Message, e));
                }
                finally
                {
                    uri = oldUri;
                }
            }

            /// <summary>
            /// Adds a page-break model to the current group and notifies the paginator through
            /// PageBreak. The element must be self-closing.
            /// </summary>
            private void ParsePageBreak()
            {
                var parent = (IQModelGroup)parentModel;
                var model = new QModelPageBreak(parent);
                parent.AddChild(model);
                paginator.PageBreak();
                ValidateSelfClosingElement();
            }

            /// <summary>
            /// Turns a column element into a cell of the current row. The cell links to the
            /// TableCells style, and in a header row also to TableHeaders; these links are added
            /// before the element's own attributes are read. Its content is parsed as block
            /// elements.
            /// </summary>
            private void ParseColumn()
            {
                var model = (IQModelTableRow)parentModel;
                var column = new QModelTableData(model);
                column.Style.AddLinkToStyles(QStyleKey.TableCells, false);
                if (model.IsHeaderRow)
                {
                    column.Style.AddLinkToStyles(QStyleKey.TableHeaders, false);
                }
                ParseStandardAttributes(column);
                // Script attributes on a cell are bound when the cell is parsed; see the handlers
                // further down.
                ParseOnDocumentOpenedAttribute();
                ParseOnActivePageChangedAttribute();
                var attributeValue = reader.GetAttribute("columnSpan");
                // columnSpan and rowSpan are set only when present, with 1 given to
                // ValidateInteger as the fallback.
                if (attributeValue != null)
                {
                    column.ColumnSpan = ValidateInteger(attributeValue, 1);
                }
                attributeValue = reader.GetAttribute("rowSpan");
                if (attributeValue != null)
                {
                    column.RowSpan = ValidateInteger(attributeValue, 1);
                }
                ParseContainer(model, column, ParseBlockElements, false);
            }

            /// <summary>
            /// Dispatch for row children: column elements become cells, and every other name goes
            /// to the standard child handler.
            /// </summary>
            private bool ParseRowChild(string name, string endTag)
            {
                if (name == "column")
                {
                    ParseColumn();
                }
                else
                {
                    return ParseStandardChild(name, endTag);
                }
                return true;
            }

            /// <summary>
            /// Parses a row or head element. Only the first child of the table may be a header; its
            /// kind sets HasHeaderRow. A head element found later is reported and parsed as an
            /// ordinary row. Ordinary rows alternate styles based on the rows already in the table,
            /// with any header left out through count.
            /// </summary>
            private void ParseRow(string endTag, bool isHeader)
            {
                var table = (IQModelGroup)parentModel;
                var model = (QModelTable)table;
                if (!model.Children.Any())
                {
                    model.HasHeaderRow = isHeader;
                }
                else if (isHeader)
                {
                    IssueError(new QParserException(GetContext(), CoreResources.TooManyHeaderRows));
                    isHeader = false;
                }
                // Example: a header plus two data rows gives Children.Count 3, and 3 - 1 = 2 is
                // even, so the new third data row links to OddTableRows. The next row gives 4 - 1
                // = 3 and links to EvenTableRows. Data rows are thus counted from 1 for the
                // odd/even names.
                var count = model.HasHeaderRow ? 1 : 0;
                var row = new QModelTableRow(table, isHeader);
                if (isHeader)
                {
                    row.Style.AddLinkToStyles(QStyleKey.TableHeaders, false);
                }
                else
                {
                    row.Style.AddLinkToStyles(QStyleKey.TableRows, false);
                    if (((table.Children.Count - count) & 1) == 1)
                    {
                        row.Style.AddLinkToStyles(QStyleKey.EvenTableRows, false);
                    }
                    else
                    {
                        row.Style.AddLinkToStyles(QStyleKey.OddTableRows, false);
                    }
                }
                ParseStandardAttributes(row);
                ParseOnDocumentOpenedAttribute();
                ParseOnActivePageChangedAttribute();
                ParseContainer(table, row, ParseRowChild, false);
                // A row without any column element is reported once its content has been parsed.
                if (row.NumberOfColumns == 0)
                {
                    IssueError(new QParserException(GetContext(), CoreResources.TableRowHasNoColumns));
                }
            }

            /// <summary>
            /// Loads table rows from an external data file. Only addresses ending in .csv, compared
            /// without regard to case, are read; any other extension is reported as unrecognized.
            /// Any exception that escapes the CSV branch, such as a failure to open the stream, is
            /// reported as an unreadable data source.
            /// </summary>
            private void ReadTableDataSource(QModelTable table, string tableUri)
            {
                try
                {
                    if (tableUri.EndsWith(".csv", StringComparison.OrdinalIgnoreCase))
                    {
                        var absoluteUri = GetAbsoluteUri(tableUri, false);
                        using (var stream = resolver.GetStream(absoluteUri))
                        {
                            // The first record sets the column count. Each later record with a
                            // different field count is reported with its CSV line and column and
                            // then skipped: after a 3-field first record, a 4-field record is
                            // rejected.
                            var parser = new QCsvParser(stream);
                            var col0 = true;
                            var cols = 0;
                            while (true)
                            {
                                try
                                {
                                    var fields = parser.ReadFields();
                                    // An empty field array marks the end of the data and is the
                                    // only way out of the loop.
                                    if (fields.Length == 0) break; // End of data!
                                    if (col0)
                                    {
                                        cols = fields.Length;
                                        col0 = false;
                                    }
                                    if (fields.Length != cols)
                                    {
                                        IssueError(new QParserException(new QSourceContext(tableUri, parser.LineNumber, parser.Column), String.Format(CoreResources.InvalidColumnDimension_Expected_Actual, cols, fields.Length)));
                                    }
                                    else
                                    {
                                        var newRow = new QModelTableRow(table, false);
                                        newRow.Style.AddLinkToStyles(QStyleKey.TableRows, false);
                                        // Here the parity counts every row already in the table, a
                                        // header row included. In an empty table the first record
                                        // sees 0 and gets OddTableRows; the second sees 1 and gets
                                        // EvenTableRows.
                                        if (table.Children.Count % 2 == 1)
                                        {
                                            newRow.Style.AddLinkToStyles(QStyleKey.EvenTableRows, false);
                                        }
                                        else
                                        {
                                            newRow.Style.AddLinkToStyles(QStyleKey.OddTableRows, false);
                                        }
                                        for (var i = 0; i < cols; ++i)
                                        {
                                            // Each field becomes one cell holding one
                                            // paragraph-styled text model with the raw field
                                            // string.
                                            var newData = new QModelTableData(newRow);
                                            newData.Style.AddLinkToStyles(QStyleKey.TableCells, false);
                                            var newText = new QModelText(newData);
                                            newText.Style.AddLinkToStyles(QStyleKey.Paragraphs, false);
                                            newText.Text = fields[i];
                                            newData.AddChild(newText);
                                            newRow.AddChild(newData);
                                        }
                                        table.AddChild(newRow);
                                    }
                                }
                                catch (Exception dataEx)
                                {
                                    // A failure on one record is reported at the CSV position, and
                                    // the loop goes on to the next record.
                                    IssueError(new QParserException(new QSourceContext(tableUri, parser.LineNumber, parser.Column), CoreResources.InvalidCsv + " " + dataEx.Message, dataEx));
                                }
                            }
                        }
                        return;
                    }
                    IssueError(new QParserException(GetContext(), String.Format(CoreResources.UnrecognizedFileFormat_Extension, Path.GetExtension(tableUri))));
                }
                catch (Exception dsEx)
                {
                    IssueError(new QParserException(GetContext(), String.Format(CoreResources.CannotOpenDataSource_URI, tableUri), dsEx));
                }
            }

            /// <summary>
            /// Parses a data element. With a src attribute, rows come from the referenced file and
            /// the element must be self-closing. Otherwise its mixed content is parsed as formatted
            /// text and split as CSV, so each cell keeps its inline formatting.
            /// </summary>
            private void ParseTableData()
            {
                var table = (QModelTable)parentModel;
                var sourceUri = reader.GetAttribute("src");
                if (sourceUri != null)
                {
                    ReadTableDataSource(table, sourceUri);
                    ValidateSelfClosingElement();
                    return;
                }
                // Captured before the content is read, so errors can add the CSV parser's line to
                // the element's start line.
                var context = new QSourceContext(reader);
                List<QFormattedDynamicSpan> dynSpans;
                var formattedText = ParseMixedContent(out dynSpans, false);
                // Dynamic spans are not allowed; the whole element is then dropped and no rows are
                // added.
                if (dynSpans != null && dynSpans.Count > 0)
                {
                    IssueError(new QParserException(context, "The data element cannot contain dynamic spans."));
                    return;
                }
                var parser = new QFormattedCsvParser(formattedText);
                var col0 = true;
                var cols = 0;
                while (true)
                {
                    try
                    {
                        var fields = parser.ReadFields();
                        if (fields.Length == 0) break; // End of data!
                        if (col0)
                        {
                            cols = fields.Length;
                            col0 = false;
                        }
                        if (fields.Length != cols)
                        {
                            IssueError(new QParserException(new QSourceContext(uri, context.LineNumber + parser.LineNumber, parser.Column), String.Format(CoreResources.InvalidColumnDimension_Expected_Actual, cols, fields.Length)));
                        }
                        else
                        {
                            var newRow = new QModelTableRow(table, false);
                            newRow.Style.AddLinkToStyles(QStyleKey.TableRows, false);
                            // Same parity rule as the file loader: the count includes any header
                            // row.
                            if (table.Children.Count % 2 == 1)
                            {
                                newRow.Style.AddLinkToStyles(QStyleKey.EvenTableRows, false);
                            }
                            else
                            {
                                newRow.Style.AddLinkToStyles(QStyleKey.OddTableRows, false);
                            }
                            for (var i = 0; i < cols; ++i)
                            {
                                var newData = new QModelTableData(newRow);
                                newData.Style.AddLinkToStyles(QStyleKey.TableCells, false);
                                var newText = new QModelText(newData);
                                newText.Style.AddLinkToStyles(QStyleKey.Paragraphs, false);
                                // SetFormattedText stores the formatted field rather than plain
                                // text.
                                newText.SetFormattedText(fields[i]);
                                newData.AddChild(newText);
                                newRow.AddChild(newData);
                            }
                            table.AddChild(newRow);
                        }
                    }
                    catch (Exception dataEx)
                    {
                        IssueError(new QParserException(new QSourceContext(uri, context.LineNumber + parser.LineNumber, parser.Column), CoreResources.InvalidCsv + " " + dataEx.Message, dataEx));
                    }
                }
            }

            /// <summary>
            /// Dispatch for table children: row and head both go to ParseRow, with the header flag
            /// false or true. data adds CSV rows, and every other name falls to the standard child
            /// handler.
            /// </summary>
            private bool ParseTableChild(string name, string endTag)
            {
                if (name == "row")
                {
                    ParseRow(name, false);
                }
                else if (name == "head")
                {
                    ParseRow(name, true);
                }
                else if (name == "data")
                {
                    ParseTableData();
                }
                else
                {
                    return ParseStandardChild(name, endTag);
                }
                return true;
            }

            /// <summary>
            /// Parses a table element, its attributes and its rows, then checks the column widths
            /// against the widest row. The source context is taken first, so width errors point at
            /// the table's start tag.
            /// </summary>
            private void ParseTable()
            {
                var sourceContext = new QSourceContext(reader);
                var parent = (IQModelGroup)parentModel;
                var model = new QModelTable(parent);
                model.Style.AddLinkToStyles(QStyleKey.Tables, false);
                ParseStandardAttributes(model);
                ParseOnDocumentOpenedAttribute();
                ParseOnActivePageChangedAttribute();
                var attributeValue = reader.GetAttribute("grid");
                if (attributeValue != null)
                {
                    // grid is read with true as the ValidateBoolean fallback.
                    model.GridLines = ValidateBoolean(attributeValue, true);
                }
                attributeValue = reader.GetAttribute("widths");
                if (attributeValue != null)
                {
                    // widths is a list separated by single spaces. Each entry is read with 100/n
                    // as the ValidateFloat fallback, so with four entries any entry that fails
                    // validation gets 25.
                    var widths = attributeValue.Split(' ');
                    model.ColumnWidths = new float[widths.Length];
                    for (int i = 0; i < widths.Length; ++i)
                    {
                        var width = widths[i];
                        model.ColumnWidths[i] = ValidateFloat(width, 100f / widths.Length);
                    }
                }
                ParseContainer(parent, model, ParseTableChild, true);
                var actualDimensions = 0;
                // The column count is the largest NumberOfColumns over all children. The foreach
                // casts each child to IQModelTableRow, so every child is expected to be a row.
                foreach (IQModelTableRow row in model.Children)
                {
                    if (actualDimensions < row.NumberOfColumns)
                    {
                        actualDimensions = row.NumberOfColumns;
                    }
                }
                if (model.ColumnWidths == null)
                {
                    if (actualDimensions > 0)
                    {
                        // Without a widths attribute the columns share equal fractions: four
                        // columns get 0.25 each. A table with no columns at all is reported and
                        // gets no widths.
                        var width = 1f / actualDimensions;
                        model.ColumnWidths = new float[actualDimensions];
                        for (int i = 0; i < actualDimensions; ++i)
                        {
                            model.ColumnWidths[i] = width;
                        }
                    }
                    else
                    {
                        IssueError(new QParserException(sourceContext, CoreResources.TableHasNoColumns));
                    }
                }
                else if (model.ColumnWidths.Length != actualDimensions)
                {
                    // With a widths attribute, its number of entries must match the column count.
                    // A mismatch is reported, and the widths are kept as given.
                    IssueError(new QParserException(sourceContext, String.Format(CoreResources.InvalidColumnWidths_Expected_Actual, actualDimensions, model.ColumnWidths.Length)));
                }
            }

            /// <summary>
            /// Reads an onDocumentOpened script attribute, registers it through AddCallback with
            /// the current context and subscribes it to the root model's OnDocumentOpened event;
            /// TryCallFunction runs it whenever that event fires. Only a missing attribute is
            /// skipped, so an empty value is still registered.
            /// </summary>
            private void ParseOnDocumentOpenedAttribute()
            {
                var scriptText = reader.GetAttribute("onDocumentOpened");
                if (scriptText != null)
                {
                    var function = AddCallback(GetContext(), scriptText);
                    root.Model.OnDocumentOpened += delegate
                    {
                        TryCallFunction(function);
                    };
                }
            }

            /// <summary>
            /// Element form of the same hook. The script body is read with lineMaps, which are also
            /// passed to AddCallback; a blank body is ignored.
            /// </summary>
            private void ParseOnDocumentOpened()
            {
                var scriptText = ReadScriptContent(lineMaps);
                if (!String.IsNullOrWhiteSpace(scriptText))
                {
                    var function = AddCallback(lineMaps, scriptText);
                    root.Model.OnDocumentOpened += delegate
                    {
                        TryCallFunction(function);
                    };
                }
            }

            /// <summary>
            /// Attribute form of the page-activation hook. The callback takes one parameter,
            /// active, and is attached to paginator.CurrentPage as it stands when the element is
            /// parsed. With no current page, the script is registered but never attached to any
            /// event.
            /// </summary>
            private void ParseOnActivePageChangedAttribute()
            {
                var scriptText = reader.GetAttribute("onActivePageChanged");
                if (!String.IsNullOrWhiteSpace(scriptText))
                {
                    var function = AddCallback(GetContext(), scriptText, "active");
                    var initialButton = paginator.CurrentPage;
                    if (initialButton != null)
                    {
                        initialButton.OnActiveChanged += delegate (bool active)
                        {
                            TryCallFunction(function, active);
                        };
                    }
                }
            }

            /// <summary>
            /// Element form of the same hook, with the same binding to the current page; the script
            /// comes from the element's body.
            /// </summary>
            private void ParseOnActivePageChanged()
            {
                var scriptText = ReadScriptContent(lineMaps);
                if (!String.IsNullOrWhiteSpace(scriptText))
                {
                    var function = AddCallback(lineMaps, scriptText, "active");
                    var initialButton = paginator.CurrentPage;
                    if (initialButton != null)
                    {
                        initialButton.OnActiveChanged += delegate (bool active)
                        {
                            TryCallFunction(function, active);
                        };
                    }
                }
            }

            /// <summary>
            /// Registers the script body as a callback with parameter time and attaches it to
            /// OnDurationReached of the current model. That model must implement IQDurationReached,
            /// or the cast throws.
            /// </summary>
            private void ParseOnDuration()
            {
                var scriptText = ReadScriptContent(lineMaps);
                if (!String.IsNullOrWhiteSpace(scriptText))
                {
                    var function = AddCallback(lineMaps, scriptText, "time");
                    ((IQDurationReached)parentModel).OnDurationReached += delegate (double time)
                    {
                        TryCallFunction(function, time);
                    };
                }
            }

            /// <summary>
            /// Same pattern for OnUpdate: the parent must implement IQModelUpdate, and the callback
            /// receives time.
            /// </summary>
            private void ParseOnUpdate()
            {
                var scriptText = ReadScriptContent(lineMaps);
                if (!String.IsNullOrWhiteSpace(scriptText))
                {
                    var function = AddCallback(lineMaps, scriptText, "time");
                    ((IQModelUpdate)parentModel).OnUpdate += delegate (double time)
                    {
                        TryCallFunction(function, time);
                    };
                }
            }

            /// <summary>
            /// Attaches the script to the parent control's OnStateChanged and passes the new
            /// QControlState as state; parentModel must be an IQControl.
            /// </summary>
            private void ParseOnStateChanged()
            {
                var scriptText = ReadScriptContent(lineMaps);
                if (!String.IsNullOrWhiteSpace(scriptText))
                {
                    var function = AddCallback(lineMaps, scriptText, "state");
                    ((IQControl)parentModel).OnStateChanged += delegate (QControlState state)
                    {
                        TryCallFunction(function, state);
                    };
                }
            }

            /// <summary>
            /// System objects read only the standard attributes.
            /// </summary>
            void ParseSystemAttributes(QModel model)
            {
                ParseStandardAttributes(model);
            }

            /// <summary>
            /// Accepts no child names, so every child of a constant or step is handed back as
            /// unhandled.
            /// </summary>
            bool ParseStandardSystemChild(string name, string endTag)
            {
                return false;
            }

            /// <summary>
            /// Parses a system constant for the solver. value is read as a vector of doubles with
            /// 0.0 as the fallback; when value is missing or blank, the constant is the one-element
            /// vector [0].
            /// </summary>
            void ParseSystemConstant()
            {
                var parent = parentModel as IQModelGroup;
                vector value;
                var attributeValue = reader.GetAttribute("value");
                if (!String.IsNullOrWhiteSpace(attributeValue))
                {
                    value = ValidateVector(attributeValue, 0.0, (str, def) => ValidateDouble(str, def));
                }
                else
                {
                    value = vector.dense(1, 0.0);
                }
                var newObject = new QParserSystemConstant(solver, value);
                ParseSystemAttributes(newObject);
                // The object is added to the parent only when the current model is a group. It is
                // registered as a variable only when it has a name.
                if (parent != null)
                {
                    parent.AddChild(newObject);
                }
                if (!String.IsNullOrWhiteSpace(newObject.Name))
                {
                    AddVariable(GetContext(), newObject.ID, newObject.Name, newObject);
                }
                ParseChildren(newObject, "constant", ParseStandardSystemChild);
            }

            /// <summary>
            /// Parses a step input for the solver from three vector attributes, each falling back
            /// to a one-element vector when missing or blank: initial [0], final [1] and time [1].
            /// Parent attachment and variable registration follow the same rules as
            /// ParseSystemConstant.
            /// </summary>
            void ParseSystemStep()
            {
                var parent = parentModel as IQModelGroup;
                vector initial;
                var attributeValue = reader.GetAttribute("initial");
                if (!String.IsNullOrWhiteSpace(attributeValue))
                {
                    initial = ValidateVector(attributeValue, 0.0, (str, def) => ValidateDouble(str, def));
                }
                else
                {
                    initial = vector.dense(1, 0.0);
                }

                vector final;
                attributeValue = reader.GetAttribute("final");
                if (!String.IsNullOrWhiteSpace(attributeValue))
                {
                    final = ValidateVector(attributeValue, 0.0, (str, def) => ValidateDouble(str, def));
                }
                else
                {
                    final = vector.dense(1, 1.0);
                }
                vector time;
                attributeValue = reader.GetAttribute("time");
                if (!String.IsNullOrWhiteSpace(attributeValue))
                {
                    time = ValidateVector(attributeValue, 0.0, (str, def) => ValidateDouble(str, def));
                }
                else
                {
                    time = vector.dense(1, 1.0);
                }
                var newObject = new QParserSystemStep(solver, initial, final, time);
                ParseSystemAttributes(newObject);
                if (parent != null)
                {
                    parent.AddChild(newObject);
                }
                if (!String.IsNullOrWhiteSpace(newObject.Name))
                {
                    AddVariable(GetContext(), newObject.ID, newObject.Name, newObject);
                }
                ParseChildren(newObject, "step", ParseStandardSystemChild);
            }
        }
    }
}

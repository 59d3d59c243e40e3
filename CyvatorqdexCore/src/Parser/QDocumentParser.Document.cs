/*
 * Builds a document model from XML. ParseDocumentRoot reads the input until it finds a document
 * element, and ParseDocument sets up the root model, the paginator, the theme and the script
 * scopes. Children are then dispatched by element name through callbacks (ParseDocumentChild,
 * ParseSectionContentChild, ParseBlockElements, ParseStyleChild, ParseThemeChild) handed to
 * ParseChildren. Shared fields such as parentModel, depth, currentStyleSet, paginator, references,
 * uri, reader and parentScopes are saved, replaced and restored around nested elements so that
 * each nested parse leaves them as it found them. Script scopes on root.Script are pushed for
 * documents, sections, headers, footers and some named styles, and are popped by counting
 * parentScopes. Script, scope and file failures are mostly turned into reported errors through
 * IssueError, so parsing can continue.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Xml;

using Cyvator.qdex.Core.Data;
using Cyvator.qdex.Core.Models;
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
            /// Maps a block-level element name to its parser and returns false for any name it does
            /// not handle, so the caller can try other names or report the element as unrecognized.
            /// </summary>
            protected bool ParseBlockElements(string name, string endTag)
            {
                // p, paragraph, equation and label all go through ParseParagraph; they differ only
                // in the style key and, for label, in the first flag.
                if (name == "p" || name == "paragraph")
                    ParseParagraph(true, QStyleKey.Paragraphs, true);
                else if (name == "image")
                    ParseImage(true);
                else if (name == "equation")
                    ParseParagraph(true, QStyleKey.Equations, true);
                else if (name == "video")
                    ParseVideo();
                else if (name == "style")
                    ParseStyle();
                else if (name == "button")
                    ParseButton();
                else if (name == "table")
                    ParseTable();
                else if (name == "textInput")
                    ParseTextInput(name, true);
                else if (name == "textField")
                    ParseTextInput(name, false);
                else if (name == "stack")
                    ParseStack();
                else if (name == "label")
                    ParseParagraph(false, QStyleKey.Labels, true);
                else if (name == "slider")
                    ParseSlider();
                else if (name == "toggle")
                    ParseToggleSwitch();
                else if (name == "timePlot")
                    ParseTimePlot();
                else if (name == "xyPlot")
                    ParseXYPlot();
                else if (name == "plot")
                    ParsePlot(QPlotDefaults.Instance, QStyleKey.Plots);
                else if (name == "drawing")
                    ParseDrawing();
                else if (name == "script")
                    ParseScript();
                else if (name == "simulation")
                    ParseSimulation();
                else if (name == "stream")
                    ParseStream();
                else if (name == "client")
                    ParseClient();
                else if (name == "figure")
                    ParseFigure();
                else if (name == "accelerometer")
                    ParseAccelerometer();
                else if (name == "gyroscope")
                    ParseGyroscope();
                else if (name == "magnetometer")
                    ParseMagnetometer();
                else if (name == "location")
                    ParseLocation();
                else if (name == "choiceList")
                    ParseChoiceList();
                else if (name == "multiSelectList")
                    ParseMultiSelectList();
                else if (name == "web")
                    ParseWeb();
                else if (name == "onDocumentOpened")
                    ParseOnDocumentOpened();
                else if (name == "onActivePageChanged")
                    ParseOnActivePageChanged();
                else
                    return false;
                // True tells ParseChildren that the element was consumed.
                return true;
            }

            /// <summary>
            /// Section content accepts every block element plus structural elements. Block names
            /// are tried first, and this fallback handles only names that ParseBlockElements
            /// rejected.
            /// </summary>
            bool ParseSectionContentChild(string name, string endTag)
            {
                if (!ParseBlockElements(name, endTag))
                {
                    // A title is accepted only when the enclosing element's end tag is "section".
                    // Inside sectionNoTitle, header or footer the end tag differs, so title falls
                    // through to false.
                    if (name == "title" && endTag == "section")
                        ParseTitle(true);
                    else if (name == "section")
                        ParseSection();
                    else if (name == "sectionNoTitle")
                        ParseSectionNoTitle();
                    else if (name == "pageBreak")
                        ParsePageBreak();
                    else if (name == "include")
                        ParseInclude();
                    else if (name == "header")
                        ParseHeader();
                    else if (name == "footer")
                        ParseFooter();
                    else
                        return false;
                }
                // Reached when either the block dispatcher or the structural branch handled the
                // element.
                return true;
            }

            /// <summary>
            /// parentModel is read at call time, so PushModel must run first for the children to
            /// attach to the new model.
            /// </summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            void ParseSectionContent(string endTag)
            {
                ParseChildren(parentModel, endTag, ParseSectionContentChild);
            }

            /// <summary>
            /// Allows only block elements as children; sections, page breaks, includes, headers and
            /// footers are not accepted here.
            /// </summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            void ParseBlockElementsContent(string endTag)
            {
                ParseChildren(parentModel, endTag, ParseBlockElements);
            }

            /// <summary>
            /// Does not remember the previous parent, so the caller must keep it and pass it back
            /// to PopModel. depth is the value new sections receive in their constructor.
            /// </summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            void PushModel(IQModel model)
            {
                parentModel = model;
                ++depth;
            }

            /// <summary>
            /// Must be paired with an earlier PushModel so that depth returns to its previous
            /// value.
            /// </summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            void PopModel(IQModel parent)
            {
                --depth;
                parentModel = parent;
            }
            
            /// <summary>
            /// Builds a titled section: it styles the section, attaches it to the current parent,
            /// opens a script scope, brackets its children between paginator.StartSection and
            /// EndSection, and finally requires a title.
            /// </summary>
            void ParseSection()
            {
                var parent = (IQModelGroup)parentModel;
                var model = new QModelSection(parent, depth);

                // Every section links to the generic Sections style. Sections at or below
                // NumPredefinedSectionLevelStyles also link to a per-level key computed as
                // Sections + Level; for example, level 2 uses the key two above Sections.
                model.Style.AddLinkToStyles(QStyleKey.Sections, false);
                if (model.Level <= NumPredefinedSectionLevelStyles)
                    model.Style.AddLinkToStyles((QStyleKey)((uint)QStyleKey.Sections + model.Level), false);

                // Standard attributes are read before the scope is chosen, because the branch
                // below depends on model.Name.
                ParseStandardAttributes(model);
                ParseOnDocumentOpenedAttribute();

                // The section is added to its parent before its children are parsed.
                parent.AddChild(model);

                // An unnamed section gets an anonymous scope. A named one registers the section
                // object under its ID and name in the new scope.
                if (string.IsNullOrWhiteSpace(model.Name))
                    PushScope(GetContext());
                else
                    PushScope(GetContext(), model.ID, model.Name, model);

                // StartSection is called before the children are parsed and EndSection after, so
                // the paginator sees the section's content in between.
                paginator.StartSection(model);

                ParseOnActivePageChangedAttribute();

                // parentScopes counts the scopes to pop when this section ends. It starts at 1 for
                // the scope pushed above, and a child named style that replaces a local style adds
                // one more. The loop after the inner finally pops them all, and the outer count is
                // restored afterward. Example: one such style child gives a count of 2, so two
                // scopes are popped.
                var tempParentScopes = parentScopes;
                parentScopes = 1;
                try
                {
                    try
                    {
                        // PushModel is inside the try so that PopModel restores the parent and
                        // depth even when a child's parse throws.
                        PushModel(model);
                        ParseSectionContent(reader.LocalName);
                    }
                    finally
                    {
                        PopModel(parent);
                    }
                    while (parentScopes-- > 0) PopScope(GetContext());
                }
                finally
                {
                    parentScopes = tempParentScopes;
                }

                // Closes the section in the paginator only after its scopes have been popped.
                paginator.EndSection(model);

                // Checked after the children because the title arrives as a child element; the
                // error is reported but the section stays in the model.
                if (model.Title == null)
                    IssueError(new QParserException(GetContext(), string.Format(CoreResources.MissingElement_Name, "title")));
            }

            /// <summary>
            /// Same flow as ParseSection, except that it links only the SectionsNoTitle style, adds
            /// no per-level style and does not require a title.
            /// </summary>
            void ParseSectionNoTitle()
            {
                var parent = (IQModelGroup)parentModel;
                var model = new QModelSection(parent, depth);

                model.Style.AddLinkToStyles(QStyleKey.SectionsNoTitle, false);

                ParseStandardAttributes(model);
                ParseOnDocumentOpenedAttribute();

                parent.AddChild(model);

                if (string.IsNullOrWhiteSpace(model.Name))
                    PushScope(GetContext());
                else
                    PushScope(GetContext(), model.ID, model.Name, model);

                paginator.StartSection(model);

                ParseOnActivePageChangedAttribute();

                var tempParentScopes = parentScopes;
                parentScopes = 1;
                try
                {
                    try
                    {
                        PushModel(model);
                        ParseSectionContent(reader.LocalName);
                    }
                    finally
                    {
                        PopModel(parent);
                    }
                    while (parentScopes-- > 0) PopScope(GetContext());
                }
                finally
                {
                    parentScopes = tempParentScopes;
                }

                paginator.EndSection(model);
            }

            /// <summary>
            /// ReadScriptContent fills lineMaps, which maps script lines back to their source, and
            /// content that is only whitespace is dropped.
            /// </summary>
            void ParseScript()
            {
                var line = ReadScriptContent(lineMaps);
                if (!string.IsNullOrWhiteSpace(line))
                    AddScript(lineMaps, line);
            }

            /// <summary>
            /// Defines a counter in the current style set. The counter's own key is the name plus
            /// counterSuffix, while the parent link uses the parent name plus numberingSuffix.
            /// </summary>
            void ParseCounter()
            {
                var name = ValidateName(reader.GetAttribute("name")) + counterSuffix;
                var counter = new QCounter(CreateStyleKey(name));

                var parent = reader.GetAttribute("parent");
                if (!string.IsNullOrWhiteSpace(parent))
                    counter.ParentKey = CreateStyleKey(parent + numberingSuffix);

                // XmlConvert.ToInt32 throws on text that is not an integer or that overflows
                // Int32, and this method does not catch that exception.
                var value = reader.GetAttribute("value");
                if (value != null)
                    counter.InitialValue = XmlConvert.ToInt32(value);

                var format = reader.GetAttribute("format");
                if (format != null)
                {
                    // An unrecognized format name is reported case-insensitively through
                    // IssueError, and parsing continues.
                    var numberingStyle = QNumberingStyle.Decimal;
                    if (!Enum.TryParse(format, true, out numberingStyle))
                        IssueError(new QParserException(GetContext(), string.Format(CoreResources.UnrecognizedNumberingStyle, format)));
                    counter.Format = numberingStyle;
                }

                // The counter list is created the first time a counter appears in this style set,
                // and later counters are appended in document order.
                if (!currentStyleSet.TryGetStyle(QStyleKey.Counters, out IList<QCounter> counters))
                {
                    counters = new List<QCounter>(1);
                    currentStyleSet.SetStyle(QStyleKey.Counters, counters, true);
                }
                counters.Add(counter);

                // A counter element may not have content.
                ValidateSelfClosingElement();
            }

            /// <summary>
            /// Both keys come from the single counter attribute: one key uses counterSuffix and the
            /// other uses numberingSuffix.
            /// </summary>
            void ParseIncrement()
            {
                var name = ValidateName(reader.GetAttribute("counter"));
                var counter = CreateStyleKey(name + counterSuffix);
                var parentCounter = CreateStyleKey(name + numberingSuffix);
                var increment = new QCounterIncrement(counter, parentCounter);

                var value = reader.GetAttribute("value");
                if (value != null)
                    increment.Value = XmlConvert.ToInt32(value);

                // The increment list is created lazily in the same way as the counter list.
                if (!currentStyleSet.TryGetStyle(QStyleKey.CounterIncrements, out IList<QCounterIncrement> increments))
                {
                    increments = new List<QCounterIncrement>(1);
                    currentStyleSet.SetStyle(QStyleKey.CounterIncrements, increments, true);
                }
                increments.Add(increment);

                ValidateSelfClosingElement();
            }

            /// <summary>
            /// Stores a header or footer template in the current style set under key. The template
            /// is linked to the predefined style and filled from the element's children, which end
            /// at name.
            /// </summary>
            void ParseHeaderOrFooterStyle(QStyleKey key, string name, QStyleKey predefinedKey)
            {
                var model = new QModelHeader();
                model.Style.AddLinkToStyles(predefinedKey, false);
                
                currentStyleSet.SetStyle(key, model, true);

                ParseHeaderOrFooterContents(name, model);
            }

            /// <summary>
            /// Inline style-set elements are tried first; counters, increments and header or footer
            /// templates are handled after that.
            /// </summary>
            bool ParseStyleChild(string name, string endTag)
            {
                if (!ParseInlineStyleSetElement(name))
                {
                    if (name == "counter")
                        ParseCounter();
                    else if (name == "increment")
                        ParseIncrement();
                    else if (name == "header")
                        ParseHeaderOrFooterStyle(QStyleKey.Header, name, QStyleKey.Headers);
                    else if (name == "footer")
                        ParseHeaderOrFooterStyle(QStyleKey.Footer, name, QStyleKey.Footers);
                    else
                        return false;
                }
                return true;
            }

            /// <summary>
            /// Parses a style element into a new style set and then links it into
            /// parentModel.Style, either anonymously or under a name. A named style is also exposed
            /// as a script variable.
            /// </summary>
            void ParseStyle()
            {
                var name = reader.GetAttribute("name");
                if (name != null)
                    name = ValidateName(name);

                var styleSet = new QStyleSet();
                QStyleKey key;
                IQStyleSet linkStyle;
                // Cleared by a "none" entry in the link list, which suppresses the implicit link
                // to an existing style of the same name.
                var linkDefaults = true;
                // Captured before the children are read, so a scope pushed below is attributed to
                // the start of the style element.
                var context = GetContext();

                var linkAttribute = reader.GetAttribute("link");
                if (linkAttribute != null)
                {
                    // The link list is separated by single spaces. Each entry must already be in
                    // styleMap and be resolvable from parentModel.Style. Example: link="none base"
                    // disables the implicit link and links the style known as base.
                    var linkNames = linkAttribute.Split(' ');
                    foreach (var linkName in linkNames)
                    {
                        if (linkName == "none")
                            linkDefaults = false;
                        else if (styleMap.TryGetValue(linkName, out key) && parentModel.Style.TryGetStyle(key, out linkStyle))
                            styleSet.AddLinkToStyles(linkStyle, false);
                        else
                            IssueError(new QParserException(GetContext(), string.Format(CoreResources.StyleNotFound, linkName)));
                    }
                }

                if (name != null)
                {
                    // TryGetStyle can find a style inherited from above, so a redefinition builds
                    // on whatever is currently visible under that name.
                    if (linkDefaults && styleMap.TryGetValue(name, out key) && parentModel.Style.TryGetStyle(key, out linkStyle))
                        styleSet.AddLinkToStyles(linkStyle, false);
                }

                // Swapped so that counters, increments, templates and inline settings parsed as
                // children land in this new set; the previous set is restored even on failure.
                var parentStyleSet = currentStyleSet;
                currentStyleSet = styleSet;
                try
                {
                    ParseChildren(parentModel, "style", ParseStyleChild);
                }
                finally
                {
                    currentStyleSet = parentStyleSet;
                }

                // Reset so that linkStyle is non-null below only when a local style with the same
                // name was found at 374.
                linkStyle = null;
                if (name == null)
                {
                    // An unnamed style is linked straight into the parent's style, so it applies
                    // to the parent's content without needing a key.
                    parentModel.Style.AddLinkToStyles(styleSet, false);
                }
                else if (styleMap.TryGetValue(name, out key))
                {
                    // When the parent already has a local style under this key, the new set links
                    // to it before replacing it, so the earlier definition stays reachable through
                    // the link.
                    if (parentModel.Style.TryGetLocalStyle(key, out linkStyle))
                        styleSet.AddLinkToStyles(linkStyle, false);
                    parentModel.Style.SetStyle(key, styleSet, false);
                }
                else
                {
                    // A name not seen before gets a fresh key, and that key is recorded in
                    // styleMap so later styles and link lists can refer to it.
                    key = QStyle.NewKey();
                    styleMap.Add(name, key);
                    parentModel.Style.SetStyle(key, styleSet, false);
                }

                if (name != null)
                {
                    // On a local redefinition a new scope is pushed and counted in parentScopes,
                    // so the enclosing element pops it. This places the new variable in a fresh
                    // scope rather than in the one used for the earlier definition.
                    if (linkStyle != null)
                    {
                        PushScope(context);
                        ++parentScopes;
                    }

                    // The variable takes the context at the end of the element, after the children
                    // have been read.
                    AddVariable(GetContext(), Guid.NewGuid(), name, styleSet);
                }
            }

            /// <summary>
            /// Parses header or footer children with a DummyPaginator in place, so the content is
            /// not paginated as body text. References found inside go into model.References and not
            /// into the document-wide list. All three fields are restored even when parsing throws.
            /// </summary>
            void ParseHeaderOrFooterContents(string name, QModelHeader model)
            {
                var lastParent = parentModel;
                var lastPaginator = paginator;
                var lastReferences = references;
                try
                {
                    paginator = new DummyPaginator();
                    references = model.References;
                    PushModel(model);
                    ParseSectionContent(name);
                }
                finally
                {
                    PopModel(lastParent);
                    references = lastReferences;
                    paginator = lastPaginator;
                }
            }

            /// <summary>
            /// Walks up the Parent chain, and each step is cast to IQModelGroup. The first
            /// QModelHeader found means nesting: the element is reported, reader.Skip moves past
            /// it, and skip tells the read loop not to advance again.
            /// </summary>
            bool HasHeaderAncestor(IQModelGroup parent)
            {
                for (; parent != null; parent = (IQModelGroup)parent.Parent)
                {
                    if (parent is QModelHeader)
                    {
                        IssueError(new QParserException(GetContext(), CoreResources.HeaderAndFootersCannotBeNested));
                        reader.Skip();
                        skip = true;
                        return true;
                    }
                }
                return false;
            }

            /// <summary>
            /// A header is styled and added to its parent, gets an anonymous scope, and is
            /// bracketed by StartHeader and EndHeader on the outer paginator. Only its children see
            /// the dummy paginator.
            /// </summary>
            void ParseHeader()
            {
                var parent = (IQModelGroup)parentModel;

                if (HasHeaderAncestor(parent)) return;

                var model = new QModelHeader(parent);
                model.Style.AddLinkToStyles(QStyleKey.Headers, false);

                ParseStandardAttributes(model);
                
                parent.AddChild(model);
                
                PushScope(GetContext());

                // The counting works as in ParseSection: one scope from above, plus any added by
                // named style redefinitions inside the header.
                var tempParentScopes = parentScopes;
                parentScopes = 1;
                try
                {
                    paginator.StartHeader(model);
                    ParseHeaderOrFooterContents("header", model);
                    paginator.EndHeader(model);

                    while (parentScopes-- > 0)
                        PopScope(GetContext());
                }
                finally
                {
                    parentScopes = tempParentScopes;
                }
            }

            /// <summary>
            /// Mirrors ParseHeader, with the Footers style and the paginator's footer calls.
            /// </summary>
            void ParseFooter()
            {
                var parent = (IQModelGroup)parentModel;

                if (HasHeaderAncestor(parent)) return;

                var model = new QModelHeader(parent);
                model.Style.AddLinkToStyles(QStyleKey.Footers, false);

                ParseStandardAttributes(model);
                
                parent.AddChild(model);

                PushScope(GetContext());

                var tempParentScopes = parentScopes;
                parentScopes = 1;
                try
                {
                    paginator.StartFooter(model);
                    ParseHeaderOrFooterContents("footer", model);
                    paginator.EndFooter(model);

                    while (parentScopes-- > 0)
                        PopScope(GetContext());
                }
                finally
                {
                    parentScopes = tempParentScopes;
                }
            }

            /// <summary>
            /// Top-level document children: paragraphs and other block elements are not accepted
            /// directly and return false.
            /// </summary>
            bool ParseDocumentChild(string name, string endTag)
            {
                if (name == "section")
                    ParseSection();
                else if (name == "sectionNoTitle")
                    ParseSectionNoTitle();
                else if (name == "script")
                    ParseScript();
                else if (name == "style")
                    ParseStyle();
                else if (name == "header")
                    ParseHeader();
                else if (name == "footer")
                    ParseFooter();
                else if (name == "metadata")
                    ParseMetaData();
                else if (name == "include")
                    ParseInclude();
                else if (name == "onDocumentOpened")
                    ParseOnDocumentOpened();
                else
                    return false;
                return true;
            }

            /// <summary>
            /// Loads a theme file named by src. A reference in the predefined namespace becomes
            /// predefinedThemePrefix plus the remainder with an .xml extension; for example, the
            /// namespace followed by dark becomes the prefix plus dark.xml. The result is then
            /// passed through GetAbsoluteUri.
            /// </summary>
            void ParseThemeInclude()
            {
                var src = reader.GetAttribute("src");
                if (string.IsNullOrWhiteSpace(src))
                {
                    IssueError(new QParserException(GetContext(), string.Format(CoreResources.InvalidSourceAttribute, src)));
                    return;
                }

                if (src.StartsWith(predefinedThemeNamespace, StringComparison.OrdinalIgnoreCase))
                    src = predefinedThemePrefix + Path.ChangeExtension(src.Substring(predefinedThemeNamespace.Length), ".xml");

                var lastUri = uri;
                // uri is switched while the included file is parsed and is restored in the finally
                // block, so errors and nested paths refer to the included file.
                uri = GetAbsoluteUri(src, false);
                try
                {
                    // The file is added before it is parsed, so repeated includes and include
                    // cycles are each skipped after the first load.
                    if (!includedFiles.Contains(uri))
                    {
                        try
                        {
                            includedFiles.Add(uri);
                            using (var themeReader = GetDocumentReader(uri))
                                ParseThemeFile(themeReader);
                        }
                        catch (QParserException)
                        {
                            // Parser errors propagate to the caller. Other exceptions, such as a
                            // failure to open the file, become a reported error instead.
                            throw;
                        }
                        catch (Exception exception)
                        {
                            IssueError(new QParserException(GetContext(), exception.Message, exception));
                        }
                    }
                }
                finally
                {
                    uri = lastUri;
                }
            }

            /// <summary>
            /// Inside a theme, only style and include elements are recognized.
            /// </summary>
            bool ParseThemeChild(string name, string endTag)
            {
                if (name == "style")
                    ParseStyle();
                else if (name == "include")
                    ParseThemeInclude();
                else
                    return false;
                return true;
            }
            
            /// <summary>
            /// Resolves and loads the parent theme before this theme's own children, so the
            /// children are parsed after the parent's styles and can link to or redefine them. A
            /// missing parent attribute means defaultTheme; "none" is kept unchanged, and any other
            /// value is resolved with GetAbsoluteUri.
            /// </summary>
            void ParseTheme()
            {
                var parentFile = reader.GetAttribute("parent");
                if (parentFile == null)
                {
                    parentFile = defaultTheme;
                }
                else if (parentFile.StartsWith(predefinedThemeNamespace, StringComparison.OrdinalIgnoreCase))
                {
                    parentFile = predefinedThemePrefix + Path.ChangeExtension(parentFile.Substring(predefinedThemeNamespace.Length), ".xml");
                }
                else if (parentFile != "none")
                {
                    parentFile = GetAbsoluteUri(parentFile, false);
                }

                // Because loaded files are recorded, the chain of parents stops once a file
                // repeats, for example when the default theme names no parent of its own and falls
                // back to itself.
                if (!includedFiles.Contains(parentFile))
                {
                    includedFiles.Add(parentFile);
                    try
                    {
                        using (var parentReader = GetDocumentReader(parentFile))
                        {
                            var lastUri = uri;
                            uri = parentFile;
                            try
                            {
                                ParseThemeFile(parentReader);
                            }
                            finally
                            {
                                uri = lastUri;
                            }
                        }
                    }
                    catch (QParserException)
                    {
                        throw;
                    }
                    catch (Exception exception)
                    {
                        IssueError(new QParserException(GetContext(), exception.Message, exception));
                    }
                }

                // The theme's own children are parsed into the current parentModel, which during
                // ParseDocument is the document.
                ParseChildren(parentModel, "theme", ParseThemeChild);
            }

            /// <summary>
            /// Temporarily swaps the shared reader for the theme's reader. The root must be a theme
            /// element; any other root is reported and stops reading. Node types other than
            /// elements and end elements are ignored, and the original reader is restored
            /// afterward.
            /// </summary>
            void ParseThemeFile(XmlReader themeReader)
            {
                var lastReader = reader;
                try
                {
                    reader = themeReader;

                    var continueReading = true;
                    // If an earlier Skip already advanced the reader, skip suppresses the next
                    // Read so that no node is lost.
                    while (continueReading && (skip || reader.Read()))
                    {
                        var name = reader.LocalName;
                        skip = false;

                        switch (reader.NodeType)
                        {
                            case XmlNodeType.Element:

                                if (name == "theme")
                                {
                                    ParseTheme();
                                }
                                else
                                {
                                    IssueError(new QParserException(GetContext(), string.Format(CoreResources.InvalidIncludeFileRoot, "theme", name)));
                                    continueReading = false;
                                }

                                break;

                            case XmlNodeType.EndElement:

                                IssueError(new QParserException(GetContext(), string.Format(CoreResources.InvalidEndOfElement, name)));
                                // A stray end tag is reported. Reading stops only when the tag is
                                // at depth 1 or shallower.
                                if (reader.Depth <= 1)
                                    continueReading = false;
                                break;
                        }
                    }
                }
                catch (XmlException e)
                {
                    // Malformed XML ends the theme parse and becomes a reported error; it does not
                    // propagate to the caller.
                    IssueError(new QParserException(GetContext(), CoreResources.InvalidXML + ' ' + e.Message, e));
                }
                finally
                {
                    reader = lastReader;
                }
            }
            
            /// <summary>
            /// Registers a value as a script variable. Script errors are reported as they are, and
            /// any other exception is wrapped with the given context.
            /// </summary>
            void AddVariable(QSourceContext context, Guid id, string name, object value)
            {
                try
                {
                    root.Script.AddVariable(context, id, name, value);
                }
                catch (QScriptException exception)
                {
                    IssueError(exception);
                }
                catch (Exception exception)
                {
                    IssueError(new QParserException(context, exception.Message, exception));
                }
            }
            
            /// <summary>
            /// Returns null when compilation fails, so callers must be prepared for a null
            /// callback.
            /// </summary>
            IQScriptCallback AddCallback(QSourceContext context, string code, params string[] arguments)
            {
                IQScriptCallback function = null;
                try
                {
                    function = root.Script.AddCallback(context, code, arguments);
                }
                catch (QScriptException exception)
                {
                    IssueError(exception);
                }
                catch (Exception exception)
                {
                    IssueError(new QParserException(context, exception.Message, exception));
                }
                return function;
            }

            /// <summary>
            /// On an unexpected exception, the error takes the context of the first line map, which
            /// requires maps to contain at least one entry.
            /// </summary>
            IQScriptCallback AddCallback(IList<QScriptLineMap> maps, string code, params string[] arguments)
            {
                IQScriptCallback function = null;
                try
                {
                    function = root.Script.AddCallback(maps, code, arguments);
                }
                catch (QScriptException exception)
                {
                    IssueError(exception);
                }
                catch (Exception exception)
                {
                    IssueError(new QParserException(maps[0].Context, exception.Message, exception));
                }
                return function;
            }

            /// <summary>
            /// Calls a script callback at run time. Script errors raise an alert and other errors
            /// are logged, and null is returned in both cases.
            /// </summary>
            static object[] TryCallFunction(IQScriptCallback function, params object[] arguments)
            {
                try
                {
                    return function.Call(arguments);
                }
                catch (QScriptException exception)
                {
                    QException.Alert(exception, false);
                }
                catch (Exception exception)
                {
                    QLog.LogException(function, exception, QLogLevel.Error);
                }
                return null;
            }

            /// <summary>
            /// A null action does nothing, and any exception is logged and not rethrown.
            /// </summary>
            static void TryInvokeAction(Action action)
            {
                try
                {
                    action?.Invoke();
                }
                catch (Exception exception)
                {
                    QLog.LogException(action, exception, QLogLevel.Error);
                }
            }

            /// <summary>
            /// The task is awaited inside the try block, so faults from both the call and the task
            /// are logged.
            /// </summary>
            static async Task TryInvokeFuncAsync(Func<Task> func)
            {
                try
                {
                    if (func != null)
                        await func();
                }
                catch (Exception exception)
                {
                    QLog.LogException(func, exception, QLogLevel.Error);
                }
            }

            /// <summary>
            /// Script failures are reported and not thrown. The context for a non-script exception
            /// comes from maps[0].
            /// </summary>
            void AddScript(IList<QScriptLineMap> maps, string code)
            {
                try
                {
                    root.Script.AddScript(maps, code);
                }
                catch (QScriptException exception)
                {
                    IssueError(exception);
                }
                catch (Exception exception)
                {
                    IssueError(new QParserException(maps[0].Context, exception.Message, exception));
                }
            }

            /// <summary>
            /// The scope wrappers convert any failure into a reported error, so a failed push or
            /// pop does not stop the parse.
            /// </summary>
            void PushScope(QSourceContext context)
            {
                try
                {
                    root.Script.PushScope(context);
                }
                catch (QScriptException exception)
                {
                    IssueError(exception);
                }
                catch (Exception exception)
                {
                    IssueError(new QParserException(context, exception.Message, exception));
                }
            }

            void PushScope(QSourceContext context, Guid id, string name, IQScriptScope value)
            {
                try
                {
                    root.Script.PushScope(context, id, name, value);
                }
                catch (QScriptException exception)
                {
                    IssueError(exception);
                }
                catch (Exception exception)
                {
                    IssueError(new QParserException(context, exception.Message, exception));
                }
            }

            void PopScope(QSourceContext context)
            {
                try
                {
                    root.Script.PopScope(context);
                }
                catch (QScriptException exception)
                {
                    IssueError(exception);
                }
                catch (Exception exception)
                {
                    IssueError(new QParserException(context, exception.Message, exception));
                }
            }
            
            /// <summary>
            /// Creates the document model and its first scope, chooses a paginator, loads the
            /// theme, then parses the document's children. Afterward it pops scopes, resolves
            /// references and validates the metadata.
            /// </summary>
            void ParseDocument()
            {
                var document = new QModelDocument(documentUri);
                root.Model = document;

                parentModel = document;

                var context = GetContext();
                PushScope(context);

                // Counts the scope just pushed. Named style redefinitions in the theme can raise
                // this count before it is saved as tempScopes below.
                parentScopes = 1;

                // A paginator already assigned is kept; the paging attribute is read only when
                // none exists.
                if (paginator == null)
                {
                    var pagination = reader.GetAttribute("paging");
                    // A missing paging value or core:default gives level 1, and core:allLevels
                    // gives int.MaxValue. core:level followed by exactly one digit from 1 to 9
                    // gives that level; for example, core:level3 has length 11 and ends in 3, so
                    // the result is 3. core:level10 fails the length test and falls back to 1 with
                    // an error.
                    if (pagination == null || pagination == "core:default")
                        paginator = new QPaginatorDefault(1);
                    else if (pagination.StartsWith("core:level", StringComparison.OrdinalIgnoreCase) && pagination.Length == "core:level".Length + 1 && "123456789".IndexOf(pagination["core:level".Length]) >= 0)
                        paginator = new QPaginatorDefault(int.Parse(pagination.Substring("core:level".Length)));
                    else if (pagination == "core:allLevels")
                        paginator = new QPaginatorDefault(int.MaxValue);
                    else
                    {
                        IssueError(new QParserException(context, string.Format(CoreResources.InvalidPaginator_Value, pagination)));
                        paginator = new QPaginatorDefault(1);
                    }
                }

                // The theme attribute follows the same resolution rules as a theme's parent
                // attribute.
                var themeFile = reader.GetAttribute("theme");
                if (themeFile == null)
                {
                    themeFile = defaultTheme;
                }
                else if (themeFile.StartsWith(predefinedThemeNamespace, StringComparison.OrdinalIgnoreCase))
                {
                    themeFile = predefinedThemePrefix + Path.ChangeExtension(themeFile.Substring(predefinedThemeNamespace.Length), ".xml");
                }
                else if (themeFile != "none")
                {
                    themeFile = GetAbsoluteUri(themeFile, false);
                }

                // The theme is parsed with the document as parentModel, before the document's own
                // attributes and styles. A parser error from the theme is reported here and is not
                // rethrown.
                if (!includedFiles.Contains(themeFile))
                {
                    includedFiles.Add(themeFile);
                    var lastUri = uri;
                    uri = themeFile;
                    try
                    {
                        using (var themeReader = GetDocumentReader(themeFile))
                            ParseThemeFile(themeReader);
                    }
                    catch (QParserException exception)
                    {
                        IssueError(exception);
                    }
                    catch (Exception exception)
                    {
                        IssueError(new QParserException(GetContext(), exception.Message, exception));
                    }
                    finally
                    {
                        uri = lastUri;
                    }
                }
                
                // Linked after the theme has loaded, so the link refers to the Documents style
                // that the theme may have defined.
                document.Style.AddLinkToStyles(QStyleKey.Documents, false);

                ParseStandardAttributes(document);

                // A second scope is pushed: it is named after the document when the document has a
                // name, otherwise it is anonymous.
                if (string.IsNullOrWhiteSpace(document.Name))
                    PushScope(context);
                else
                    PushScope(context, document.ID, document.Name, document);

                // tempScopes holds the first scope plus any theme-level redefinition scopes.
                // parentScopes restarts at 1 for the scope pushed just above.
                var tempScopes = parentScopes;
                parentScopes = 1;

                paginator.StartDocument(document);

                // An empty document element cannot contain the required metadata, so that error is
                // reported immediately.
                if (reader.IsEmptyElement)
                {
                    IssueError(new QParserException(context, string.Format(CoreResources.MissingElement_Name, "metadata")));
                }
                else
                {
                    try
                    {
                        // depth is raised so that top-level sections are constructed with depth 1.
                        ++depth;
                        ParseChildren(document, "document", ParseDocumentChild);
                    }
                    finally
                    {
                        --depth;
                    }
                }

                // Metadata is required; its absence is checked after all children have been
                // parsed.
                if (document.Metadata == null)
                    IssueError(new QParserException(context, string.Format(CoreResources.MissingElement_Name, "metadata")));

                // Document-level scopes are popped first. References are resolved while the first
                // scope and the theme scopes are still open, and those scopes are popped
                // afterward.
                var lastContext = GetContext();
                while (parentScopes-- > 0) PopScope(lastContext);

                ResolveReferences();

                while (tempScopes-- > 0) PopScope(lastContext);

                // The paginator is closed only after all scopes have been popped and references
                // have been applied.
                paginator.EndDocument(document);

                // Only text lengths are checked here. The title and creator must not be empty, and
                // the abstract must lie between AbstractMinLength and AbstractMaxLength inclusive.
                if (document.Metadata != null)
                {
                    if (document.Metadata.Title != null && document.Metadata.Title.Text.Length < 1)
                        IssueError(new QParserException(context, string.Format(CoreResources.TitleTooShort_Length, document.Metadata.Title.Text.Length)));
                    if (document.Metadata.Creator != null && document.Metadata.Creator.Text.Length < 1)
                        IssueError(new QParserException(context, string.Format(CoreResources.CreatorTooShort_Length, document.Metadata.Creator.Text.Length)));
                    if (document.Metadata.Abstract != null)
                    {
                        if (document.Metadata.Abstract.Text.Length < AbstractMinLength)
                            IssueError(new QParserException(context, string.Format(CoreResources.AbstractTooShort_Length, document.Metadata.Abstract.Text.Length)));
                        else if (document.Metadata.Abstract.Text.Length > AbstractMaxLength)
                            IssueError(new QParserException(context, string.Format(CoreResources.AbstractTooLong_Length, document.Metadata.Abstract.Text.Length)));
                    }
                }
            }
            
            /// <summary>
            /// Applies the references collected in the current list and clears it, so a second call
            /// applies nothing.
            /// </summary>
            void ResolveReferences()
            {
                foreach (var reference in references)
                    reference.Apply();
                references.Clear();
            }

            /// <summary>
            /// Reads the whole input, parses every element named document and reports any other
            /// element found at this level. A document yields pages only if the paginator produced
            /// at least one; otherwise DocumentEmpty is reported and root.Pages is left unset.
            /// </summary>
            void ParseDocumentRoot()
            {
                try
                {
                    while (skip || reader.Read())
                    {
                        var name = reader.LocalName;
                        skip = false;

                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            if (name == "document")
                            {
                                ParseDocument();
                            }
                            else
                            {
                                IssueError(new QParserException(reader, string.Format(CoreResources.UnrecognizedElementInDocument, name)));
                            }
                        }
                    }
                }
                catch (XmlException e)
                {
                    IssueError(new QParserException(reader, CoreResources.InvalidXML + ' ' + e.Message, e));
                }
                // Also covers input in which no document element was found, because then the
                // paginator was never created.
                if (paginator == null || paginator.Pages == null || !paginator.Pages.Any())
                {
                    IssueError(new QParserException(reader, CoreResources.DocumentEmpty));
                    return;
                }

                // The result is exposed only through root, with the pages and the page map both
                // taken from the paginator.
                root.Pages = paginator.Pages;
                root.PageMap = paginator.PageMap;
            }
        }
    }
}

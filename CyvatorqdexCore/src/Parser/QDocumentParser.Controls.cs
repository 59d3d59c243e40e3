/*
 * Builds document model objects from the XML reader's current element for network clients, motion
 * and location sensors, buttons, text inputs, containers, figures, images, paragraphs, sliders,
 * toggle switches and videos. Each Parse method creates a model under the current parentModel,
 * reads attributes, attaches it to its parent and registers it as a script variable when it has a
 * name, then parses child elements through a per-element child dispatcher. Script handlers come
 * either from attributes or from child elements whose text ReadScriptContent gathers into
 * codeBuilder and lineMaps. Script handlers are compiled with AddCallback and wrapped in
 * TryCallFunction when attached to model events. Containers and paragraphs temporarily replace
 * parentModel, and containers also manage the parentScopes counter. Elements reported to the
 * paginator are closed with EndSectionElement once their children are done.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Runtime.CompilerServices;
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
            /// Handles an onReceive child element of a client: its script text becomes a
            /// parameterless callback run on each OnReceive event. An empty or whitespace-only body
            /// attaches nothing.
            /// </summary>
            private void ParseOnReceive()
            {
                // lineMaps is cleared and refilled here, so it must be consumed by AddCallback
                // before the next script element is read.
                var source = ReadScriptContent(lineMaps);
                if (!string.IsNullOrWhiteSpace(source))
                {
                    var function = AddCallback(lineMaps, source);
                    ((QModelClient)parentModel).OnReceive += () =>
                    {
                        TryCallFunction(function);
                    };
                }
            }

            /// <summary>
            /// Handles an onError child element; the handler is registered only when the body has
            /// non-blank script.
            /// </summary>
            private void ParseOnError()
            {
                var source = ReadScriptContent(lineMaps);
                if (!string.IsNullOrWhiteSpace(source))
                {
                    // The callback is declared with "message", matching the single error value
                    // passed through TryCallFunction when OnError fires.
                    var function = AddCallback(lineMaps, source, "message");
                    ((IQModelError)parentModel).OnError += err =>
                    {
                        TryCallFunction(function, err);
                    };
                }
            }

            /// <summary>
            /// Child dispatcher for client elements, mapping each known handler tag to its parser.
            /// Unlike the other dispatchers here, an unknown name does not fall back to
            /// ParseStandardChild; it returns false.
            /// </summary>
            private bool ParseClientChild(string name, string endTag)
            {
                if (name == "onDocumentOpened")
                {
                    ParseOnDocumentOpened();
                }
                else if (name == "onActivePageChanged")
                {
                    ParseOnActivePageChanged();
                }
                else if (name == "onConnected")
                {
                    ParseOnConnected();
                }
                else if (name == "onDisconnected")
                {
                    ParseOnDisconnected();
                }
                else if (name == "onError")
                {
                    ParseOnError();
                }
                else if (name == "onReceive")
                {
                    ParseOnReceive();
                }
                else
                {
                    return false;
                }
                return true;
            }

            /// <summary>
            /// Creates a client model, reads its uri, timeout and handler attributes, hooks it to
            /// document closing, and then parses its child handler elements.
            /// </summary>
            private void ParseClient()
            {
                var parent = (IQModelGroup)parentModel;
                var model = new QModelClient(parent, 8192, 8192);
                ParseStandardAttributes(model);
                ParseOnDocumentOpenedAttribute();
                // Closing the document closes the client; TryInvokeAction wraps the call rather
                // than letting Close be called directly from the event.
                root.Model.OnDocumentClosed += () =>
                {
                    TryInvokeAction(model.Close);
                };
                ParseOnActivePageChangedAttribute();

                string value;
                // A missing uri is reported as an error but parsing continues with
                // defaultStreamUri, so the model always ends up with a uri string.
                if ((value = reader.GetAttribute("uri")) != null)
                {
                    // ValidateUri receives defaultStreamUri as its fallback for a value it cannot
                    // accept.
                    model.Uri = ValidateUri(value, defaultStreamUri).ToString();
                }
                else
                {
                    IssueError(new QParserException(GetContext(), string.Format(CoreResources.MissingAttributeValue_Name, "uri")));
                    model.Uri = defaultStreamUri.ToString();
                }
                if ((value = reader.GetAttribute("timeout")) != null)
                {
                    // ValidateDouble is given 0 as the fallback when the timeout text does not
                    // validate.
                    model.Timeout = ValidateDouble(value, 0);
                }
                // Attribute handlers use GetContext() as their source position, while handler
                // child elements use lineMaps. Both forms can be present, and each adds its own
                // subscription.
                if ((value = reader.GetAttribute("onConnected")) != null)
                {
                    var function = AddCallback(GetContext(), value);
                    model.OnConnected += () =>
                    {
                        TryCallFunction(function);
                    };
                }
                if ((value = reader.GetAttribute("onDisconnected")) != null)
                {
                    var function = AddCallback(GetContext(), value);
                    model.OnDisconnected += () =>
                    {
                        TryCallFunction(function);
                    };
                }
                if ((value = reader.GetAttribute("onReceive")) != null)
                {
                    var function = AddCallback(GetContext(), value);
                    model.OnReceive += () =>
                    {
                        TryCallFunction(function);
                    };
                }
                // The model is attached before AddVariable and ParseChildren run, so child
                // handlers cast parentModel to QModelClient.
                parent.AddChild(model);
                if (!string.IsNullOrWhiteSpace(model.Name))
                {
                    AddVariable(GetContext(), model.ID, model.Name, model);
                }
                ParseChildren(model, "client", ParseClientChild);
            }

            /// <summary>
            /// Child dispatcher shared by the motion sensors and location. onValueChanged is
            /// handled here, and any other name goes to ParseStandardChild.
            /// </summary>
            private bool ParseMotionSensorChild(string name, string endTag)
            {
                if (name == "onValueChanged")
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
            /// Shared parser for the accelerometer, gyroscope and magnetometer. createModel
            /// supplies the concrete sensor and tag is the end tag that ParseChildren stops at. The
            /// sensor is stopped when the document closes.
            /// </summary>
            private void ParseMotionSensor(Func<IQModelGroup, QModelMotionSensor> createModel, string tag)
            {
                var parent = (IQModelGroup)parentModel;
                var model = createModel(parent);
                ParseStandardAttributes(model);
                ParseOnDocumentOpenedAttribute();
                root.Model.OnDocumentClosed += () =>
                {
                    TryInvokeAction(model.Stop);
                };
                ParseOnActivePageChangedAttribute();

                string value;
                if ((value = reader.GetAttribute("onValueChanged")) != null)
                {
                    // The value passed to the script is the sensor reading delivered with
                    // OnValueChanged.
                    var function = AddCallback(GetContext(), value, "value");
                    model.OnValueChanged += sensorValue =>
                    {
                        TryCallFunction(function, sensorValue);
                    };
                }
                if ((value = reader.GetAttribute("reorient")) != null)
                {
                    // ValidateBoolean falls back to false, so an invalid reorient value leaves
                    // reorienting off.
                    model.Reorient = ValidateBoolean(value, false);
                }
                parent.AddChild(model);
                if (!string.IsNullOrWhiteSpace(model.Name))
                {
                    AddVariable(GetContext(), model.ID, model.Name, model);
                }
                ParseChildren(model, tag, ParseMotionSensorChild);
            }

            /// <summary>
            /// Each sensor wrapper differs only in the model type it constructs and the tag that
            /// closes the element.
            /// </summary>
            private void ParseAccelerometer()
            {
                ParseMotionSensor(parent => new QModelAccelerometer(parent), "accelerometer");
            }

            private void ParseGyroscope()
            {
                ParseMotionSensor(parent => new QModelGyroscope(parent), "gyroscope");
            }

            private void ParseMagnetometer()
            {
                ParseMotionSensor(parent => new QModelMagnetometer(parent), "magnetometer");
            }

            /// <summary>
            /// Location is parsed like a motion sensor, but accuracy has to be read before
            /// construction because QModelLocation takes it in its constructor. It has no reorient
            /// attribute.
            /// </summary>
            private void ParseLocation()
            {
                var parent = (IQModelGroup)parentModel;
                // Balanced serves as both the value when the attribute is absent and the fallback
                // from ValidateEnum, so an unrecognised accuracy also yields Balanced.
                var accuracy = QLocationAccuracy.Balanced;
                string value;
                if ((value = reader.GetAttribute("accuracy")) != null)
                {
                    accuracy = ValidateEnum(value, QLocationAccuracy.Balanced);
                }
                var model = new QModelLocation(parent, accuracy);
                ParseStandardAttributes(model);
                ParseOnDocumentOpenedAttribute();
                root.Model.OnDocumentClosed += () =>
                {
                    TryInvokeAction(model.Stop);
                };
                ParseOnActivePageChangedAttribute();

                if ((value = reader.GetAttribute("onValueChanged")) != null)
                {
                    var function = AddCallback(GetContext(), value, "value");
                    model.OnValueChanged += sensorValue =>
                    {
                        TryCallFunction(function, sensorValue);
                    };
                }
                parent.AddChild(model);
                if (!string.IsNullOrWhiteSpace(model.Name))
                {
                    AddVariable(GetContext(), model.ID, model.Name, model);
                }
                // It reuses the motion sensor dispatcher, so a location accepts the same
                // onValueChanged child handler.
                ParseChildren(model, "location", ParseMotionSensorChild);
            }

            /// <summary>
            /// Returns the element's text content together with a source context moved right by the
            /// element name's length plus one. For an element named "title", the column advances by
            /// 6. Reading the content moves the reader past the element.
            /// </summary>
            private string ReadElementContentAsString(out QSourceContext context)
            {
                context = GetContext();
                context.Column += reader.Name.Length + 1;    //1 for the closing '>'
                return reader.ReadElementContentAsString();
            }

            /// <summary>
            /// Gathers the text of a script element into one string and fills map with one entry
            /// per text node. Each entry pairs the script line on which that node starts with the
            /// node's document position. Reading stops at the first end element. An empty element
            /// gives an empty string and an empty map.
            /// </summary>
            private string ReadScriptContent(IList<QScriptLineMap> map)
            {
                string source = string.Empty;
                map.Clear();
                if (!reader.IsEmptyElement)
                {
                    bool finished = false;
                    // Script lines are counted from 1. If the first text node is "a\nb\n" and a
                    // CDATA node follows, the map gets (1, pos1) and then (3, pos2), because two
                    // newlines were counted in between.
                    long lineNumber = 1;
                    // codeBuilder is a shared field and is reset here, so nesting calls to this
                    // method would mix their script texts.
                    codeBuilder.Clear();
                    while (!finished && reader.Read())
                    {
                        switch (reader.NodeType)
                        {
                        case XmlNodeType.Text:
                        case XmlNodeType.CDATA:
                        // Whitespace nodes are kept so that their newlines still advance
                        // lineNumber and keep the line map aligned with the concatenated source.
                        case XmlNodeType.Whitespace:
                        case XmlNodeType.SignificantWhitespace:
                        {
                            // The entry is added before the node's newlines are counted, so it
                            // records the line on which this node begins.
                            map.Add(new QScriptLineMap(lineNumber, GetContext()));
                            var value = reader.Value;
                            codeBuilder.Append(value);
                            for (int i = 0; i < value.Length; i++)
                            {
                                if (value[i] == '\n')
                                {
                                    lineNumber += 1;
                                }
                            }
                            break;
                        }
                        case XmlNodeType.EndElement:
                        {
                            // Any end element stops the loop; other node types such as comments
                            // are skipped without adding text or a map entry.
                            finished = true;
                            break;
                        }}
                    }
                    source = codeBuilder.ToString();
                }
                return source;
            }

            /// <summary>
            /// Parses an onClick child element into a parameterless handler on the parent. The
            /// parent must implement IQClick, otherwise the cast throws.
            /// </summary>
            private void ParseOnClick()
            {
                var source = ReadScriptContent(lineMaps);
                if (!string.IsNullOrWhiteSpace(source))
                {
                    var function = AddCallback(lineMaps, source);
                    ((IQClick)parentModel).OnClick += () =>
                    {
                        TryCallFunction(function);
                    };
                }
            }

            /// <summary>
            /// Parses onTextChanged; the new text is passed to the script under the name "text".
            /// </summary>
            private void ParseOnTextChanged()
            {
                var source = ReadScriptContent(lineMaps);
                if (!string.IsNullOrWhiteSpace(source))
                {
                    var function = AddCallback(lineMaps, source, "text");
                    ((IQTextInput)parentModel).OnTextChanged += text =>
                    {
                        TryCallFunction(function, text);
                    };
                }
            }

            /// <summary>
            /// Parses an onValueChanged child element for any parent that exposes a value. The
            /// parent is checked against IQValue of float, int, bool and vector, in that order, and
            /// only the first match gets the handler. This lets sliders, switches and sensors share
            /// one handler parser.
            /// </summary>
            private void ParseOnValueChanged()
            {
                var source = ReadScriptContent(lineMaps);
                if (!string.IsNullOrWhiteSpace(source))
                {
                    var function = AddCallback(lineMaps, source, "value");
                    var model = parentModel;
                    if (model is IQValue<float> floatValue)
                    {
                        floatValue.OnValueChanged += value =>
                        {
                            TryCallFunction(function, value);
                        };
                    }
                    else if (model is IQValue<int> intValue)
                    {
                        intValue.OnValueChanged += value =>
                        {
                            TryCallFunction(function, value);
                        };
                    }
                    else if (model is IQValue<bool> boolValue)
                    {
                        boolValue.OnValueChanged += value =>
                        {
                            TryCallFunction(function, value);
                        };
                    }
                    else if (model is IQValue<vector> vectorValue)
                    {
                        vectorValue.OnValueChanged += value =>
                        {
                            TryCallFunction(function, value);
                        };}
                }
            }

            /// <summary>
            /// Child dispatcher for plain buttons, adding onClick on top of the standard children.
            /// </summary>
            private bool ParseButtonChild(string name, string endTag)
            {
                if (name == "onClick")
                {
                    ParseOnClick();
                }
                else
                {
                    return ParseStandardChild(name, endTag);
                }
                return true;
            }

            /// <summary>
            /// Shared button builder: createModel chooses the button type, style is the base style
            /// link, and parseChild handles nested elements. Choices and Options buttons also
            /// receive an alternating style, based on the number of children the parent already
            /// has.
            /// </summary>
            private void ParseGenericButton(Func<IQModelGroup, QModelButton> createModel, QStyleKey style, Func<string, string, bool> parseChild)
            {
                var parent = (IQModelGroup)parentModel;
                var model = createModel(parent);
                model.Style.AddLinkToStyles(style);
                if (style == QStyleKey.Choices || style == QStyleKey.Options)
                {
                    // The count is taken before AddChild. With 1 existing child, the new button is
                    // the second (1 & 1 == 1) and gets EvenChoices; with 0 or 2 existing, it is
                    // first or third and gets OddChoices.
                    if ((parent.Children.Count & 1) == 1)
                    {
                        model.Style.AddLinkToStyles(QStyleKey.EvenChoices);
                    }
                    else
                    {
                        model.Style.AddLinkToStyles(QStyleKey.OddChoices);
                    }
                }
                ParseStandardAttributes(model);
                ParseOnDocumentOpenedAttribute();

                string value;
                if ((value = reader.GetAttribute("content")) != null)
                {
                    model.Text = value;
                }
                if ((value = reader.GetAttribute("image")) != null)
                {
                    // The image path is resolved with GetAbsoluteUri before it is stored.
                    model.ImageSource = GetAbsoluteUri(value, true);
                }
                if ((value = reader.GetAttribute("onClick")) != null)
                {
                    var function = AddCallback(GetContext(), value);
                    model.OnClick += () =>
                    {
                        TryCallFunction(function);
                    };
                }
                parent.AddChild(model);
                if (!string.IsNullOrWhiteSpace(model.Name))
                {
                    AddVariable(GetContext(), model.ID, model.Name, model);
                }
                // The returned flag records whether the paginator accepted this element as a
                // section element, so EndSectionElement is called only for elements that were
                // begun.
                var notifyPaginator = NotifyPaginatorOfSectionElement(model, parent);
                ParseOnActivePageChangedAttribute();
                // reader.LocalName is still the button's own tag at this point, so ParseChildren
                // stops at this element's end tag whatever the button kind.
                ParseChildren(model, reader.LocalName, parseChild);
                if (notifyPaginator)
                {
                    paginator.EndSectionElement(model);
                }
            }

            /// <summary>
            /// Plain buttons use the generic builder with the Buttons style, which never triggers
            /// the Choices/Options parity styling.
            /// </summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            private void ParseButton()
            {
                ParseGenericButton(parent => new QModelButton(parent), QStyleKey.Buttons, ParseButtonChild);
            }

            /// <summary>
            /// A content child element sets the parent's text only when the parent implements
            /// IQModelMutableText. For any other parent the text is still read, which consumes the
            /// element, but it is then dropped.
            /// </summary>
            private void ParseContent()
            {
                var value = ParseTextContent();
                if (parentModel is IQModelMutableText mutableText)
                {
                    mutableText.Text = value;
                }
            }

            /// <summary>
            /// Unlike ParseContent, the parent is cast without a check, so a placeholder element is
            /// only valid under a text input model.
            /// </summary>
            private void ParsePlaceholder()
            {
                ((IQModelTextInput)parentModel).PlaceholderText = ParseTextContent();
            }

            /// <summary>
            /// Child dispatcher for text inputs: content, placeholder and onTextChanged, with
            /// everything else passed to ParseStandardChild.
            /// </summary>
            private bool ParseTextInputChild(string name, string endTag)
            {
                if (name == "content")
                {
                    ParseContent();
                }
                else if (name == "placeholder")
                {
                    ParsePlaceholder();
                }
                else if (name == "onTextChanged")
                {
                    ParseOnTextChanged();
                }
                else
                {
                    return ParseStandardChild(name, endTag);
                }
                return true;
            }

            /// <summary>
            /// Builds a text input whose closing tag is given by endTag, letting single-line and
            /// multi-line variants share this code. The spelling attribute has to be read first
            /// because spell checking is a constructor argument.
            /// </summary>
            private void ParseTextInput(string endTag, bool isMultiline = true)
            {
                var parent = (IQModelGroup)parentModel;
                // Spell checking is on when the attribute is absent, and ValidateBoolean also
                // falls back to true for an invalid value.
                bool hasSpellCheckEnabled = true;
                string value;
                if ((value = reader.GetAttribute("spelling")) != null)
                {
                    hasSpellCheckEnabled = ValidateBoolean(value, true);
                }
                var model = new QModelTextInput(parent, hasSpellCheckEnabled)
                {
                    IsMultiline = isMultiline
                };
                model.Style.AddLinkToStyles(QStyleKey.TextInputs);
                ParseStandardAttributes(model);
                ParseOnDocumentOpenedAttribute();
                // Attribute content and placeholder are applied before ParseChildren, so content
                // or placeholder child elements replace them.
                if ((value = reader.GetAttribute("content")) != null)
                {
                    model.Text = value;
                }
                if ((value = reader.GetAttribute("placeholder")) != null)
                {
                    model.PlaceholderText = value;
                }
                if ((value = reader.GetAttribute("onTextChanged")) != null)
                {
                    var function = AddCallback(GetContext(), value, "text");
                    model.OnTextChanged += text =>
                    {
                        TryCallFunction(function, text);
                    };
                }
                parent.AddChild(model);
                if (!string.IsNullOrWhiteSpace(model.Name))
                {
                    AddVariable(GetContext(), model.ID, model.Name, model);
                }
                var notifyPaginator = NotifyPaginatorOfSectionElement(model, parent);
                ParseOnActivePageChangedAttribute();
                ParseChildren(model, endTag, ParseTextInputChild);
                if (notifyPaginator)
                {
                    paginator.EndSectionElement(model);
                }
            }

            /// <summary>
            /// Attaches a container model, opens a script scope for it, and parses its children
            /// with parentModel set to the container. It then closes scopes and ends the paginator
            /// section. The scope is named and holds the container as a variable only when the
            /// container has a name.
            /// </summary>
            private void ParseContainer(IQModelGroup parent, IQModelGroup model, Func<string, string, bool> parseChild, bool notifyPaginator = true)
            {
                parent.AddChild(model);
                if (string.IsNullOrWhiteSpace(model.Name))
                {
                    PushScope(GetContext());
                }
                else
                {
                    PushScope(GetContext(), model.ID, model.Name, model);
                }
                if (notifyPaginator)
                {
                    // When the caller allows notification, the flag is overwritten with the
                    // paginator's answer, so a container that was not accepted is never ended.
                    notifyPaginator = NotifyPaginatorOfSectionElement(model, parent);
                }
                var previousParentScopes = parentScopes;
                // parentScopes counts the scopes to pop when this container finishes. It starts at
                // 1 for the scope pushed above, and the loop below pops as many scopes as the
                // counter holds after the children have been parsed.
                parentScopes = 1;
                try
                {
                    try
                    {
                        parentModel = model;
                        ParseChildren(model, reader.LocalName, parseChild);
                    }
                    finally
                    {
                        // parentModel is restored in a finally block so an exception thrown while
                        // parsing the children does not leave later siblings attached to this
                        // container.
                        parentModel = parent;
                    }
                    // With parentScopes at 3, the loop calls PopScope three times and leaves the
                    // counter at -1; the outer finally then restores the enclosing container's
                    // count.
                    while (parentScopes-- > 0)
                    {
                        PopScope(GetContext());
                    }
                }
                finally
                {
                    parentScopes = previousParentScopes;
                }
                if (notifyPaginator)
                {
                    paginator.EndSectionElement(model);
                }
            }

            /// <summary>
            /// A stack is a container using block-element children. An absent orientation keeps the
            /// model's own default, and an invalid one falls back to Vertical.
            /// </summary>
            private void ParseStack()
            {
                var parent = (IQModelGroup)parentModel;
                var model = new QModelStackLayout(parent);
                model.Style.AddLinkToStyles(QStyleKey.Stacks);
                ParseStandardAttributes(model);
                ParseOnDocumentOpenedAttribute();
                ParseOnActivePageChangedAttribute();
                string value;
                if ((value = reader.GetAttribute("orientation")) != null)
                {
                    model.Orientation = ValidateEnum(value, QLayout.Orientation.Vertical);
                }
                ParseContainer(parent, model, ParseBlockElements);
            }

            /// <summary>
            /// Figure children are tried as block elements first; only a name that
            /// ParseBlockElements rejects can be taken as the figure's title.
            /// </summary>
            private bool ParseFigureChild(string name, string endTag)
            {
                if (!ParseBlockElements(name, endTag))
                {
                    if (name == "title")
                    {
                        ParseTitle(false);
                    }
                    else
                    {
                        return false;
                    }
                }
                return true;
            }

            /// <summary>
            /// Builds a figure container and requires a title child, checking for it only after all
            /// children have been parsed.
            /// </summary>
            private void ParseFigure()
            {
                var parent = (IQModelGroup)parentModel;
                var model = new QModelFigure(parent);
                model.Style.AddLinkToStyles(QStyleKey.Figures);
                ParseStandardAttributes(model);
                ParseOnDocumentOpenedAttribute();
                ParseOnActivePageChangedAttribute();
                //Since we may notify the paginator of the figure definition prior for the figure tag to be parsed,
                // a figure with missing title will not be notified of the error until post-parsing.
                var context = GetContext();
                ParseContainer(parent, model, ParseFigureChild);
                if (model.Title == null)
                {
                    IssueError(new QParserException(context, string.Format(CoreResources.MissingElement_Name, "title")));
                }
            }

            /// <summary>
            /// Builds an image model and returns it so callers can use the instance. Setting
            /// notifyPaginator to false keeps it out of pagination sections.
            /// </summary>
            private IQModelImage ParseImage(bool notifyPaginator = true)
            {
                var parent = (IQModelGroup)parentModel;
                var model = new QModelImage(parent, uri);
                model.Style.AddLinkToStyles(QStyleKey.Images);

                string value;
                // inspect is read before ParseStandardAttributes and defaults to true on an
                // invalid value.
                if ((value = reader.GetAttribute("inspect")) != null)
                {
                    model.InspectEnabled = ValidateBoolean(value, true);
                }
                ParseStandardAttributes(model);
                ParseOnDocumentOpenedAttribute();
                // The variable is registered before src and alt are read and before the model
                // joins its parent.
                if (!string.IsNullOrWhiteSpace(model.Name))
                {
                    AddVariable(GetContext(), model.ID, model.Name, model);
                }
                // A missing src is reported as an error and null is stored as the source; a
                // present src is stored in its absolute form.
                if ((value = reader.GetAttribute("src")) == null)
                {
                    IssueError(new QParserException(GetContext(), string.Format(CoreResources.MissingAttributeValue_Name, "src")));
                }
                else
                {
                    value = GetAbsoluteUri(value, true);
                }
                model.ImageSource = value;
                if ((value = reader.GetAttribute("alt")) != null)
                {
                    model.AlternateText = value;
                }
                parent.AddChild(model);
                if (notifyPaginator)
                {
                    notifyPaginator = NotifyPaginatorOfSectionElement(model, parent);
                }
                ParseOnActivePageChangedAttribute();
                // Images accept only the standard children and end at the "image" tag.
                ParseChildren(model, "image", ParseStandardChild);
                if (notifyPaginator)
                {
                    paginator.EndSectionElement(model);
                }
                return model;
            }

            /// <summary>
            /// Records text for later processing as a reference. Without dynamic spans, the text is
            /// applied to the model at once and the reference gets null text. With spans, the
            /// formatted text and spans stay in the reference and are not applied here.
            /// </summary>
            private void SetModelText(QSourceContext context, QModelText model, QFormattedText text, List<QFormattedDynamicSpan>  dynamicSpans)
            {
                if (dynamicSpans is null || !dynamicSpans.Any())
                {
                    model.SetFormattedText(text);
                    text = null;
                }
                var reference = new QParserReferenceText(context, model, text, dynamicSpans);
                references.Add(reference);
            }

            /// <summary>
            /// Builds a text model, attaches it to parentModel, parses its mixed inline content
            /// with the model itself as parentModel, and returns it. isMultiline, key and
            /// notifyPaginator let headings or single-line text reuse this path.
            /// </summary>
            private IQModelText ParseParagraph(bool isMultiline = true, QStyleKey key = QStyleKey.Paragraphs, bool notifyPaginator = true)
            {
                var model = new QModelText(parentModel, documentUri, uri)
                {
                    IsMultiline = isMultiline
                };
                model.Style.AddLinkToStyles(key);
                ParseStandardAttributes(model);
                ((IQModelGroup)parentModel).AddChild(model);
                // The context is captured before the content is read, so variable and reference
                // errors point at the paragraph's opening tag rather than its end.
                var errorContext = GetContext();
                if (!string.IsNullOrWhiteSpace(model.Name))
                {
                    AddVariable(errorContext, model.ID, model.Name, model);
                }
                if (notifyPaginator)
                {
                    notifyPaginator = NotifyPaginatorOfSectionElement(model, parentModel);
                }
                // While the content is parsed, parentModel is the paragraph, so inline elements
                // created inside attach to it. The outer parent is restored in the finally block.
                var previousParentModel = parentModel;
                try
                {
                    parentModel = model;
                    var text = ParseMixedContent(out var dynamicSpans);
                    SetModelText(errorContext, model, text, dynamicSpans);
                }
                finally
                {
                    parentModel = previousParentModel;
                }
                if (notifyPaginator)
                {
                    paginator.EndSectionElement(model);
                }
                return model;
            }

            /// <summary>
            /// Child dispatcher for sliders, adding onValueChanged to the standard children.
            /// </summary>
            private bool ParseSliderChild(string name, string endTag)
            {
                if (name == "onValueChanged")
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
            /// Builds a slider, validating its range before applying the value and the handler.
            /// </summary>
            private void ParseSlider()
            {
                var parent = (IQModelGroup)parentModel;
                var model = new QModelSlider(parent);
                model.Style.AddLinkToStyles(QStyleKey.Sliders);
                ParseStandardAttributes(model);
                ParseOnDocumentOpenedAttribute();
                // Missing min or max attributes keep the model's current bounds; invalid ones fall
                // back to 0 and 1.
                var minValue = model.MinValue;
                string value;
                if ((value = reader.GetAttribute("min")) != null)
                {
                    minValue = ValidateFloat(value, 0);
                }
                var maxValue = model.MaxValue;
                if ((value = reader.GetAttribute("max")) != null)
                {
                    maxValue = ValidateFloat(value, 1f);
                }
                // Both bounds are applied together only when min < max. For example, min="5"
                // max="2" raises an error and both bounds stay as they were. An equal pair such as
                // 3 and 3 is also rejected.
                if (minValue < maxValue)
                {
                    model.MinValue = minValue;
                    model.MaxValue = maxValue;
                }
                else
                {
                    IssueError(new QParserException(GetContext(), string.Format(CoreResources.MinimumValueExceedsMaximum_Minimum_Maximm, minValue, maxValue)));
                }
                // Value is set after the range, so it is applied against the validated bounds, or
                // against the defaults if the range was rejected.
                if ((value = reader.GetAttribute("value")) != null)
                {
                    model.Value = ValidateFloat(value, 0);
                }
                if ((value = reader.GetAttribute("onValueChanged")) != null)
                {
                    var function = AddCallback(GetContext(), value, "value");
                    model.OnValueChanged += sliderValue =>
                    {
                        TryCallFunction(function, sliderValue);
                    };
                }
                parent.AddChild(model);
                if (!string.IsNullOrWhiteSpace(model.Name))
                {
                    AddVariable(GetContext(), model.ID, model.Name, model);
                }
                var notifyPaginator = NotifyPaginatorOfSectionElement(model, parent);
                ParseOnActivePageChangedAttribute();
                ParseChildren(model, "slider", ParseSliderChild);
                if (notifyPaginator)
                {
                    paginator.EndSectionElement(model);
                }
            }

            /// <summary>
            /// Child dispatcher for toggle switches, adding onValueChanged to the standard
            /// children.
            /// </summary>
            private bool ParseToggleSwitchChild(string name, string endTag)
            {
                if (name == "onValueChanged")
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
            /// Builds a toggle switch with a boolean value, an optional handler, and on/off labels.
            /// The element ends at the "toggle" tag.
            /// </summary>
            private void ParseToggleSwitch()
            {
                var parent = (IQModelGroup)parentModel;
                var model = new QModelSwitch(parent);
                model.Style.AddLinkToStyles(QStyleKey.ToggleSwitches);
                ParseStandardAttributes(model);
                ParseOnDocumentOpenedAttribute();
                string value;
                if ((value = reader.GetAttribute("value")) != null)
                {
                    model.Value = ValidateBoolean(value, false);
                }
                if ((value = reader.GetAttribute("onValueChanged")) != null)
                {
                    var function = AddCallback(GetContext(), value, "value");
                    model.OnValueChanged += switchValue =>
                    {
                        TryCallFunction(function, switchValue);
                    };
                }
                // on and off are assigned unconditionally, so an absent attribute sets the label
                // to null.
                model.TextOn = reader.GetAttribute("on");
                model.TextOff = reader.GetAttribute("off");
                parent.AddChild(model);
                if (!string.IsNullOrWhiteSpace(model.Name))
                {
                    AddVariable(GetContext(), model.ID, model.Name, model);
                }
                var notifyPaginator = NotifyPaginatorOfSectionElement(model, parent);
                ParseOnActivePageChangedAttribute();
                ParseChildren(model, "toggle", ParseToggleSwitchChild);
                if (notifyPaginator)
                {
                    paginator.EndSectionElement(model);
                }
            }

            /// <summary>
            /// Child dispatcher for videos, covering onDuration and onStateChanged, with other
            /// names passed to ParseStandardChild.
            /// </summary>
            private bool ParseVideoChild(String name, String endTag)
            {
                if (name == "onDuration")
                {
                    ParseOnDuration();
                }
                else if (name == "onStateChanged")
                {
                    ParseOnStateChanged();
                }
                else
                {
                    return ParseStandardChild(name, endTag);
                }
                return true;
            }

            /// <summary>
            /// Builds a video model, following the same src/alt handling as ParseImage but always
            /// notifying the paginator. It has no handler attributes of its own, so handlers come
            /// only from child elements.
            /// </summary>
            private void ParseVideo()
            {
                var parent = (IQModelGroup)parentModel;
                var model = new QModelVideo(parent, uri);
                model.Style.AddLinkToStyles(QStyleKey.Videos);
                ParseStandardAttributes(model);
                ParseOnDocumentOpenedAttribute();
                if (!string.IsNullOrWhiteSpace(model.Name))
                {
                    AddVariable(GetContext(), model.ID, model.Name, model);
                }
                string value;
                // A missing src is reported but parsing continues, and null is stored as the
                // source.
                if ((value = reader.GetAttribute("src")) == null)
                {
                    IssueError(new QParserException(GetContext(), string.Format(CoreResources.MissingAttributeValue_Name, "src")));
                }
                else
                {
                    value = GetAbsoluteUri(value, true);
                }
                model.Source = value;
                if ((value = reader.GetAttribute("alt")) != null)
                {
                    model.AlternateText = value;
                }
                parent.AddChild(model);
                var notifyPaginator = NotifyPaginatorOfSectionElement(model, parent);
                ParseOnActivePageChangedAttribute();
                ParseChildren(model, "video", ParseVideoChild);
                if (notifyPaginator)
                {
                    paginator.EndSectionElement(model);
                }
            }
        }
    }
}

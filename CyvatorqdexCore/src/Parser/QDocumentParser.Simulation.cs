/*
 * Builds the model tree for the simulation parts of a Q document: the <simulation> and <stream>
 * roots, each <solver> and the blocks and wires nested inside a solver. ParseSimulation creates
 * the simulation, reads its attributes and dispatches children through ParseSimulationChild. A
 * <solver> stores itself in the shared `solver` field, which every block parser passes to the
 * systems it builds and which GetReferencedSignal searches to resolve wire references. Block
 * parsers read attributes with defaults, attach the block to the group in parentModel, register
 * named blocks as variables and recurse through ParseChildren. Composite elements parse their
 * children before wiring them, so the wiring step sees the finished child list.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using Cyvator.qdex.Core.Bindings;
using Cyvator.qdex.Core.Models;
using Cyvator.qdex.Core.Numerics;
using Cyvator.qdex.Core.Scripting;
using Cyvator.qdex.Core.Services;
using Cyvator.qdex.Core.Utilities;
using System.Linq;

namespace Cyvator.qdex.Core.Parser
{
    /// <summary>
    /// Parser to parse Q files of type 'Simulation'.
    /// </summary>
    public partial class QDocumentParser : IQParser
    {
        private partial class DocumentParser : QDocumentParserBase
        {
            /// <summary>
            /// Builds a multiplexer from an optional `inputs` count and its child systems. The
            /// children are first collected in a throwaway QModelGroup, so the input count is known
            /// before the QModelSystemMultiplexer is constructed. Only the new system, not the
            /// holder group, ends up in the model tree.
            /// </summary>
            private void ParseSystemMultiplexer()
            {
                // Null when the parent is not a group. In that case the finished system is never
                // attached to a parent and is only reachable through a registered variable.
                IQModelGroup parentGroup = parentModel as IQModelGroup;
                // Taken before ParseChildren advances the reader, and reused later for the count
                // error and for variable registration.
                QSourceContext context = GetContext();
                // Int32.MaxValue means "not given". It is also the fallback passed to
                // ValidatePort, so a non-integer or a value below 1 is treated like a missing
                // attribute.
                int numberOfSubsystems = Int32.MaxValue;
                string inputString = reader.GetAttribute("inputs");
                if (inputString != null)
                {
                    // define <multiplexer inputs="2">
                    numberOfSubsystems = ValidatePort(inputString, Int32.MaxValue);
                }

                // add <multiplexer> as a group
                QModelGroup group = new QModelGroup(parentModel);
                // The holder group receives the element's name and ID here, and they are copied
                // onto the real system below.
                ParseSystemAttributes(group);

                // parse children
                ParseChildren(group, "mux", ParseSystemChild);

                // verify the multiplexer's subsystem count
                if (group.Children.Count > 0)
                {
                    // The count check only runs when inputs were given explicitly. For example,
                    // inputs="2" with three children reports an error citing 2, and the next line
                    // then lets the child count of 3 win.
                    if ((numberOfSubsystems != Int32.MaxValue) && (numberOfSubsystems != group.Children.Count))
                    {
                        // define <multiplexer inputs="2">:[n] : n != 2
                        IssueError(new QParserException(context, string.Format(CoreResources.WrongNumberOfSubsystems_Name_NumSubsystems, "multiplexer", numberOfSubsystems)));
                    }
                    // When there are children, their count always decides the number of inputs,
                    // even after a mismatch error.
                    numberOfSubsystems = group.Children.Count;
                }
                else if (numberOfSubsystems == Int32.MaxValue)
                {
                    // With no children and no attribute the multiplexer gets 2 inputs. With no
                    // children but inputs="4", the attribute value 4 is kept.
                    numberOfSubsystems = 2;
                }

                // create the multiplexer system and wire subsystem outputs to it
                QModelSystemMultiplexer system = new QModelSystemMultiplexer(solver, numberOfSubsystems);
                system.Name = group.Name;
                system.ID = group.ID;
                // When there are no children the loop does nothing, and the inputs stay
                // unconnected.
                for (int i = 0; i < group.Children.Count; ++i)
                {
                    // Every child must implement IQModelWire. Any other child type makes this cast
                    // throw InvalidCastException.
                    IQModelWire model = (IQModelWire)group.Children[i];
                    // Connects child i to multiplexer input i, with 0 as the child-side index, so
                    // child order in the markup fixes input order.
                    system.SetInputSignals(i, model, 0);
                }

                // register the multiplexer system with the current scope
                if (!string.IsNullOrWhiteSpace(system.Name))
                {
                    // Only named systems become variables. Unnamed ones exist only as children in
                    // the tree.
                    AddVariable(context, system.ID, system.Name, system);
                }

                // add <mux> to its parent
                if (parentGroup != null)
                {
                    // The system, not the holder group, is added, so the group and its child list
                    // are dropped here.
                    parentGroup.AddChild(system);
                }
            }

            /// <summary>
            /// Builds a demultiplexer from an optional `outputs` integer vector and its child
            /// systems. A one-element vector gives the number of outputs. A longer vector gives one
            /// size per output, and its length must match the child count. Children are parsed into
            /// a holder group first, as in the multiplexer.
            /// </summary>
            private void ParseSystemDemultiplexer()
            {
                IQModelGroup parentGroup = parentModel as IQModelGroup;
                QSourceContext context = GetContext();
                // Stays null when the attribute is absent. The child count then supplies the sizes
                // below.
                int[] portSizes = null;
                string outputString = reader.GetAttribute("outputs");
                if (outputString != null)
                {
                    // define <demultiplexer outputs="2">:[1]
                    portSizes = ValidateIntegerVector(outputString, 1).ToArray();
                }

                // add <demultiplexer> as a group
                QModelGroup group = new QModelGroup(parentModel);
                ParseSystemAttributes(group);

                // parse children
                ParseChildren(group, "demux", ParseSystemChild);

                // verify the demultiplexer's subsystem count
                if (portSizes == null)
                {
                    // Without the attribute the demux gets one entry holding the child count. For
                    // example, three children give {3}, and no children give {0}.
                    portSizes = new int[] { group.Children.Count };
                }
                else if (group.Children != null && group.Children.Count > 0)
                {
                    // For a single value the child count must equal that value. For example,
                    // outputs="2" with three children reports an error citing 2. Unlike the
                    // multiplexer, portSizes is not adjusted afterwards.
                    if ((portSizes.Length == 1) && (group.Children.Count != portSizes[0]))
                    {
                        // define <demultiplexer outputs="2">:[n] : n != 2
                        IssueError(new QParserException(context, string.Format(CoreResources.WrongNumberOfSubsystems_Name_NumSubsystems, "demultiplexer", portSizes[0])));
                    }
                    else if ((portSizes.Length > 1) && (group.Children.Count != portSizes.Length))
                    {
                        // For several sizes the child count must equal the number of sizes. For
                        // example, two sizes with three children report an error citing 2.
                        IssueError(new QParserException(context, string.Format(CoreResources.WrongNumberOfSubsystems_Name_NumSubsystems, "demultiplexer", portSizes.Length)));
                    }
                }

                // create the demultiplexer system and wire subsystem inputs to it
                QModelSystemDemultiplexer system = new QModelSystemDemultiplexer(solver, portSizes);
                // Name and ID come from the holder group, which ParseSystemAttributes filled.
                system.Name = group.Name;
                system.ID = group.ID;
                // Children beyond the number of ports are still wired after a mismatch error.
                for (int i = 0; i < group.Children.Count; ++i)
                {
                    IQModelWire model = (IQModelWire)group.Children[i];
                    // Each child's input 0 is taken from demultiplexer index i, which is the
                    // reverse direction of the multiplexer wiring.
                    model.SetInputSignals(0, system, i);
                }

                // register the demultiplexer system with the current scope
                if (!string.IsNullOrWhiteSpace(system.Name))
                {
                    // Registered under the holder group's name, so references use the name written
                    // on the element.
                    AddVariable(context, system.ID, system.Name, system);
                }

                // add <demux> to its parent
                if (parentGroup != null)
                {
                    // As with the multiplexer, the group is discarded and only the system joins
                    // the parent.
                    parentGroup.AddChild(system);
                }
            }

            /// <summary>
            /// Builds a ramp from `amplitude` (default 1) and `bias` (default 0). Unlike mux and
            /// demux, the element is constructed first, attached and registered, and only then are
            /// its children parsed into it with ParseStandardSystemChild.
            /// </summary>
            private void ParseSystemRamp()
            {
                // Null when the parent is not a group, in which case the ramp is not attached
                // anywhere.
                IQModelGroup parentGroup = parentModel as IQModelGroup;

                vector amplitude;
                string outputString = reader.GetAttribute("amplitude");
                // A blank or whitespace-only attribute counts as missing here, whereas the
                // multiplexer only checks for null.
                if (!string.IsNullOrWhiteSpace(outputString))
                {
                    // define <ramp amplitude="1">:[1]
                    amplitude = ValidateVector(outputString, 1.0, ValidateDouble);
                }
                else
                {
                    // One-element vector holding 1.0, used when no amplitude is written.
                    amplitude = vector.dense(1, 1.0);
                }

                vector bias;
                outputString = reader.GetAttribute("bias");
                if (!string.IsNullOrWhiteSpace(outputString))
                {
                    // define <ramp bias="2">:[1]
                    bias = ValidateVector(outputString, 0.0, ValidateDouble);
                }
                else
                {
                    // One-element vector holding 0.0, so the ramp has no offset by default.
                    bias = vector.dense(1, 0.0);
                }

                QParserSystemRamp element = new QParserSystemRamp(solver, amplitude, bias);
                // Reads the element's own attributes such as name and ID, which the registration
                // below depends on.
                ParseSystemAttributes(element);

                if (parentGroup != null)
                {
                    parentGroup.AddChild(element);
                }

                if (!string.IsNullOrWhiteSpace(element.Name))
                {
                    // Registration happens before the children are parsed.
                    AddVariable(GetContext(), element.ID, element.Name, element);
                }

                // "ramp" is the end tag that stops child parsing.
                ParseChildren(element, "ramp", ParseStandardSystemChild);
            }

            /// <summary>
            /// Shared parser for sine, square, triangle, sawtooth and signalGenerator. `tag` is the
            /// end tag for ParseChildren. `waveform` is the shape to use, and only when
            /// `configurable` is true may a `waveform` attribute replace it. Each numeric setting
            /// is a vector that defaults to a single element.
            /// </summary>
            private void ParseSystemWaveform(
                string tag,
                QWaveformType waveform,
                bool configurable = false)
            {
                // Null when the parent is not a group. The generator is then built but not
                // attached.
                IQModelGroup parentGroup = parentModel as IQModelGroup;

                string inputString;
                // For the fixed-shape tags any `waveform` attribute is ignored. Only
                // signalGenerator passes true.
                if (configurable)
                {
                    // Read only for signalGenerator.
                    inputString = reader.GetAttribute("waveform");
                    // A blank value keeps the waveform the caller passed in.
                    if (!string.IsNullOrWhiteSpace(inputString))
                    {
                        // define <signalGenerator waveform="sine"> || <signalGenerator waveform="square"> || <signalGenerator waveform="sawtooth"> || <signalGenerator waveform="triangle">
                        waveform = ValidateEnum(inputString, waveform);
                    }
                }

                // Amplitude defaults to 1.
                vector amplitude;
                inputString = reader.GetAttribute("amplitude");
                if (!string.IsNullOrWhiteSpace(inputString))
                {
                    // define <sine amplitude="1">:[1]
                    amplitude = ValidateVector(inputString, 1.0, ValidateDouble);
                }
                else
                {
                    // Default used when amplitude is blank or absent.
                    amplitude = vector.dense(1, 1.0);
                }

                // Frequency defaults to 1.
                vector frequency;
                inputString = reader.GetAttribute("frequency");
                if (!string.IsNullOrWhiteSpace(inputString))
                {
                    // define <sine frequency="1">:[1]
                    frequency = ValidateVector(inputString, 1.0, ValidateDouble);
                }
                else
                {
                    // Default used when frequency is blank or absent.
                    frequency = vector.dense(1, 1.0);
                }

                // Phase defaults to 0.
                vector phase;
                inputString = reader.GetAttribute("phase");
                if (!string.IsNullOrWhiteSpace(inputString))
                {
                    // define <sine phase="1">:[1]
                    phase = ValidateVector(inputString, 0.0, ValidateDouble);
                }
                else
                {
                    // Default used when phase is blank or absent.
                    phase = vector.dense(1, 0.0);
                }

                // Bias defaults to 0.
                vector bias;
                inputString = reader.GetAttribute("bias");
                if (!string.IsNullOrWhiteSpace(inputString))
                {
                    // define <sine bias="2">:[1]
                    bias = ValidateVector(inputString, 0.0, ValidateDouble);
                }
                else
                {
                    // Default used when bias is blank or absent.
                    bias = vector.dense(1, 0.0);
                }

                // Each of the four vectors is passed as read, whatever its length.
                QParserSystemSignalGenerator element = new QParserSystemSignalGenerator(solver, waveform, amplitude, frequency, phase, bias);
                // Reads the element's own attributes such as name and ID.
                ParseSystemAttributes(element);

                if (parentGroup != null)
                {
                    parentGroup.AddChild(element);
                }

                if (!string.IsNullOrWhiteSpace(element.Name))
                {
                    // Only named generators are registered as variables.
                    AddVariable(GetContext(), element.ID, element.Name, element);
                }

                // Uses the caller's tag, so a <square> element is closed by its own end tag.
                ParseChildren(element, tag, ParseStandardSystemChild);
            }

            /// <summary>
            /// Builds a transfer function from `num` and `den` coefficient vectors. When an
            /// attribute is present, 0.0 is handed to ValidateVector as its fallback. When it is
            /// absent or blank, a single 1.0 is used, so with neither attribute the block is 1/1.
            /// </summary>
            private void ParseSystemTransferFunction()
            {
                // Null when the parent is not a group, leaving the block unattached.
                IQModelGroup parentGroup = parentModel as IQModelGroup;

                vector numerator;
                string inputString = reader.GetAttribute("num");
                if (!string.IsNullOrWhiteSpace(inputString))
                {
                    // define <tf num="1">?
                    numerator = ValidateVector(inputString, 0.0, ValidateDouble);
                }
                else
                {
                    // A missing numerator becomes the single coefficient 1.0.
                    numerator = vector.dense(1, 1.0);
                }

                vector denominator;
                inputString = reader.GetAttribute("den");
                if (!string.IsNullOrWhiteSpace(inputString))
                {
                    // define <tf den="1">?
                    denominator = ValidateVector(inputString, 0.0, ValidateDouble);
                }
                else
                {
                    // A missing denominator also becomes 1.0, which avoids an empty or zero
                    // denominator by default.
                    denominator = vector.dense(1, 1.0);
                }

                // Coefficient order and length checks, if any, are left to the constructor.
                QParserSystemTransferFunction element = new QParserSystemTransferFunction(solver, numerator, denominator);
                ParseSystemAttributes(element);

                if (parentGroup != null)
                {
                    parentGroup.AddChild(element);
                }

                if (!string.IsNullOrWhiteSpace(element.Name))
                {
                    // Registration precedes child parsing, as in the other leaf blocks.
                    AddVariable(GetContext(), element.ID, element.Name, element);
                }

                // The end tag is "transferFunction".
                ParseChildren(element, "transferFunction", ParseStandardSystemChild);
            }

            /// <summary>
            /// Builds an integrator with optional `initial`, `min` and `max` vectors and a `reset`
            /// edge type. Unlike the other blocks, a missing vector stays null rather than getting
            /// a default, so the constructor receives null for anything not written.
            /// </summary>
            private void ParseSystemIntegrator()
            {
                // Null when the parent is not a group.
                IQModelGroup parentGroup = parentModel as IQModelGroup;

                // Null means no initial value was written.
                vector initial = null;
                string inputString = reader.GetAttribute("initial");
                if (!string.IsNullOrWhiteSpace(inputString))
                {
                    // define <integrator initial="1">:[1]
                    initial = ValidateVector(inputString, 0.0, ValidateDouble);
                }

                // Null means no lower limit was written.
                vector minimum = null;
                inputString = reader.GetAttribute("min");
                if (!string.IsNullOrWhiteSpace(inputString))
                {
                    // define <integrator min="1">:[1]
                    minimum = ValidateVector(inputString, 0.0, ValidateDouble);
                }

                // Null means no upper limit was written.
                vector maximum = null;
                inputString = reader.GetAttribute("max");
                if (!string.IsNullOrWhiteSpace(inputString))
                {
                    // define <integrator max="1">:[1]
                    maximum = ValidateVector(inputString, 0.0, ValidateDouble);
                }

                // Reset defaults to QEdgeType.None. It is also the ValidateEnum fallback, so an
                // unrecognised edge name means no reset.
                QEdgeType reset = QEdgeType.None;
                inputString = reader.GetAttribute("reset");
                if (!string.IsNullOrWhiteSpace(inputString))
                {
                    // define <integrator reset="none"> || <integrator reset="rising"> || <integrator reset="falling">
                    reset = ValidateEnum(inputString, reset);
                }

                // The constructor receives nulls for any vectors that were absent.
                QParserSystemIntegrator element = new QParserSystemIntegrator(solver, initial, minimum, maximum, reset);
                ParseSystemAttributes(element);

                if (parentGroup != null)
                {
                    parentGroup.AddChild(element);
                }

                if (!string.IsNullOrWhiteSpace(element.Name))
                {
                    // Only named integrators are registered as variables.
                    AddVariable(GetContext(), element.ID, element.Name, element);
                }

                // The end tag is "integrator".
                ParseChildren(element, "integrator", ParseStandardSystemChild);
            }

            /// <summary>
            /// Builds a state-space block from matrices a, b, c and d. Each absent or blank matrix
            /// defaults to 1x1: A and D hold 0, B and C hold 1. ValidateMatrix receives 0.0 as its
            /// fallback when a value is written.
            /// </summary>
            private void ParseSystemStateSpace()
            {
                // Null when the parent is not a group.
                IQModelGroup parentGroup = parentModel as IQModelGroup;

                matrix A;
                string inputString = reader.GetAttribute("a");
                if (!string.IsNullOrWhiteSpace(inputString))
                {
                    // define <stateSpace a="1">?
                    A = ValidateMatrix(inputString, 0.0, ValidateDouble);
                }
                else
                {
                    // Default A is a 1x1 zero.
                    A = matrix.dense(1, 1, 0.0);
                }

                matrix B;
                inputString = reader.GetAttribute("b");
                if (!string.IsNullOrWhiteSpace(inputString))
                {
                    // define <stateSpace b="1">?
                    B = ValidateMatrix(inputString, 0.0, ValidateDouble);
                }
                else
                {
                    // Default B is a 1x1 one.
                    B = matrix.dense(1, 1, 1.0);
                }

                matrix C;
                inputString = reader.GetAttribute("c");
                if (!string.IsNullOrWhiteSpace(inputString))
                {
                    // define <stateSpace c="1">?
                    C = ValidateMatrix(inputString, 0.0, ValidateDouble);
                }
                else
                {
                    // Default C is a 1x1 one.
                    C = matrix.dense(1, 1, 1.0);
                }

                matrix D;
                inputString = reader.GetAttribute("d");
                if (!string.IsNullOrWhiteSpace(inputString))
                {
                    // define <stateSpace d="1">?
                    D = ValidateMatrix(inputString, 0.0, ValidateDouble);
                }
                else
                {
                    // Default D is a 1x1 zero.
                    D = matrix.dense(1, 1, 0.0);
                }

                // No dimension checks between the four matrices happen in this method.
                QParserSystemStateSpace element = new QParserSystemStateSpace(solver, A, B, C, D);
                ParseSystemAttributes(element);

                if (parentGroup != null)
                {
                    parentGroup.AddChild(element);
                }

                if (!string.IsNullOrWhiteSpace(element.Name))
                {
                    // Only named blocks are registered as variables.
                    AddVariable(GetContext(), element.ID, element.Name, element);
                }

                // The end tag is "stateSpace".
                ParseChildren(element, "stateSpace", ParseStandardSystemChild);
            }

            /// <summary>
            /// Collects the children of &lt;series&gt; and then connects them. WireSubsystems must
            /// run after ParseChildren because it works on the finished child list. No name or ID
            /// attributes are read here, so a series is never registered as a variable.
            /// </summary>
            private void ParseSystemSeries()
            {
                IQModelGroup parentGroup = parentModel as IQModelGroup;
                // The series is its own group, so child blocks attach to it directly.
                QParserSystemSeries group = new QParserSystemSeries(parentModel);
                ParseChildren(group, "series", ParseSystemChild);
                // Wiring happens only after every child has been parsed.
                group.WireSubsystems();
                if (parentGroup != null)
                {
                    // Added to the parent only after wiring is done.
                    parentGroup.AddChild(group);
                }
            }

            /// <summary>
            /// Parses &lt;feedback&gt;: reads the optional `positive` flag, parses the children and
            /// then wires them with the current solver. When the attribute is absent the flag keeps
            /// the constructor's value. When it is present but not a valid boolean it becomes
            /// false.
            /// </summary>
            private void ParseSystemFeedback()
            {
                IQModelGroup parentGroup = parentModel as IQModelGroup;
                QParserSystemFeedback group = new QParserSystemFeedback(parentModel);
                string polarityString = reader.GetAttribute("positive");
                if (polarityString != null)
                {
                    // Set before the children are parsed and wired, so WireSubsystems sees the
                    // chosen polarity.
                    group.UsePositiveFeedback = ValidateBoolean(polarityString, false);
                }
                ParseChildren(group, "feedback", ParseSystemChild);
                // Unlike series, this wiring needs the solver. It also runs after all children
                // exist.
                group.WireSubsystems(solver);
                if (parentGroup != null)
                {
                    parentGroup.AddChild(group);
                }
            }

            /// <summary>
            /// Parses &lt;parallel&gt;. The raw `polarity` string, possibly null, goes straight
            /// into the constructor without validation, then children are parsed and wired with the
            /// current solver.
            /// </summary>
            private void ParseSystemParallel()
            {
                IQModelGroup parentGroup = parentModel as IQModelGroup;
                string polarityString = reader.GetAttribute("polarity");
                // Created before ParseChildren so the children attach to this group.
                QParserSystemParallel group = new QParserSystemParallel(parentModel, polarityString);
                ParseChildren(group, "parallel", ParseSystemChild);
                // Must follow ParseChildren for the same reason as in series.
                group.WireSubsystems(solver);
                if (parentGroup != null)
                {
                    parentGroup.AddChild(group);
                }
            }

            /// <summary>
            /// Parses &lt;stack&gt;. Children are collected into the group, and there is no wiring
            /// step in this method.
            /// </summary>
            private void ParseSystemStack()
            {
                IQModelGroup parentGroup = parentModel as IQModelGroup;
                // The group becomes the parent of the child blocks parsed next.
                QParserSystemStack group = new QParserSystemStack(parentModel);
                ParseChildren(group, "stack", ParseSystemChild);
                if (parentGroup != null)
                {
                    // Attached to the parent only after its children are parsed.
                    parentGroup.AddChild(group);
                }
            }

            /// <summary>
            /// Parses &lt;using&gt;, which holds exactly one child system and selects one of its
            /// ports through 1-based `input` and `output` attributes. Both default to 1. The values
            /// are stored 0-based, so input="2" becomes 1.
            /// </summary>
            private void ParseSystemUsing()
            {
                IQModelGroup parentGroup = parentModel as IQModelGroup;

                // Default used when the input attribute is absent.
                int inputIndex = 1;
                string portString = reader.GetAttribute("input");
                if (portString != null)
                {
                    // A value below 1 is reported and replaced by 1.
                    inputIndex = ValidatePort(portString, 1);
                }

                // Default used when the output attribute is absent.
                int outputIndex = 1;
                portString = reader.GetAttribute("output");
                if (portString != null)
                {
                    // A value below 1 is reported and replaced by 1.
                    outputIndex = ValidatePort(portString, 1);
                }

                // Subtracting 1 converts the 1-based markup values to 0-based port indexes.
                QParserSystemUsing group = new QParserSystemUsing(parentModel, inputIndex - 1, outputIndex - 1);
                ParseChildren(group, "using", ParseSystemChild);
                // Both zero children and more than one child raise the same TooManySubsystems
                // error.
                if (group.Children.Count != 1)
                {
                    IssueError(new QParserException(GetContext(), string.Format(CoreResources.TooManySubsystems_Name_NumSubsystems, "using", 1)));
                }

                if (parentGroup != null)
                {
                    // The group is still attached after the error, so parsing continues.
                    parentGroup.AddChild(group);
                }
            }

            /// <summary>
            /// Parses a 1-based port number. A non-integer falls back to defaultValue inside
            /// ValidateInteger. A value below 1, such as "0" or "-3", is reported and also replaced
            /// by defaultValue. The default itself is not checked, which is how the multiplexer can
            /// pass Int32.MaxValue.
            /// </summary>
            private int ValidatePort(string portString, int defaultValue)
            {
                // Non-integer text already resolves to defaultValue here.
                int portIndex = ValidateInteger(portString, defaultValue);
                if (portIndex < 1)
                {
                    // The error is reported, but the caller still gets a usable value.
                    IssueError(new QParserException(GetContext(), CoreResources.PortNotOneBased));
                    portIndex = defaultValue;
                }

                // Callers that need a 0-based index subtract 1 themselves.
                return portIndex;
            }

            /// <summary>
            /// Same rule as ValidatePort for 1-based signal numbers, but it reports a different
            /// error.
            /// </summary>
            private int ValidateSignal(string signalString, int defaultValue)
            {
                // Non-integer text already resolves to defaultValue here.
                int signalIndex = ValidateInteger(signalString, defaultValue);
                if (signalIndex < 1)
                {
                    // Values below 1 are reported and replaced by defaultValue.
                    IssueError(new QParserException(GetContext(), CoreResources.SignalNotOneBased));
                    signalIndex = defaultValue;
                }

                // Callers subtract 1 to get a 0-based index.
                return signalIndex;
            }

            /// <summary>
            /// Resolves a dotted reference to (system, 0-based port, 0-based signal). Accepted
            /// forms are system, system.port, solver.system, system.port.signal, solver.system.port
            /// and solver.system.port.signal. When the second segment starts with a digit it is
            /// read as a port. Otherwise it is read as a system name after a solver name. Returns
            /// null after reporting an error.
            /// </summary>
            private System.Tuple<IQModelWire, int, int> GetReferencedSignal(string reference)
            {
                string systemName;
                // The segment count chooses the form below.
                string[] referenceArray = reference.Split('.');
                // Defaults to the current solver unless the reference names another one.
                string solverName = solver.Name;
                // The port defaults to 0 (the first). A signal of -1 means no signal segment was
                // given.
                int portIndex = 0, signalIndex = -1;
                switch (referenceArray.Length)
                {
                    // A single segment is the whole system name.
                    case 1:
                        // In the one-segment form the name is not passed through ValidateName.
                        systemName = referenceArray[0];
                        break;
                    // Two segments are either system and port, or solver and system.
                    case 2:
                        // For example, "pid.2" gives system pid with port 1, while "main.pid"
                        // gives solver main with system pid.
                        if ((referenceArray[1].Length > 0) && Char.IsDigit(referenceArray[1][0]))
                        {
                            systemName = ValidateName(referenceArray[0]);
                            // The 1-based port from the markup becomes 0-based here.
                            portIndex = ValidatePort(referenceArray[1], 1) - 1;
                        }
                        else
                        {
                            // The first segment names a solver.
                            solverName = ValidateName(referenceArray[0]);
                            // The second segment names the system.
                            systemName = ValidateName(referenceArray[1]);
                        }
                        break;
                    // Three segments are either system, port and signal, or solver, system and
                    // port.
                    case 3:
                        // For example, "pid.2.3" gives port 1 and signal 2, while "main.pid.2"
                        // gives solver main, system pid and port 1.
                        if ((referenceArray[1].Length > 0) && Char.IsDigit(referenceArray[1][0]))
                        {
                            systemName = ValidateName(referenceArray[0]);
                            portIndex = ValidatePort(referenceArray[1], 1) - 1;
                            // The 1-based signal becomes 0-based here.
                            signalIndex = ValidateSignal(referenceArray[2], 1) - 1;
                        }
                        else
                        {
                            solverName = ValidateName(referenceArray[0]);
                            systemName = ValidateName(referenceArray[1]);
                            // The third segment is a 1-based port.
                            portIndex = ValidatePort(referenceArray[2], 1) - 1;
                        }
                        break;
                    // For example, "main.pid.2.3" gives solver main, system pid, port 1 and signal
                    // 2.
                    case 4:
                        solverName = ValidateName(referenceArray[0]);
                        systemName = ValidateName(referenceArray[1]);
                        portIndex = ValidatePort(referenceArray[2], 1) - 1;
                        signalIndex = ValidateSignal(referenceArray[3], 1) - 1;
                        break;
                    // Split always returns at least one segment, so only five or more segments
                    // reach this branch.
                    default:
                        IssueError(new QParserException(GetContext(), string.Format(CoreResources.UnableToResolveReference_Name, reference)));
                        // Null tells the caller to skip this reference.
                        return null;
                }

                QModelSolver modelSolver = solver;
                // Only references that name a different solver search the other solvers.
                if (solverName != solver.Name)
                {
                    // Searches the simulation's direct children by name and takes the first match.
                    // A matching child that is not a QModelSolver makes the cast throw.
                    modelSolver = (QModelSolver)(((QModelSimulation)solver.Parent).Children.FirstOrDefault((m) => m.Name == solverName));
                    if (modelSolver == null)
                    {
                        IssueError(new QParserException(GetContext(), string.Format(CoreResources.UnableToResolveReference_Name, solverName)));
                        // Returns null if no solver with that name was found.
                        return null;
                    }
                }

                // Looks only at systems the solver holds at this moment, and the first one with
                // the name wins.
                QModelSystem modelSystem = modelSolver.Systems.FirstOrDefault((s) => s.Name == systemName);
                if (modelSystem == null)
                {
                    IssueError(new QParserException(GetContext(), string.Format(CoreResources.UnableToResolveReference_Name, systemName)));
                    return null;
                }

                // Port and signal are returned as computed, without range checks against the
                // system.
                return System.Tuple.Create((IQModelWire)modelSystem, portIndex, signalIndex);
            }

            /// <summary>
            /// Parses a self-closing &lt;wire&gt;. `from` names one source reference and `to` lists
            /// one or more space-separated destination references. Each destination's input is set
            /// from the source. For example, from="gen" to="a b.2" feeds port 0 of a and port 1 of
            /// b from gen's port 0, with signal -1 on both sides.
            /// </summary>
            private void ParseSystemWire()
            {
                string fromString = reader.GetAttribute("from");
                // A missing or blank `from` is an error, and `to` is then not examined.
                if (string.IsNullOrWhiteSpace(fromString))
                {
                    // <wire to="other">
                    IssueError(new QParserException(GetContext(), string.Format(CoreResources.MissingAttributeValue_Name, "from")));
                }
                else
                {
                    string toString = reader.GetAttribute("to");
                    // A missing or blank `to` is also reported.
                    if (string.IsNullOrWhiteSpace(toString))
                    {
                        // <wire from="40">
                        IssueError(new QParserException(GetContext(), string.Format(CoreResources.MissingAttributeValue_Name, "to")));
                    }
                    else
                    {
                        var inputSignal = GetReferencedSignal(fromString);
                        // If the source cannot be resolved, no destination is wired.
                        if (inputSignal != null)
                        {
                            // Destinations are separated by single spaces.
                            string[] outputSignals = toString.Split(' ');
                            for (int i = 0; i < outputSignals.Length; i++)
                            {
                                var outputSignal = GetReferencedSignal(outputSignals[i]);
                                // An unresolved destination is skipped on its own, and the other
                                // destinations are still wired.
                                if (outputSignal != null)
                                {
                                    // Arguments are the destination's port and signal, followed by
                                    // the source system, port and signal.
                                    outputSignal.Item1.SetInputSignal(outputSignal.Item2, outputSignal.Item3, inputSignal.Item1, inputSignal.Item2, inputSignal.Item3);
                                }
                            }
                        }
                    }
                }

                // Runs on every path, including after the errors above.
                ValidateSelfClosingElement();
            }

            #region ParseChild

            /// <summary>
            /// Dispatches a child element of a system container to its block parser by tag name. It
            /// returns false for any unknown tag, so callers such as ParseSolverChild can try their
            /// own tags. endTag is not used here.
            /// </summary>
            private bool ParseSystemChild(string name, string endTag)
            {
                if (name == "constant")
                {
                    ParseSystemConstant();
                }
                else if (name == "gain")
                {
                    ParseSystemGain();
                }
                else if (name == "sum")
                {
                    ParseSystemSum();
                }
                else if (name == "subtract")
                {
                    ParseSystemSubtract();
                }
                else if (name == "product")
                {
                    ParseSystemProduct();
                }
                else if (name == "divide")
                {
                    ParseSystemDivide();
                }
                else if (name == "mux")
                {
                    ParseSystemMultiplexer();
                }
                else if (name == "demux")
                {
                    ParseSystemDemultiplexer();
                }
                else if (name == "step")
                {
                    ParseSystemStep();
                }
                else if (name == "sine")
                {
                    // The fixed-shape waveform tags pass their own name as the end tag and are not
                    // configurable.
                    ParseSystemWaveform("sine", QWaveformType.Sine);
                }
                else if (name == "square")
                {
                    ParseSystemWaveform("square", QWaveformType.Square);
                }
                else if (name == "triangle")
                {
                    ParseSystemWaveform("triangle", QWaveformType.Triangle);
                }
                else if (name == "sawtooth")
                {
                    ParseSystemWaveform("sawtooth", QWaveformType.Sawtooth);
                }
                else if (name == "signalGenerator")
                {
                    // signalGenerator starts as a sine, and its waveform attribute may replace
                    // that.
                    ParseSystemWaveform("signalGenerator", QWaveformType.Sine, true);
                }
                else if (name == "transferFunction")
                {
                    ParseSystemTransferFunction();
                }
                else if (name == "derivative")
                {
                    ParseSystemDerivative();
                }
                else if (name == "stateSpace")
                {
                    ParseSystemStateSpace();
                }
                else if (name == "integrator")
                {
                    ParseSystemIntegrator();
                }
                else if (name == "saturation")
                {
                    ParseSystemSaturation();
                }
                else if (name == "series")
                {
                    ParseSystemSeries();
                }
                else if (name == "feedback")
                {
                    ParseSystemFeedback();
                }
                else if (name == "parallel")
                {
                    ParseSystemParallel();
                }
                else if (name == "stack")
                {
                    ParseSystemStack();
                }
                else if (name == "wire")
                {
                    // Wires are accepted wherever blocks are, and they resolve references through
                    // the current solver.
                    ParseSystemWire();
                }
                else if (name == "using")
                {
                    ParseSystemUsing();
                }
                else if (name == "break")
                {
                    ParseSystemBreak();
                }
                else if (name == "clock")
                {
                    ParseSystemClock();
                }
                else if (name == "probe")
                {
                    ParseSystemProbe();
                }
                else if (name == "signal")
                {
                    ParseSystemSignal();
                }
                else if (name == "systemRef")
                {
                    ParseSystemReference();
                }
                else if (name == "switch")
                {
                    ParseSystemManualSwitch();
                }
                else if (name == "selector")
                {
                    ParseSystemSelector();
                }
                else if (name == "ramp")
                {
                    ParseSystemRamp();
                }
                else if (name == "math")
                {
                    ParseSystemMath();
                }
                else if (name == "compare")
                {
                    ParseSystemCompare();
                }
                else if (name == "logic")
                {
                    ParseSystemLogic();
                }
                else if (name == "memory")
                {
                    ParseSystemMemory();
                }
                else if (name == "system")
                {
                    ParseSystemCustom();
                }
                else
                {
                    // invalid <system>
                    return false;
                }
                // Reached for every recognised tag.
                return true;
            }

            /// <summary>
            /// Child dispatcher for &lt;solver&gt;. Block tags are tried first through
            /// ParseSystemChild, then the solver-only onUpdate and style tags. Anything else
            /// returns false.
            /// </summary>
            private bool ParseSolverChild(string name, string endTag)
            {
                // A block tag is handled inside this call, which leaves the remaining checks for
                // non-block tags.
                if (!ParseSystemChild(name, endTag))
                {
                    if (name == "onUpdate")
                    {
                        ParseOnUpdate();
                    }
                    else if (name == "style")
                    {
                        ParseStyle();
                    }
                    else
                    {
                        // invalid <solver>
                        return false;
                    }
                }
                // True when either dispatcher handled the tag.
                return true;
            }

            /// <summary>
            /// Parses &lt;solver&gt; inside a simulation. It picks the integration method from
            /// `type`, inherits the simulation period unless `period` is given, hooks an onUpdate
            /// script, makes itself the current `solver` for nested blocks, and parses its children
            /// inside a new scope.
            /// </summary>
            private void ParseSolver()
            {
                // validate <solver>
                QModelSimulation simulation = (QModelSimulation)parentModel;

                // validate solver period attribute (optional)
                double period;
                // Because ParseSimulation reads its own period before parsing children, the
                // simulation's period is already set when a solver falls back to it.
                string periodString = reader.GetAttribute("period");
                if (periodString != null)
                {
                    // An invalid value also falls back to the simulation's period.
                    period = ValidateDouble(periodString, simulation.Period);
                }
                else
                {
                    // Used when the solver has no period attribute.
                    period = simulation.Period;
                }

                // define <solver type="ode1">
                // define <solver type="ode2">
                // define <solver type="ode4">
                // define <solver>:[ode1]
                QModelSolver solver;
                string typeString = reader.GetAttribute("type");
                // Exact, case-sensitive comparison. "ODE4" is not recognised.
                if (typeString == "ode1")
                {
                    // Explicit ode1.
                    solver = new QModelSolverODE1(simulation, period);
                }
                else if (typeString == "ode2")
                {
                    // Explicit ode2.
                    solver = new QModelSolverODE2(simulation, period);
                }
                else if (typeString == "ode4")
                {
                    // Explicit ode4.
                    solver = new QModelSolverODE4(simulation, period);
                }
                else
                {
                    // A missing or unrecognised type gives the same ODE1 solver as ode1.
                    solver = new QModelSolverODE1(simulation, period);
                }

                // Reads name and ID, which the scope push below needs.
                ParseStandardAttributes(solver);

                // validate solver asynchronous attribute (optional)
                string asyncString = reader.GetAttribute("asynchronous");
                // Left at the constructor's default when the attribute is absent. An invalid value
                // becomes false.
                if (asyncString != null)
                {
                    // define <solver asynchronous="false">
                    // define <solver asynchronous="true">
                    solver.AsynchronousMode = ValidateBoolean(asyncString, false);
                }

                // validate solver onUpdate attribute (optional)
                string updateString = reader.GetAttribute("onUpdate");
                if (updateString != null)
                {
                    // The script is compiled with a single parameter named time.
                    var callback = AddCallback(GetContext(), updateString, "time");
                    // The handler runs on every solver update, with the time passed as the
                    // callback's argument.
                    solver.OnUpdate += (time) => TryCallFunction(callback, time);
                }

                // parse child elements
                this.solver = solver;
                // The field was set just before this, so every block and wire parsed below uses
                // this solver. An unnamed solver gets an anonymous scope.
                if (string.IsNullOrWhiteSpace(solver.Name))
                {
                    // Anonymous scope.
                    PushScope(GetContext());
                }
                else
                {
                    // A named solver's scope is tied to its ID, name and model.
                    PushScope(GetContext(), solver.ID, solver.Name, solver);
                }

                // Saves the enclosing count so that nested solvers and simulations do not disturb
                // it.
                int currentParentScopes = parentScopes;
                try
                {
                    // Counts the one scope pushed above.
                    parentScopes = 1;
                    ParseChildren(solver, "solver", ParseSolverChild);
                    // The post-decrement runs the loop exactly parentScopes times. For example, a
                    // count of 1 pops once, and a count raised to 3 during child parsing pops 3
                    // times.
                    while (parentScopes-- > 0)
                    {
                        // Closes one open scope on each pass.
                        PopScope(GetContext());
                    }
                }
                finally
                {
                    // Restores the enclosing count even if child parsing throws.
                    parentScopes = currentParentScopes;
                }
            }

            /// <summary>
            /// Child dispatcher for &lt;simulation&gt;. It handles solvers and the onDuration,
            /// onUpdate and onStateChanged event elements, then falls back to the standard document
            /// children. It returns false for anything else.
            /// </summary>
            private bool ParseSimulationChild(string name, string endTag)
            {
                if (name == "solver")
                {
                    // Each <solver> child becomes a separate solver under this simulation.
                    ParseSolver();
                }
                else if (name == "onDuration")
                {
                    ParseOnDuration();
                }
                else if (name == "onUpdate")
                {
                    ParseOnUpdate();
                }
                else if (name == "onStateChanged")
                {
                    ParseOnStateChanged();
                }
                else if (!ParseStandardChild(name, endTag))
                {
                    // invalid <simulation>
                    return false;
                }
                // True for every tag handled above.
                return true;
            }

            /// <summary>
            /// Parses the &lt;simulation&gt; root. It creates the model under the root group, reads
            /// timing and mode attributes, attaches script callbacks, and stops the simulation when
            /// the document closes. Children are parsed inside a scope, using the same scope-count
            /// handling as ParseSolver.
            /// </summary>
            private void ParseSimulation()
            {
                // validate <simulation>
                IQModelGroup root = (IQModelGroup)parentModel;
                // Parent is the root group, which parentModel is cast to just above.
                QModelSimulation model = new QModelSimulation(root);
                ParseStandardAttributes(model);
                ParseOnDocumentOpenedAttribute();
                // `this.root` is the parser's document field, not the local `root`. The handler
                // captures `model` so it can stop that particular simulation.
                this.root.Model.OnDocumentClosed += () => TryInvokeAction(model.StopAndWait);
                ParseOnActivePageChangedAttribute();

                // validate simulation duration attribute (optional)
                string durationString = reader.GetAttribute("duration");
                // Without this attribute Duration keeps the model's default. An invalid value
                // becomes QSimulation.DURATION_INFINITE.
                if (durationString != null)
                {
                    // define <simulation duration="10">
                    model.Duration = ValidateDouble(durationString, QSimulation.DURATION_INFINITE);
                }

                // validate simulation period attribute (optional)
                string periodString = reader.GetAttribute("period");
                // An invalid period becomes QSimulation.DEFAULT_PERIOD. The result is also what
                // solvers inherit, because it is set before the children are parsed.
                if (periodString != null)
                {
                    // define <simulation period="0.1">
                    model.Period = ValidateDouble(periodString, QSimulation.DEFAULT_PERIOD);
                }

                // validate simulation async attribute (optional)
                string asyncString = reader.GetAttribute("asynchronous");
                // An invalid value becomes false. Without the attribute the mode keeps its
                // default.
                if (asyncString != null)
                {
                    // define <simulation asynchronous="false">
                    // define <simulation asynchronous="true">
                    model.AsynchronousMode = ValidateBoolean(asyncString, false);
                }

                // validate simulation loop attribute (optional)
                string loopString = reader.GetAttribute("loop");
                // An invalid value becomes false.
                if (loopString != null)
                {
                    // define <simulation loop="false">
                    // define <simulation loop="true">
                    model.RunSimulationInLoop = ValidateBoolean(loopString, false);
                }

                // validate simulation onDuration attribute (optional)
                string updateString = reader.GetAttribute("onDuration");
                // Fires the script with the time when the duration is reached.
                if (updateString != null)
                {
                    var callback = AddCallback(GetContext(), updateString, "time");
                    model.OnDurationReached += (time) => TryCallFunction(callback, time);
                }

                // validate simulation onUpdate attribute (optional)
                updateString = reader.GetAttribute("onUpdate");
                // Fires the script with the time on every update.
                if (updateString != null)
                {
                    var callback = AddCallback(GetContext(), updateString, "time");
                    model.OnUpdate += (time) => TryCallFunction(callback, time);
                }

                // parse child elements
                root.AddChild(model);
                // Added to the root before the children are parsed, so ParseSolver can cast
                // parentModel to this simulation. An unnamed simulation gets an anonymous scope.
                if (string.IsNullOrWhiteSpace(model.Name))
                {
                    // Anonymous scope.
                    PushScope(GetContext());
                }
                else
                {
                    // A named simulation's scope is tied to its ID, name and model.
                    PushScope(GetContext(), model.ID, model.Name, model);
                }

                // Saves the enclosing count so that it can be restored.
                int currentParentScopes = parentScopes;
                try
                {
                    // Counts the scope pushed above.
                    parentScopes = 1;
                    ParseChildren(model, "simulation", ParseSimulationChild);
                    // Pops every scope counted during child parsing, as in ParseSolver.
                    while (parentScopes-- > 0)
                    {
                        // Closes one open scope on each pass.
                        PopScope(GetContext());
                    }
                }
                finally
                {
                    // Restores the enclosing count even if child parsing throws.
                    parentScopes = currentParentScopes;
                }
            }

            /// <summary>
            /// Handles the children common to simulation and stream elements: onDocumentOpened,
            /// onActivePageChanged and style. It returns false for anything else, and that is the
            /// only handler for &lt;stream&gt; children.
            /// </summary>
            private bool ParseStandardChild(string name, string endTag)
            {
                if (name == "onDocumentOpened")
                {
                    ParseOnDocumentOpened();
                }
                else if (name == "onActivePageChanged")
                {
                    ParseOnActivePageChanged();
                }
                else if (name == "style")
                {
                    ParseStyle();
                }
                else
                {
                    // invalid <stream>
                    return false;
                }
                // True for the three standard tags.
                return true;
            }

            /// <summary>
            /// Parses the &lt;stream&gt; root. It requires a `uri`, closes the stream when the
            /// document closes, and registers the stream as a variable if named. Unlike a
            /// simulation, it pushes no scope.
            /// </summary>
            private void ParseStream()
            {
                // validate <stream>
                IQModelGroup root = (IQModelGroup)parentModel;
                // The stream is created under the root group.
                QModelStream model = new QModelStream(root);
                ParseStandardAttributes(model);
                ParseOnDocumentOpenedAttribute();
                // The handler checks Stream at close time, so a stream that was never opened is
                // skipped.
                this.root.Model.OnDocumentClosed += async () => {
                    if (model.Stream != null)
                    {
                        await TryInvokeFuncAsync(model.Stream.CloseAsync);
                    }
                };
                ParseOnActivePageChangedAttribute();

                // validate stream uri attribute
                string uriString = reader.GetAttribute("uri");
                // An invalid URI falls back to defaultStreamUri.
                if (uriString != null)
                {
                    // define <stream uri="tcpip://localhost:18000">
                    model.Uri = ValidateUri(uriString, defaultStreamUri).ToString();
                }
                else
                {
                    // A missing uri is an error, but parsing continues with the fixed address on
                    // the next line.
                    IssueError(new QParserException(GetContext(), string.Format(CoreResources.MissingAttributeValue_Name, "uri")));
                    // The fallback address used only when no uri attribute exists.
                    model.Uri = "tcpip://localhost:18000";
                }

                // parse child elements
                root.AddChild(model);
                // Registration uses the current scope, since no scope is pushed for streams.
                if (!string.IsNullOrWhiteSpace(model.Name))
                {
                    AddVariable(GetContext(), model.ID, model.Name, model);
                }
                // Only the standard children are allowed inside a stream.
                ParseChildren(model, "stream", ParseStandardChild);
            }

            /// <summary>
            /// Reads the element's script body and runs it whenever the client in parentModel
            /// connects. An empty or blank script adds no handler. parentModel must be a
            /// QModelClient, or the cast throws.
            /// </summary>
            private void ParseOnConnected()
            {
                // lineMaps is filled while the script is read and then passed to AddCallback.
                string script = ReadScriptContent(lineMaps);
                if (!string.IsNullOrWhiteSpace(script))
                {
                    // The callback takes no arguments, unlike the time-based callbacks.
                    IQScriptCallback callback = AddCallback(lineMaps, script);
                    ((QModelClient)parentModel).OnConnected += () => TryCallFunction(callback);
                }
            }

            /// <summary>
            /// Same pattern as ParseOnConnected, but the script runs when the client disconnects.
            /// </summary>
            private void ParseOnDisconnected()
            {
                // lineMaps is shared with the callback registration below.
                string script = ReadScriptContent(lineMaps);
                if (!string.IsNullOrWhiteSpace(script))
                {
                    // A blank script never reaches this point, so it registers nothing.
                    IQScriptCallback callback = AddCallback(lineMaps, script);
                    ((QModelClient)parentModel).OnDisconnected += () => TryCallFunction(callback);
                }
            }

            #endregion ParseChild
        }
    }
}

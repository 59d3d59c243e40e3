/*
 * Builds system-block models from the XML reader's current element, with one handler per element
 * kind, and attaches them to the model being built. Most handlers read and validate their own
 * attributes, then apply the shared system attributes. They add the new block to parentModel when
 * that is a group, register it as a variable when it has a name, and then parse nested elements.
 * Operator blocks (subtract, divide, compare, logic, math, sum, product, switch, selector) first
 * collect their nested systems into a temporary group, then wire each collected child to an input
 * port of the real block. Custom systems gather ports and script bodies into a parameters object,
 * which the input, output and script handlers reach through parentModel during child parsing.
 */
using System;
using System.Collections.Generic;
using Cyvator.qdex.Core.Models;
using Cyvator.qdex.Core.Numerics;
using Cyvator.qdex.Core.Scripting;
using Cyvator.qdex.Core.Utilities;

namespace Cyvator.qdex.Core.Parser
{
  public partial class QDocumentParser : IQParser
  {
    private partial class DocumentParser : QDocumentParserBase
    {
      #region State-Specific Parsing Methods

      /// <summary>
      /// Creates a gain block whose value is a matrix in Matrix mode and a vector otherwise; a
      /// missing or blank value gives a one-by-one matrix or a one-element vector holding 1.0.
      /// </summary>
      private void ParseSystemGain()
      {
        // parentModel may not be a group; then the block is still created and registered but is
        // attached to no parent.
        var parentGroup = parentModel as IQModelGroup;

        // mode
        var mode = QGainMode.Elements;

        // GetAttribute returns null when the attribute is absent, so mode stays Elements unless
        // one is given; the current mode is passed to ValidateEnum as its second argument.
        var attribValue = reader.GetAttribute("mode");
        if (attribValue != null)
          mode = ValidateEnum<QGainMode>(attribValue, mode);

        QModelSystemGain newGain;

        // value (actual value associated with model)
        switch (mode)
        {
          case QGainMode.Matrix:
            {
              // value
              attribValue = reader.GetAttribute("value");
              matrix mtx;
              if (!string.IsNullOrWhiteSpace(attribValue))
                mtx = ValidateMatrix(attribValue, 0.0, ValidateDouble);
              else
                mtx = matrix.dense(1, 1, 1.0);

              newGain = new QParserSystemGain(solver, mtx);
              break;
            }
          // Any mode other than Matrix, including Elements, takes the vector path.
          case QGainMode.Elements:
          default:
            {
              // value
              attribValue = reader.GetAttribute("value");
              vector val;
              if (!string.IsNullOrWhiteSpace(attribValue))
                val = ValidateVector(attribValue, 0.0, ValidateDouble);
              else
                val = vector.dense(1, 1.0);

              newGain = new QParserSystemGain(solver, val);
              break;
            }
        }

        // Shared attributes are applied before registration, because the Name and ID checked and
        // used below come from them.
        this.ParseSystemAttributes(newGain);

        if (parentGroup != null)
          parentGroup.AddChild(newGain);

        // Only named blocks become variables in the current context; an empty or whitespace name
        // leaves the block reachable only through its parent.
        if (!string.IsNullOrWhiteSpace(newGain.Name))
          this.AddVariable(this.GetContext(),
                           newGain.ID,
                           newGain.Name,
                           newGain);

        // Children are parsed after the block is attached and registered, with the block as their
        // parent and "gain" as the end tag.
        this.ParseChildren(newGain,
                           "gain",
                           ParseStandardSystemChild);
      }

      /// <summary>
      /// Creates a memory block: depth defaults to 1 and initial stays null when its attribute is
      /// absent or blank, and both are passed to the model as read.
      /// </summary>
      private void ParseSystemMemory()
      {
        var parentGroup = parentModel as IQModelGroup;

        // depth
        var depth = 1;

        var attribValue = reader.GetAttribute("depth");
        // A blank depth is treated like a missing one, unlike gain's mode, which is only tested
        // for null.
        if (!string.IsNullOrWhiteSpace(attribValue))
          depth = ValidateInteger(attribValue, 1);

        // initial
        vector initial = null;

        attribValue = reader.GetAttribute("initial");
        if (!string.IsNullOrWhiteSpace(attribValue))
          initial = ValidateVector(attribValue, 0.0, ValidateDouble);

        var newDelay = new QParserSystemMemory(solver, depth, initial);

        this.ParseSystemAttributes(newDelay);

        if (parentGroup != null)
          parentGroup.AddChild(newDelay);

        if (!string.IsNullOrWhiteSpace(newDelay.Name))
          this.AddVariable(this.GetContext(),
                           newDelay.ID,
                           newDelay.Name,
                           newDelay);

        this.ParseChildren(newDelay,
                           "memory",
                           ParseStandardSystemChild);
      }


      /// <summary>
      /// Creates a derivative block that has no attributes of its own, then follows the common
      /// sequence of shared attributes, parent attachment, naming and children.
      /// </summary>
      private void ParseSystemDerivative()
      {
        var parentGroup = parentModel as IQModelGroup;

        var newDifferentiator = new QModelSystemDerivative(solver);

        this.ParseSystemAttributes(newDifferentiator);

        if (parentGroup != null)
          parentGroup.AddChild(newDifferentiator);

        if (!string.IsNullOrWhiteSpace(newDifferentiator.Name))
          this.AddVariable(this.GetContext(),
                           newDifferentiator.ID,
                           newDifferentiator.Name,
                           newDifferentiator);

        this.ParseChildren(newDifferentiator,
          "derivative",
          ParseStandardSystemChild);
      }

      /// <summary>
      /// Same sequence as the derivative block, for a block whose only configuration comes from the
      /// shared attributes and its children.
      /// </summary>
      private void ParseSystemBreak()
      {
        var parentGroup = parentModel as IQModelGroup;

        var newAlgebraicLoopBreaker = new QModelSystemBreakLoop(solver);

        this.ParseSystemAttributes(newAlgebraicLoopBreaker);

        if (parentGroup != null)
          parentGroup.AddChild(newAlgebraicLoopBreaker);

        if (!string.IsNullOrWhiteSpace(newAlgebraicLoopBreaker.Name))
          this.AddVariable(this.GetContext(), newAlgebraicLoopBreaker.ID,
                           newAlgebraicLoopBreaker.Name, newAlgebraicLoopBreaker);

        this.ParseChildren(newAlgebraicLoopBreaker,
                           "break", this.ParseStandardSystemChild);
      }

      /// <summary>
      /// Creates a clock block with no clock-specific attributes; any settings it gets come from
      /// the shared attributes and its children.
      /// </summary>
      private void ParseSystemClock()
      {
        var parentGroup = parentModel as IQModelGroup;

        var newClock = new QParserSystemClock(solver);

        this.ParseSystemAttributes(newClock);

        if (parentGroup != null)
          parentGroup.AddChild(newClock);

        if (!string.IsNullOrWhiteSpace(newClock.Name))
          this.AddVariable(this.GetContext(),
                           newClock.ID,
                           newClock.Name,
                           newClock);

        this.ParseChildren(newClock,
                           "clock",
                           ParseStandardSystemChild);
      }

      /// <summary>
      /// Creates a probe tied to the name in ref; a missing ref reports an error and abandons the
      /// element without creating any block.
      /// </summary>
      private void ParseSystemProbe()
      {
        var parentGroup = parentModel as IQModelGroup;
        // The context is captured before any children are read, so both the error and the deferred
        // reference point at the probe element itself.
        var context     = this.GetContext();

        // ref
        string refName;
        var    attribValue = reader.GetAttribute("ref");

        if (attribValue == null)
        {
          IssueError(new QParserException(context,
                                          string.Format(CoreResources.MissingAttributeValue_Name,
                                                        "ref")));

          // Skip moves the reader past the whole element so its unparsed children are not read as
          // siblings; an empty element has no content to skip.
          if (!reader.IsEmptyElement)
            reader.Skip();

          return;
        }
        else
        {
          refName = attribValue;
        }

        // conditional is fixed at construction, while time is set afterwards through UseTime and
        // only when the attribute is present.
        bool isConditional = false;
        attribValue = reader.GetAttribute("conditional");

        if (attribValue != null)
          isConditional = ValidateBoolean(attribValue, false);

        var newProbe = new QModelSystemProbe(solver, isConditional);

        attribValue = reader.GetAttribute("time");
        if(attribValue != null)
          newProbe.UseTime = ValidateBoolean(attribValue, true);

        this.ParseSystemAttributes(newProbe);

        if (parentGroup != null)
          parentGroup.AddChild(newProbe);

        if (!string.IsNullOrWhiteSpace(newProbe.Name))
          this.AddVariable(this.GetContext(),
                           newProbe.ID,
                           newProbe.Name,
                           newProbe);

        this.ParseChildren(newProbe,
                           "probe",
                           ParseStandardSystemChild);

        // Only the ref name is recorded here; it is not looked up while the element is parsed, and
        // the reference is added after the probe's children.
        var probeRef = new QParserReferenceProbe(context, newProbe, refName);
        references.Add(probeRef);
      }

      /// <summary>
      /// Creates a signal block of a given width tied to the name in ref, with the same missing-ref
      /// handling as the probe.
      /// </summary>
      private void ParseSystemSignal()
      {
        var parentGroup = parentModel as IQModelGroup;
        var context     = this.GetContext();

        // ref
        string refName;
        var    attribValue = reader.GetAttribute("ref");

        if (attribValue == null)
        {
          IssueError(new QParserException(context,
                                          string.Format(CoreResources.MissingAttributeValue_Name,
                                                        "ref")));

          if (!reader.IsEmptyElement)
            reader.Skip();

          return;
        }
        else
        {
          refName = attribValue;
        }

        var width = 1;
        attribValue = reader.GetAttribute("width");

        if (attribValue != null)
        {
          width = ValidateInteger(attribValue, width);
          // A width below one is reported and replaced by 1, so construction always gets a
          // positive width; for example, width="0" yields one error and a one-wide signal.
          if(width < 1)
          {
            IssueError(new QParserException(context,
                  string.Format(CoreResources.ArgumentOutOfRange_Name_Value, "width", width)));
            width = 1;
          }
        }

        var newSignal = new QModelSystemSignal(solver, width);

        this.ParseSystemAttributes(newSignal);

        // mode and reset are applied after the shared attributes and only when present, otherwise
        // the model's own values are left in place.
        attribValue = reader.GetAttribute("mode");
        if (attribValue != null)
          newSignal.Mode = ValidateEnum<QSignalMode>(attribValue, QSignalMode.All);
        
        attribValue = reader.GetAttribute("reset");
        if (attribValue != null)
          newSignal.Reset = ValidateBoolean(attribValue, false);

        if (parentGroup != null)
          parentGroup.AddChild(newSignal);

        if (!string.IsNullOrWhiteSpace(newSignal.Name))
          this.AddVariable(this.GetContext(),
                           newSignal.ID,
                           newSignal.Name,
                           newSignal);

        this.ParseChildren(newSignal,
                           "signal",
                           ParseStandardSystemChild);

        // As with probes, the ref name is stored with the signal in references instead of being
        // resolved here.
        var signalRef = new QParserReferenceSignal(context, newSignal, refName);
        references.Add(signalRef);
      }

      /// <summary>
      /// Creates a block that reuses an already known signal; unlike probe and signal, the ref is
      /// resolved immediately.
      /// </summary>
      private void ParseSystemReference()
      {
        var parentGroup = parentModel as IQModelGroup;
        var context = GetContext();

        // ref
        var attribValue = reader.GetAttribute("ref");

        if (attribValue == null)
        {
          IssueError(new QParserException(context,
            string.Format(CoreResources.MissingAttributeValue_Name,
              "ref")));

          if (!reader.IsEmptyElement)
            reader.Skip();

          return;
        }

        // An unresolved name throws instead of being reported and skipped, which ends this handler
        // at once; Item1 of the result is the signal handed to the new block.
        var refSignal = GetReferencedSignal(attribValue);
        if (refSignal == null)
        {
          throw new QParserException(context,
            string.Format(
              CoreResources.UnableToResolveReference_Name, attribValue));
        }

        // No shared attributes are read and the block is not registered as a variable, so it is
        // reached only through its parent.
        var newSystemRef = new QParserSystemReference(solver, refSignal.Item1);

        if (parentGroup != null)
          parentGroup.AddChild(newSystemRef);

        this.ParseChildren(newSystemRef,
          "systemRef",
          ParseStandardSystemChild);
      }

      /// <summary>
      /// Creates a saturation block with per-element limits; without attributes the limits are the
      /// one-element vectors -1.0 and 1.0.
      /// </summary>
      private void ParseSystemSaturation()
      {
        var parentGroup = parentModel as IQModelGroup;

        // min
        var sat_min = vector.dense(1, -1.0);

        var attribValue = reader.GetAttribute("min");
        if (!string.IsNullOrWhiteSpace(attribValue))
          sat_min = ValidateVector(attribValue, 0.0, ValidateDouble);

        // max
        var sat_max = vector.dense(1, 1.0);

        attribValue = reader.GetAttribute("max");
        if (!string.IsNullOrWhiteSpace(attribValue))
          sat_max = ValidateVector(attribValue, 0.0, ValidateDouble);

        var newSaturation = new QParserSystemSaturation(solver, sat_min, sat_max);

        this.ParseSystemAttributes(newSaturation);

        if (parentGroup != null)
          parentGroup.AddChild(newSaturation);

        if (!string.IsNullOrWhiteSpace(newSaturation.Name))
          this.AddVariable(this.GetContext(), newSaturation.ID,
                           newSaturation.Name, newSaturation);

        this.ParseChildren(newSaturation,
                           "saturation",
                           ParseStandardSystemChild);
      }

      /// <summary>
      /// Builds a two-input sum with polarity "+-" from two nested systems, so the first input is
      /// added and the second subtracted.
      /// </summary>
      private void ParseSystemSubtract()
      {
        var parentGroup = parentModel as IQModelGroup;
        var context = this.GetContext();

        // system children
        var inputGroup = new QModelGroup(parentModel);

        // The temporary group only collects the nested systems and the shared attributes; it is
        // never added to the parent, and its Name and ID are copied to the real block.
        this.ParseSystemAttributes(inputGroup);

        // ParseSystemChild parses each nested element as a system and places it in inputGroup in
        // document order, which fixes which input port it feeds.
        this.ParseChildren(inputGroup, "subtract", this.ParseSystemChild);

        // check count
        if (inputGroup.Children.Count > 0 &&
            inputGroup.Children.Count != 2)
        {
          IssueError(
            new QParserException(context,
                                 string.Format(CoreResources.WrongNumberOfSubsystems_Name_NumSubsystems, "subtract", 2)));
        }

        var newSum = new QModelSystemSum(solver, 2, "+-");
        newSum.Name = inputGroup.Name;
        newSum.ID = inputGroup.ID;

        // Each collected child is cast to a wire and connected to input i from its output port 0.
        for (var i = 0; i < inputGroup.Children.Count; i++)
        {
          var child = (IQModelWire)inputGroup.Children[i];
          newSum.SetInputSignals(i, child, 0);
        }

        // Here the block is registered before it is attached to the parent, and no children are
        // parsed afterwards because they were already read into inputGroup.
        if (!string.IsNullOrWhiteSpace(newSum.Name))
          this.AddVariable(context, newSum.ID,
                           newSum.Name, newSum);

        if (parentGroup != null)
          parentGroup.AddChild(newSum);
      }

      private void ParseSystemDivide()
      {
        var parentGroup = parentModel as IQModelGroup;
        var context = this.GetContext();

        // system children
        var inputGroup = new QModelGroup(parentModel);

        this.ParseSystemAttributes(inputGroup);

        this.ParseChildren(inputGroup, "divide", this.ParseSystemChild);

        // check count
        if (inputGroup.Children.Count > 0 &&
            inputGroup.Children.Count != 2)
        {
          IssueError(
            new QParserException(context,
                                 string.Format(CoreResources.WrongNumberOfSubsystems_Name_NumSubsystems, "divide", 2)));
        }

        var newProduct = new QModelSystemProduct(solver, 2, "*/");
        newProduct.Name = inputGroup.Name;
        newProduct.ID = inputGroup.ID;

        for (var i = 0; i < inputGroup.Children.Count; i++)
        {
          var child = (IQModelWire)inputGroup.Children[i];
          newProduct.SetInputSignals(i, child, 0);
        }

        if (!string.IsNullOrWhiteSpace(newProduct.Name))
          this.AddVariable(context, newProduct.ID,
                           newProduct.Name, newProduct);

        if (parentGroup != null)
          parentGroup.AddChild(newProduct);
      }

      /// <summary>
      /// Builds a comparison whose required input count depends on the operation in op, and wires
      /// the nested systems to its inputs.
      /// </summary>
      private void ParseSystemCompare()
      {
        var parentGroup = parentModel as IQModelGroup;
        var context     = GetContext();

        // system children
        var inputGroup = new QModelGroup(parentModel);

        // op
        var    opString = reader.GetAttribute("op");
        // A missing op is reported but parsing goes on, with Equal passed to ValidateEnum as its
        // second argument.
        if (opString == null)
          IssueError(
            new QParserException(context,
                                 string.Format(CoreResources.MissingAttributeValue_Name,
                                               "op")));

        var op = ValidateEnum<QCompareOperation>(opString, QCompareOperation.Equal);

        // The expected input count is fixed by the operation before the children are read, so the
        // count can be checked once they are.
        var numInputs = Cyvator.qdex.Core.Models.QModelSystemCompare.GetNumInputsForOperation(op);

        // mode
        var mode = QCompareMode.Elements;

        // opString is reused for the mode attribute; a missing or blank mode keeps Elements.
        opString = reader.GetAttribute("mode");
        if(!string.IsNullOrWhiteSpace(opString))
          mode = ValidateEnum<QCompareMode>(opString, mode);

        this.ParseSystemAttributes(inputGroup);

        this.ParseChildren(inputGroup, "compare", this.ParseSystemChild);

        // check count
        if (inputGroup.Children.Count > 0 &&
            inputGroup.Children.Count != numInputs)
        {
          IssueError(
            new QParserException(context,
                                 string.Format(CoreResources.WrongNumberOfSubsystems_Name_NumSubsystems, "compare", numInputs)));
        }

        var newCompare = new QModelSystemCompare(solver, op, mode);
        newCompare.Name = inputGroup.Name;
        newCompare.ID = inputGroup.ID;

        for (var i = 0; i < inputGroup.Children.Count; i++)
        {
          var child = (IQModelWire)inputGroup.Children[i];
          newCompare.SetInputSignals(i, child, 0);
        }

        if (!string.IsNullOrWhiteSpace(newCompare.Name))
          AddVariable(context, newCompare.ID, newCompare.Name, newCompare);

        if (parentGroup != null)
          parentGroup.AddChild(newCompare);
      }

      /// <summary>
      /// Builds a logic block from op and a bit count, checks the nested input count against what
      /// the operation needs, and wires the inputs in document order.
      /// </summary>
      private void ParseSystemLogic()
      {
        var parentGroup = parentModel as IQModelGroup;
        var context     = GetContext();

        // system children
        var inputGroup = new QModelGroup(parentModel);

        // op
        var    opString = reader.GetAttribute("op");
        if (opString == null)
          IssueError(
            new QParserException(context,
                                 string.Format(CoreResources.MissingAttributeValue_Name,
                                               "op")));

        var op = ValidateEnum<QLogicOperation>(opString, QLogicOperation.And);
        var numInputs = QModelSystemLogic.GetNumInputsForOperation(op);

        // bits
        var bits = 32;

        // bits defaults to 32; a value outside 1 to 52 is reported, and the value read is still
        // passed to the model.
        opString = reader.GetAttribute("bits");
        if(opString != null)
        {
          bits = ValidateInteger(opString, 32);
          if (bits < 1 ||
              bits > 52)
            IssueError(new QParserException(context, 
              string.Format(CoreResources.ArgumentOutOfRange_Name_Value, "bits", bits)));
        }

        this.ParseSystemAttributes(inputGroup);

        this.ParseChildren(inputGroup, "logic", this.ParseSystemChild);

        // check count
        if (inputGroup.Children.Count > 0 &&
            inputGroup.Children.Count != numInputs)
        {
          IssueError(
            new QParserException(context,
                                 string.Format(CoreResources.WrongNumberOfSubsystems_Name_NumSubsystems, "logic", numInputs)));
        }

        // Name and ID come from inputGroup, which received the shared attributes; the inputs are
        // wired only after the block exists.
        var newLogic = new QModelSystemLogic(solver, op, bits);
        newLogic.Name = inputGroup.Name;
        newLogic.ID = inputGroup.ID;
        
        for (var i = 0; i < inputGroup.Children.Count; i++)
        {
          var child = (IQModelWire)inputGroup.Children[i];
          newLogic.SetInputSignals(i, child, 0);
        }

        if (!string.IsNullOrWhiteSpace(newLogic.Name))
          AddVariable(context, newLogic.ID,
                      newLogic.Name, newLogic);

        if (parentGroup != null)
          parentGroup.AddChild(newLogic);
      }

      /// <summary>
      /// Builds a math block from op, with Abs passed to ValidateEnum as its second argument and
      /// the input count taken from the operation.
      /// </summary>
      private void ParseSystemMath()
      {
        var parentGroup = parentModel as IQModelGroup;
        var context = this.GetContext();

        // system children
        var inputGroup = new QModelGroup(parentModel);

        // op
        var opString = reader.GetAttribute("op");
        if (opString == null)
          IssueError(
            new QParserException(context,
                                 string.Format(CoreResources.MissingAttributeValue_Name,
                                               "op")));

        var op = ValidateEnum<QMathOperation>(opString, QMathOperation.Abs);
        var numInputs = Cyvator.qdex.Core.Models.QModelSystemMath.GetNumInputsForOperation(op);

        this.ParseSystemAttributes(inputGroup);

        this.ParseChildren(inputGroup, "math", this.ParseSystemChild);

        // check count
        if (inputGroup.Children.Count > 0 &&
            inputGroup.Children.Count != numInputs)
        {
          IssueError(
            new QParserException(context,
                                 string.Format(CoreResources.WrongNumberOfSubsystems_Name_NumSubsystems, "math", numInputs)));
        }

        var newMath = new QModelSystemMath(solver, op);
        newMath.Name = inputGroup.Name;
        newMath.ID = inputGroup.ID;

        for (var i = 0; i < inputGroup.Children.Count; i++)
        {
          var child = (IQModelWire)inputGroup.Children[i];
          newMath.SetInputSignals(i, child, 0);
        }

        if (!string.IsNullOrWhiteSpace(newMath.Name))
          this.AddVariable(context, newMath.ID,
                           newMath.Name, newMath);

        if (parentGroup != null)
          parentGroup.AddChild(newMath);
      }

      /// <summary>
      /// Builds a sum whose input count comes from the nested systems when there are any, otherwise
      /// from the inputs attribute, otherwise 2.
      /// </summary>
      private void ParseSystemSum()
      {
        var parentGroup = parentModel as IQModelGroup;
        var context = this.GetContext();

        // number of inputs
        var numInputs = int.MaxValue;

        // int.MaxValue marks that no input count was given; the branches below replace it before
        // construction, so it never reaches the model.
        var attribValue = reader.GetAttribute("inputs");
        if (attribValue != null)
          numInputs = ValidatePort(attribValue, int.MaxValue);

        // polarity
        var polarity = reader.GetAttribute("polarity");

        // system children
        var inputGroup = new QModelGroup(parentModel);

        this.ParseSystemAttributes(inputGroup);

        this.ParseChildren(inputGroup, "sum", this.ParseSystemChild);

        // Example: inputs="3" with two nested systems reports a mismatch and builds a two-input
        // sum; inputs="4" with no nested systems gives four unwired inputs; neither gives 2.
        if (inputGroup.Children.Count > 0)
        {
          if (numInputs != int.MaxValue &&
              numInputs != inputGroup.Children.Count)
          {
            IssueError(
              new QParserException(context,
                                   string.Format(CoreResources.WrongNumberOfSubsystems_Name_NumSubsystems, "sum", numInputs)));
          }

          numInputs = inputGroup.Children.Count;
        }
        else if (numInputs == int.MaxValue)
        {
          numInputs = 2;
        }

        var newSum = new QModelSystemSum(solver, numInputs, polarity);
        newSum.Name = inputGroup.Name;
        newSum.ID = inputGroup.ID;

        for (var i = 0; i < inputGroup.Children.Count; i++)
        {
          var child = (IQModelWire)inputGroup.Children[i];
          newSum.SetInputSignals(i, child, 0);
        }

        if (!string.IsNullOrWhiteSpace(newSum.Name))
          this.AddVariable(context, newSum.ID,
                           newSum.Name, newSum);

        if (parentGroup != null)
          parentGroup.AddChild(newSum);
      }

      /// <summary>
      /// Same count rules as the sum, with reciprocality passed through in place of polarity.
      /// </summary>
      private void ParseSystemProduct()
      {
        var parentGroup = parentModel as IQModelGroup;
        var context = this.GetContext();

        // number of inputs
        var numInputs = int.MaxValue;

        var attribValue = reader.GetAttribute("inputs");
        if (attribValue != null)
          numInputs = ValidatePort(attribValue, int.MaxValue);

        // reciprocality
        var reciprocality = reader.GetAttribute("reciprocality");

        // system children
        var inputGroup = new QModelGroup(parentModel);

        this.ParseSystemAttributes(inputGroup);

        this.ParseChildren(inputGroup, "product", this.ParseSystemChild);

        if (inputGroup.Children.Count > 0)
        {
          if (numInputs != int.MaxValue &&
              numInputs != inputGroup.Children.Count)
          {
            IssueError(
              new QParserException(context,
                                   string.Format(CoreResources.WrongNumberOfSubsystems_Name_NumSubsystems, "product", numInputs)));
          }

          numInputs = inputGroup.Children.Count;
        }
        else if (numInputs == int.MaxValue)
        {
          numInputs = 2;
        }

        var newProduct = new QModelSystemProduct(solver, numInputs, reciprocality);
        newProduct.Name = inputGroup.Name;
        newProduct.ID = inputGroup.ID;

        for (var i = 0; i < inputGroup.Children.Count; i++)
        {
          var child = (IQModelWire)inputGroup.Children[i];
          newProduct.SetInputSignals(i, child, 0);
        }


        if (!string.IsNullOrWhiteSpace(newProduct.Name))
          this.AddVariable(context, newProduct.ID,
                           newProduct.Name, newProduct);

        if (parentGroup != null)
          parentGroup.AddChild(newProduct);
      }

      /// <summary>
      /// Adds a named input port to the custom system's parameters object, which must be
      /// parentModel, so this only works while a custom system's children are parsed.
      /// </summary>
      private void ParseSystemInput()
      {
        var parentGroup = (QParserSystemParameters)parentModel;

        var name = ValidateName(reader.GetAttribute("name"));
        // When ValidateName yields null, nothing is added and the self-closing check is skipped.
        if (name == null)
          return;

        int width;
        var attribValue = reader.GetAttribute("width");
        if (attribValue == null)
        {
          width = 1;
        }
        else
        {
          width = ValidateInteger(attribValue, 1);
          // A width below 1 is reported and the port is dropped, unlike signal, where the width is
          // reset to 1.
          if (width < 1)
          {
            IssueError(new QParserException(this.GetContext(),
                  string.Format(CoreResources.ArgumentOutOfRange_Name_Value, "width", width)));
            return;
          }
        }

        // Ports are appended in document order; that order becomes the port index and the position
        // of the input's name among the script variables.
        parentGroup.AddInput(name, width);

        // The self-closing check runs only after the port has been added.
        this.ValidateSelfClosingElement();
      }

      /// <summary>
      /// Adds a named output port to the custom system's parameters, with the same name and width
      /// rules as inputs.
      /// </summary>
      private void ParseSystemOutput()
      {
        var parentGroup = (QParserSystemParameters)parentModel;

        var name = ValidateName(reader.GetAttribute("name"));
        if (name == null)
          return;

        int width;
        var attribValue = reader.GetAttribute("width");
        if (attribValue == null)
        {
          width = 1;
        }
        else
        {
          width = ValidateInteger(attribValue, 1);
          if(width < 1)
          {
            IssueError(new QParserException(this.GetContext(),
                  string.Format(CoreResources.ArgumentOutOfRange_Name_Value, "width", width)));
            return;
          }
        }

        parentGroup.AddOutput(name, width);

        this.ValidateSelfClosingElement();
      }

      /// <summary>
      /// Stores the script body run for outputs, together with a fresh line map list that
      /// ReadScriptContent fills as it reads.
      /// </summary>
      private void ParseSystemOnOutputs()
      {
        var parentGroup = (QParserSystemParameters)parentModel;

        // A new list replaces any earlier one, so a repeated onOutputs element keeps only the last
        // body and its line maps.
        parentGroup.OutputsCodeLineMaps = new List<QScriptLineMap>();
        parentGroup.OutputsCode = ReadScriptContent(parentGroup.OutputsCodeLineMaps);
      }

      /// <summary>
      /// Stores the script body run for derivatives, in the same way as the outputs script.
      /// </summary>
      private void ParseSystemOnDerivatives()
      {
        var parentGroup = (QParserSystemParameters)parentModel;

        parentGroup.DerivativesCodeLineMaps = new List<QScriptLineMap>();
        parentGroup.DerivativesCode = ReadScriptContent(parentGroup.DerivativesCodeLineMaps);
      }

      /// <summary>
      /// Custom child parsing routine.
      /// </summary>
      /// <param name="name">Name of the child element</param>
      /// <param name="endTag">End tag</param>
      /// <returns>`true`, if child was handled, `false` if unknown child.</returns>
      private bool ParseSystemCustomChild(string name, string endTag)
      {
        // These are reference comparisons, so a name matches only when it is the same string
        // instance as the interned literal; an equal string built separately falls through to
        // false.
        if ((object)name == (object)"input")
        {
          ParseSystemInput();
        }
        else if ((object)name == (object)"output")
        {
          ParseSystemOutput();
        }
        else if ((object)name == (object)"onOutputs")
        {
          ParseSystemOnOutputs();
        }
        else if ((object)name == (object)"onDerivatives")
        {
          ParseSystemOnDerivatives();
        }
        else
        {
          // Returning false tells the caller that the child is not one of the four custom
          // elements.
          return false;
        }

        return true;
      }

      /// <summary>
      /// Builds a scripted custom system whose ports and scripts come from nested elements, and
      /// whose callbacks receive time, the states when there are any, and the named inputs.
      /// </summary>
      private void ParseSystemCustom()
      {
        var parentGroup = parentModel as IQModelGroup;
        var context     = GetContext();

        // system  state parameters
        var newParams = new QParserSystemParameters(parentModel);

        // parse system state attributes
        var numStates = 0;
        var attribValue = reader.GetAttribute("states");
        if(attribValue != null)
        {
          // A negative states count is clamped to 0, the same as leaving the attribute out.
          numStates = ValidateInteger(attribValue, 0);
          if (numStates < 0)
            numStates = 0;
        }

        // parse system attributes
        this.ParseSystemAttributes(newParams);

        // parse sub-children
        this.ParseChildren(newParams,
                           "system",
                           this.ParseSystemCustomChild);

        // allocate system
        var newCustom = new QParserSystemCustom(solver, 
                                                newParams.NumberOfInputPorts, 
                                                newParams.NumberOfOutputPorts);
        // The port counts used above come from the ports the nested elements added, so allocation
        // must follow ParseChildren; Name and ID come from the parameters object.
        newCustom.Name = newParams.Name;
        newCustom.ID = newParams.ID;
        newCustom.NumberOfStates = numStates;

        // build callback variables
        string[] vars = new string[1 + (numStates > 0 ? 1 : 0) + newParams.NumberOfInputPorts];
 
        // setup time
        vars[0] = "time";
        // vars lists the callback variable names: time, then states when there are states, then
        // the input names in port order; states="2" with inputs u and v gives {time, states, u,
        // v}, and no states with input u gives {time, u}.
        var varIndex = 1;

        // setup current states
        if(numStates > 0)
        {
          vars[1] = "states";
          varIndex = 2;
        }

        // configure inputs (and build script input variables)
        for(var i=0; i < newParams.NumberOfInputPorts; ++i)
        {
          // ConfigureInput takes the width recorded for port i, and the same index places that
          // port's name after time and states.
          newCustom.ConfigureInput(i, newParams.InputWidths[i]);
          vars[varIndex + i] = newParams.InputNames[i];
        }

        // configure outputs
        for (var i = 0; i < newParams.NumberOfOutputPorts; ++i)
          newCustom.ConfigureOutput(i, newParams.OutputWidths[i]);

        // configure static callback
        if (!string.IsNullOrWhiteSpace(newParams.DerivativesCode))
          newCustom.SetDerivativesCallback(AddCallback(newParams.DerivativesCodeLineMaps, newParams.DerivativesCode, vars));

        // A callback is created for a script only when its code is not blank, and both callbacks
        // share the same variable list.
        if (!string.IsNullOrWhiteSpace(newParams.OutputsCode))
          newCustom.SetOutputCallback(AddCallback(newParams.OutputsCodeLineMaps, newParams.OutputsCode, vars));

        // add to environment
        if (!string.IsNullOrWhiteSpace(newCustom.Name))
          this.AddVariable(context, 
                           newCustom.ID,
                           newCustom.Name, 
                           newCustom);

        // add parent child
        if (parentGroup != null)
          parentGroup.AddChild(newCustom);
      }
      
      /// <summary>
      /// Builds a manual switch from select and the nested systems; the input count follows the
      /// same rules as sum but defaults to 1.
      /// </summary>
      private void ParseSystemManualSwitch()
      {
        var parentGroup = this.parentModel as IQModelGroup;
        var context = this.GetContext();

        // number of inputs
        var numInputs = int.MaxValue;

        var attribValue = reader.GetAttribute("inputs");
        if (attribValue != null)
          numInputs = ValidatePort(attribValue, int.MaxValue);

        // select
        int[] select = null;

        attribValue = reader.GetAttribute("select");
        if (attribValue != null)
          select = ValidateIntegerVector(attribValue, 1);

        // A missing, unparsable or zero-length select becomes the single selection {1}.
        if(select == null || select.Length == 0)
          select = new int[] { 1 };

        // system children
        var inputGroup = new QModelGroup(parentModel);
        this.ParseSystemAttributes(inputGroup);
        this.ParseChildren(inputGroup, "switch", this.ParseSystemChild);

        // Example: inputs="3" with no nested systems gives a three-input switch; two nested
        // systems always give two inputs, and any differing inputs value is reported.
        if (inputGroup.Children.Count > 0)
        {
          if (numInputs != int.MaxValue &&
              numInputs != inputGroup.Children.Count)
          {
            IssueError(
              new QParserException(context,
                                   string.Format(CoreResources.WrongNumberOfSubsystems_Name_NumSubsystems,
                                                 "switch", numInputs)));
          }

          numInputs = inputGroup.Children.Count;
        }
        else if (numInputs == int.MaxValue)
        {
          numInputs = 1;
        }

        // The switch receives the resolved input count and the select array as read, without
        // checking the selections against that count.
        var newMux = new QParserSystemManualSwitch(solver, numInputs, select);

        newMux.Name = inputGroup.Name;
        newMux.ID = inputGroup.ID;

        for (var i = 0; i < inputGroup.Children.Count; i++)
        {
          var child = (IQModelWire)inputGroup.Children[i];
          newMux.SetInputSignals(i, child, 0);
        }

        if (!string.IsNullOrWhiteSpace(newMux.Name))
          this.AddVariable(context, newMux.ID,
                           newMux.Name, newMux);

        if (parentGroup != null)
          parentGroup.AddChild(newMux);
      }

      /// <summary>
      /// Builds a selector from an input count and an output count, allowing only one output when
      /// there are two inputs.
      /// </summary>
      private void ParseSystemSelector()
      {
        var parentGroup = this.parentModel as IQModelGroup;
        var context = this.GetContext();

        // number of inputs
        var numInputs = int.MaxValue;

        var attribValue = this.reader.GetAttribute("inputs");
        if (attribValue != null)
          numInputs = ValidatePort(attribValue, int.MaxValue);

        // number of outputs
        var numOutputs = 1;

        attribValue = this.reader.GetAttribute("outputs");
        // outputs defaults to 1 and goes through the same port validation as inputs.
        if(attribValue != null)
          numOutputs = ValidatePort(attribValue, 1);

        // system children
        var inputGroup = new QModelGroup(parentModel);

        this.ParseSystemAttributes(inputGroup);

        this.ParseChildren(inputGroup, "selector", this.ParseSystemChild);

        if (inputGroup.Children.Count > 0)
        {
          if (numInputs != int.MaxValue &&
              numInputs != inputGroup.Children.Count)
          {
            IssueError(
              new QParserException(context,
                                   string.Format(CoreResources.WrongNumberOfSubsystems_Name_NumSubsystems, "selector", numInputs)));
          }

          numInputs = inputGroup.Children.Count;
        }
        else if(numInputs == int.MaxValue)
        {
          numInputs = 2; // default 2 inputs
        }

        // Only the two-input case limits outputs: inputs="2" with outputs="3" reports an error and
        // builds one output, while three inputs with three outputs pass unchanged.
        if (numInputs == 2 && numOutputs != 1)
        {
          IssueError(new QParserException(context,
            string.Format(CoreResources.WrongNumberOfOutputs_Expected_Actual, 1, numOutputs)));
          numOutputs = 1;
        }

        var newMux = new QModelSystemSelector(solver, numInputs, numOutputs);

        newMux.Name = inputGroup.Name;
        newMux.ID = inputGroup.ID;

        // Input wiring matches the other operator blocks: child i feeds input i from its output
        // port 0.
        for (var i = 0; i < inputGroup.Children.Count; i++)
        {
          var child = (IQModelWire)inputGroup.Children[i];
          newMux.SetInputSignals(i, child, 0);
        }

        if (!string.IsNullOrWhiteSpace(newMux.Name))
          this.AddVariable(context, newMux.ID,
                           newMux.Name, newMux);

        if (parentGroup != null)
          parentGroup.AddChild(newMux);
      }
      #endregion
    }
  }
}

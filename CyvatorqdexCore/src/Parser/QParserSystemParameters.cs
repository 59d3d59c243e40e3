/*
 * A model group describing a parameterised system. It keeps input and output names with their
 * widths in parallel lists, and holds the code text for outputs and derivatives together with line
 * maps for each. AddInput and AddOutput append a name and a width together, so index i in a name
 * list matches index i in its width list. Port counts are taken from the name lists. Duplicate
 * names are not checked.
 */
using Cyvator.qdex.Core.Models;
using Cyvator.qdex.Core.Scripting;
using System.Collections.Generic;

namespace Cyvator.qdex.Core.Parser
{
    public class QParserSystemParameters : QModelGroup
    {
        private List<string> inputNames;
        private List<string> outputNames;
        private List<int> inputWidths;
        private List<int> outputWidths;

        /// <summary>
        /// Code text and its line maps are public fields set by callers and are not validated here.
        /// </summary>
        public string OutputsCode;
        public IList<QScriptLineMap> OutputsCodeLineMaps;
        public string DerivativesCode;
        public IList<QScriptLineMap> DerivativesCodeLineMaps;

        /// <summary>
        /// Exposes the internal list through the read-only interface; later additions appear in it.
        /// </summary>
        public IReadOnlyList<string> InputNames
        {
            get { return inputNames; }
        }

        public IReadOnlyList<string> OutputNames
        {
            get { return outputNames; }
        }

        public IReadOnlyList<int> InputWidths
        {
            get { return inputWidths; }
        }

        public IReadOnlyList<int> OutputWidths
        {
            get { return outputWidths; }
        }

        public int NumberOfInputPorts
        {
            // Counts names, which equals the width count because both lists grow only together.
            get { return InputNames.Count; }
        }

        public int NumberOfOutputPorts
        {
            get { return OutputNames.Count; }
        } 

        public QParserSystemParameters(IQModel parent) : base(parent)
        {
            inputNames = new List<string>();
            outputNames = new List<string>();
            inputWidths = new List<int>();
            outputWidths = new List<int>();
        }

        /// <summary>
        /// Appends to both lists in one step to keep the indices aligned.
        /// </summary>
        public void AddInput(string name, int width)
        {
            inputNames.Add(name);
            inputWidths.Add(width);
        }

        public void AddOutput(string name, int width)
        {
            outputNames.Add(name);
            outputWidths.Add(width);
        }
    }
}

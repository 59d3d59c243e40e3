/*
 * A signal switch with two modes, set by the input port count. With one input port, each output
 * element takes the input element at the matching index in Selection, so the output width is the
 * selection length. With several input ports there is one output port per selection entry, and
 * output port i copies input port Selection[i] in full. Selection is validated and copied under
 * the workspace write lock, and read as a clone under the read lock.
 */
using System;

namespace Cyvator.qdex.Core.Models
{
    public class QModelSystemManualSwitch : QModelSystem
    {
        /// <summary>
        /// In multi-port mode the base gets selection.Length as the output port count; in
        /// single-port mode there is always one output port.
        /// </summary>
        public QModelSystemManualSwitch(QModelSolver context, int numInputPorts, int[] selection)
            : base(context, numInputPorts, numInputPorts > 1 ? selection.Length : 1)
        {
            Selection = selection;
        }

        public int[] Selection
        {
            get
            {
                solverContext.SimContext.AcquireWorkspaceReadLock();
                // A clone is returned so callers cannot change the stored selection without going
                // through the setter's checks.
                try { return (int[])selection.Clone(); }
                finally { solverContext.SimContext.ReleaseWorkspaceReadLock(); }
            }
            set
            {
                if (value == null || value.Length == 0)
                    throw new QException(this, string.Format(CoreResources.ArgumentNull_Name, "Selection"));
                if (NumberOfInputPorts > 1 && value.Length != NumberOfOutputPorts)
                    throw new QException(this, string.Format(CoreResources.ArgumentOutOfRange_Name_Value, "Selection", value.Length));
                for (var i = 0; i < value.Length; ++i)
                {
                    // A width of -1 means the input width is not resolved yet, so the upper bound
                    // is skipped here; EvaluateOutputs checks it again once widths are known.
                    if ((value[i] < 0) || (NumberOfInputPorts == 1 && GetInputPortWidth(0) != -1 && value[i] >= GetInputPortWidth(0)) || (NumberOfInputPorts > 1 && value[i] >= NumberOfInputPorts))
                        throw new QException(this, string.Format(CoreResources.ArgumentOutOfRange_Name_Value, "Selection", value[i]));
                }
                // Validation runs before the lock is taken, so a rejected value leaves the stored
                // selection and port widths unchanged.
                solverContext.SimContext.AcquireWorkspaceWriteLock();
                try
                {
                    selection = new int[value.Length];
                    value.CopyTo(selection, 0);
                    // In single-port mode the output width always follows the selection length.
                    if (NumberOfInputPorts == 1)
                        SetOutputPortWidth(0, value.Length);
                }
                finally { solverContext.SimContext.ReleaseWorkspaceWriteLock(); }
            }
        }

        public override string SystemName
        {
            get { return systemName; }
        }

        protected override void EvaluateOutputs(double t)
        {
            if (U == null)
                return;
            if (Y == null)
                throw new QException("Error: cannot compute the system output because the output signal is null.");

            if (NumberOfInputPorts == 1)
            {
                var u = GetInputPort(0);
                var y = GetOutputPort(0);
                var inputWidth = GetInputPortWidth(0);
                // Example: input width 4 and selection {3, 0} give y[0] = u[3] and y[1] = u[0]. An
                // index at or beyond the input width throws here.
                for (int idx = 0; idx < selection.Length; ++idx)
                {
                    if (selection[idx] >= 0 && selection[idx] < inputWidth)
                        y[idx].Value = u[selection[idx]].Value;
                    else
                        throw new QException(this, string.Format(CoreResources.ArgumentOutOfRange_Name_Value, "Selection", selection[idx]));
                }
            }
            else
            {
                for (var i = 0; i < selection.Length; ++i)
                {
                    // Unlike the single-port branch, an out-of-range entry is skipped, so that
                    // output port keeps its previous values.
                    if (selection[i] >= 0 && selection[i] < NumberOfInputPorts)
                    {
                        var u = GetInputPort(selection[i]);
                        var y = GetOutputPort(i);
                        var outputWidth = GetOutputPortWidth(i);
                        // This copies the output width from the input, which
                        // DetermineOutputSignalDimensions sets to the shared input width.
                        for (var idx = 0; idx < outputWidth; ++idx)
                            y[idx].Value = u[idx].Value;
                    }
                }
            }
        }

        public override void SetDefaultSignalDimensions()
        {
            if (NumberOfInputPorts == 1)
            {
                SetInputPortWidth(0, -1);
                SetOutputPortWidth(0, selection.Length);
            }
            else
            {
                for (var i = 0; i < NumberOfInputPorts; ++i)
                    SetInputPortWidth(i, -1);
                for (var i = 0; i < NumberOfOutputPorts; ++i)
                    SetOutputPortWidth(i, -1);
            }
        }

        public override void DetermineOutputSignalDimensions(bool inputsResolved)
        {
            if (NumberOfInputPorts == 1)
            {
                SetOutputPortWidth(0, selection.Length);
                return;
            }
            // Unresolved ports report -1, so Math.Max picks any resolved width over them. Example:
            // widths {3, -1, 3} give 3.
            var inputSize = GetInputPortWidth(0);
            for (var i = 1; i < NumberOfInputPorts; ++i)
            {
                var iSize = GetInputPortWidth(i);
                inputSize = Math.Max(inputSize, iSize);
            }
            // If every input is still -1, output widths stay as they are until a later pass.
            if (inputSize != -1)
            {
                for (var i = 0; i < NumberOfInputPorts; ++i)
                {
                    var iSize = GetInputPortWidth(i);
                    // Unresolved ports are allowed, but resolved ones must match. Example: {3, 2}
                    // throws with expected 3 and actual 2.
                    if (iSize != -1 && iSize != inputSize)
                        throw new QException(this, string.Format(CoreResources.InputsMismatch_Expected_Actual, inputSize, iSize));
                }
                for (var i = 0; i < NumberOfOutputPorts; ++i)
                    SetOutputPortWidth(i, inputSize);
            }
        }

        public override int GetDefaultInputSignalDimension(int port)
        {
            int inputDimension;
            if (NumberOfInputPorts == 1)
            {
                inputDimension = selection.Length;
            }
            else
            {
                inputDimension = GetInputPortWidth(0);
                // The port argument is reused as the loop counter, so the result is the same for
                // every port.
                for (port = 1; port < NumberOfInputPorts; ++port)
                {
                    var iSize = GetInputPortWidth(port);
                    inputDimension = Math.Max(inputDimension, iSize);
                }
            }
            return inputDimension;
        }

        static readonly string systemName = "Manual Switch";

        int[] selection;
    }
}

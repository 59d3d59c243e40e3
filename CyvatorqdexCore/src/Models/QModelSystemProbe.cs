/*
 * Passes its input signal through unchanged and, at major timesteps, forwards the values to the
 * object set as Target: a plot, a point data series, a text view, a stream or a client. The
 * conditional form adds a second port whose scalar gates those forwards and is copied to a second
 * output. Through the constructor the probe subscribes to simulation state changes, so stream and
 * client targets are closed on initializing and reopened on running, while InitializeWorkVectors
 * and InitializeOutputs both clear plot, series and text targets through ResetTarget. During width
 * resolution output 0 takes input 0's width, and the gate ports are fixed at 1.
 */
using System;
using System.Text;
using Cyvator.qdex.Core.Bindings;
using Cyvator.qdex.Core.Style;

namespace Cyvator.qdex.Core.Models
{
    public class QModelSystemProbe : QModelSystem
    {
        /// <summary>
        /// The conditional form adds a second port whose scalar value gates the updates to the
        /// target and is also passed through.
        /// </summary>
        public QModelSystemProbe(QModelSolver context, bool conditional = false)
            : this(context, conditional ? 2 : 1)
        {
        }
        /// <summary>
        /// One count serves for both inputs and outputs, so the conditional form has two of each.
        /// </summary>
        QModelSystemProbe(QModelSolver context, int numIO)
            : base(context, numIO, numIO)
        {
            // By default values are plotted against simulation time; when this is false, input
            // elements are read as x,y pairs.
            UseTime = true;
            // Stream and client targets are closed while initializing and opened when running,
            // following the simulation state.
            context.SimContext.OnStateChanged += OnStateChangedHandler;
        }

        /// <summary>
        /// When Target is null or of any type not checked below, EvaluateOutputs only passes the
        /// values through.
        /// </summary>
        public IQModel Target;
        public bool UseTime;
        /// <summary>
        /// The target's type is checked again on each state change, so a Target assigned after
        /// construction is still handled; states other than Initializing and Running do nothing.
        /// </summary>
        private async void OnStateChangedHandler(QControlState state)
        {
            QModelStream stream;
            QModelClient client;

            if ((stream = Target as QModelStream) != null)
            {
                switch (state)
                {
                case QControlState.Initializing:
                    await stream.Stream.CloseAsync();
                    break;
                case QControlState.Running:
                    // The connection is made only when none is open, so a Running notification on
                    // a connected stream does not connect again.
                    if (!stream.Stream.IsConnected)
                        stream.Stream.Connect(stream.Uri, 5000);
                    break;
                }
            }
            else if ((client = Target as QModelClient) != null)
            {
                switch (state)
                {
                case QControlState.Initializing:
                    client.Close();
                    break;
                case QControlState.Running:
                    if (!client.IsOpen)
                        client.Open();
                    break;
                }
            }
        }

        void AddPointsToPlot(IQModelPlot plot, double t, QSignal[] u, QSignal[] y, int width)
        {
            if (UseTime)
            {
                // Only as many series as the plot has and the input supplies are fed; 3 series
                // with width 5 fill series 0 to 2 from elements 0 to 2.
                var plotSize = Math.Min(plot.DataSeries.Count, width);
                for (var i = 0; i < plotSize; ++i)
                    plot.DataSeries[i].AddData(new QPoint((float)t, (float)u[i].Value));
            }
            else
            {
                // Without time the inputs are taken as x,y pairs, so width 5 gives two points and
                // the last element is dropped.
                var plotSize = Math.Min(plot.DataSeries.Count, width / 2);
                for (var i = 0; i < plotSize; ++i)
                    plot.DataSeries[i].AddData(new QPoint((float)u[2 * i].Value, (float)u[2 * i + 1].Value));
            }
        }

        public override string SystemName
        {
            get { return systemName; }
        }

        /// <summary>
        /// Unlike other systems, a missing output here is not an error; any missing port, or an
        /// unresolved width, makes the step return without doing anything.
        /// </summary>
        protected override void EvaluateOutputs(double t)
        {
            if (U == null)
                return;
            if (Y == null)
                return;

            var input0 = GetInputPort(0);
            if (input0 == null)
                return;
            var y = GetOutputPort(0);
            if (y == null)
                return;
            var inputSize = GetInputPortWidth(0);
            // This also catches an input width that is still -1, unresolved.
            if (inputSize < 1)
                return;
            bool doUpdate;

            if (NumberOfInputPorts > 1)
            {
                // Without a gate input the target is not updated, though the pass-through below
                // still runs.
                doUpdate = false;

                var input1 = GetInputPort(1);
                if (input1 != null)
                {
                    // The gate counts as open only for values above double.Epsilon, so zero and
                    // negative values leave the target unchanged.
                    doUpdate = input1[0].Value > double.Epsilon;
                    var y1 = GetOutputPort(1);
                    if (y1 != null)
                        y1[0].Value = input1[0].Value;
                }
            }
            else
                doUpdate = true;

            // The pass-through happens every step, whether or not the gate is open.
            for (var i = 0; i < inputSize; ++i)
                y[i].Value = input0[i].Value;

            if (doUpdate)
            {
                // Only major timesteps are sent to targets, so intermediate solver steps do not
                // show up as extra samples.
                if (!this.solverContext.IsMinorTimestep)
                {
                    IQModelPlot plot;
                    QModelDataSeriesPoint dataSeries;
                    IQModelText text;
                    QModelStream stream;
                    QModelClient client;

                    // The target types are checked in this order and the first match wins, so a
                    // single target gets only one kind of update per step.
                    if ((plot = Target as IQModelPlot) != null)
                        AddPointsToPlot(plot, t, input0, y, inputSize);
                    else if ((dataSeries = Target as QModelDataSeriesPoint) != null)
                    {
                        // One element, or time mode, plots against t; two give an x,y point; three
                        // or more add a color taken from the third element.
                        if (UseTime || inputSize < 2)
                            dataSeries.AddData(new QPoint((float)t, (float)input0[0].Value));
                        else if (inputSize == 2)
                            dataSeries.AddData(new QPoint((float)input0[0].Value, (float)input0[1].Value));
                        else
                            dataSeries.Add((float)input0[0].Value, (float)input0[1].Value, (QColor)(uint)input0[2].Value);
                    }
                    else if ((text = Target as IQModelText) != null)
                    {
                        // One StringBuilder is kept and reused across steps instead of a new one
                        // being built per evaluation.
                        if (stringBuffer == null)
                            stringBuffer = new StringBuilder();
                        else
                            stringBuffer.Clear();
                        var width = GetInputPortWidth(0);
                        for (var j = 0; j < width; ++j)
                        {
                            // Input [1, 2.5] becomes "1,2.5" on one line, or 1 and 2.5 on separate
                            // lines when the text view is multiline.
                            stringBuffer.Append(input0[j].Value);
                            if (j < width - 1)
                            {
                                if (text.IsMultiline)
                                    stringBuffer.AppendLine();
                                else
                                    stringBuffer.Append(',');
                            }
                        }
                        text.Text = stringBuffer.ToString();
                    }
                    else if ((stream = Target as QModelStream) != null)
                    {
                        // The buffer is sized at first use and resized whenever the input width
                        // changes between runs.
                        if (doubleBuffer == null || doubleBuffer.Length != inputSize)
                            doubleBuffer = new double[inputSize];
                        for (var idx = 0; idx < inputSize; ++idx)
                            doubleBuffer[idx] = y[idx].Value;
                        // The y values are sent; they were just copied from the input, so they
                        // equal it.
                        stream.Stream.SendDoubleArray(doubleBuffer);
                    }
                    else if ((client = Target as QModelClient) != null)
                    {
                        if (doubleBuffer == null || doubleBuffer.Length != inputSize)
                            doubleBuffer = new double[inputSize];
                        for (var idx = 0; idx < inputSize; ++idx)
                            doubleBuffer[idx] = y[idx].Value;
                        client.SendDoubleArray(doubleBuffer);
                    }
                }
            }
        }

        /// <summary>
        /// The gate ports start at width 1, already resolved, so only port 0 goes through width
        /// resolution.
        /// </summary>
        public override void SetDefaultSignalDimensions()
        {
            SetInputPortWidth(0, -1);
            if (NumberOfInputPorts > 1)
                SetInputPortWidth(1, 1);
            SetOutputPortWidth(0, -1);
            if (NumberOfOutputPorts > 1)
                SetOutputPortWidth(1, 1);
        }

        public override void DetermineOutputSignalDimensions(bool inputsResolved)
        {
            if (!inputsResolved)
                return;
            var inputWidth = GetInputPortWidth(0);
            SetOutputPortWidth(0, inputWidth);
        }

        public override void InitializeWorkVectors()
        {
            ResetTarget();
        }

        /// <summary>
        /// Both InitializeWorkVectors and InitializeOutputs call this; stream and client targets
        /// are not touched here but in OnStateChangedHandler.
        /// </summary>
        void ResetTarget()
        {
            // Targets are only cleared when the output width has been resolved.
            if (GetOutputPortWidth(0) < 1)
                return;

            IQModelPlot plot = Target as IQModelPlot;
            if (plot != null)
                plot.Reset();
            else
            {
                QModelDataSeriesPoint dataSeries;
                IQModelText text;

                if ((dataSeries = Target as QModelDataSeriesPoint) != null)
                    dataSeries.Clear();
                else if ((text = Target as IQModelText) != null)
                    text.Text = string.Empty;
            }
        }

        public override void InitializeOutputs()
        {
            // The base outputs are initialized first, and then the target is cleared so that no
            // data from an earlier run remains.
            base.InitializeOutputs();
            ResetTarget();
        }

        static readonly string systemName = "Probe";

        /// <summary>
        /// Kept between evaluations: the text buffer is reused, and the array is reallocated only
        /// when the input width changes.
        /// </summary>
        StringBuilder stringBuffer;
        double[] doubleBuffer;
    }
}

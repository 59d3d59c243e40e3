/*
 * Records which signals of one source system feed a sink system and applies that wiring. Each
 * SignalMap entry maps a sink-side reference (sink input port and index) to a source-side
 * reference (source output port and index), where an index of -1 stands for the whole port.
 * DetermineSignalDimensions fills in each entry's Dimension from port widths, and ConnectSignals
 * places the source's output QSignal objects into the sink's input arrays.
 */
using System.Collections.Generic;

namespace Cyvator.qdex.Core.Models
{
    /// <summary>
    /// Represents an output port signal direction, along with the destination systems and input ports.
    /// </summary>
    public class QSourceSystem
    {
        /// <summary>
        /// The source system
        /// </summary>
        public readonly QModelSystem System;
        /// <summary>
        /// Gets the <see cref="Dictionary"/> of <see cref="QSignalReference"/>.
        /// </summary>
        public Dictionary<QSignalReference, QSignalReference> SignalMap { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="QSourceSystem"/> class.
        /// </summary>
        /// <param name="system">The system.</param>
        public QSourceSystem(QModelSystem system)
        {
            this.System = system;
            // Keys compare by Port and Signal only, so each sink port and index appears once;
            // Dimension is outside equality and hashing, so changing it later does not disturb
            // lookup.
            SignalMap = new Dictionary<QSignalReference, QSignalReference>();
        }

        /// <summary>
        /// Connects the signals between source and sink.
        /// </summary>
        /// <param name="sink">The sink.</param>
        public void ConnectSignals(QModelSystem sink)
        {
            foreach (var keyValuePair in this.SignalMap)
            {
                // The key describes the sink, its Port being the sink input port and its Signal
                // the index in it; the value gives the source output port and index.
                int sourceInput = keyValuePair.Key.Port;
                int sinkSignal = keyValuePair.Key.Signal;
                int sourcePort = keyValuePair.Value.Port;
                int sinkSource = keyValuePair.Value.Signal;

                QSignal[] inputs = sink.GetInputPort(sourceInput);
                QSignal[] outputs = this.System.GetOutputPort(sourcePort);

                // Whole-port link: the first inputWidth source outputs fill the sink port from
                // index 0.
                if (sinkSignal == -1)
                {
                    int inputWidth = sink.GetInputPortWidth(sourceInput);

                    for (int i = 0; i < inputWidth; ++i)
                    {
                        // Stores the source's QSignal object itself, so values later written to
                        // the source output are read by the sink without copying.
                        inputs[i] = outputs[i];
                    }
                }
                else if (sinkSource == -1)
                {
                    // The whole source port lands in the sink port from offset sinkSignal, e.g.
                    // offset 2 and output width 3 fill sink indices 2, 3 and 4.
                    int outputWidth = this.System.GetOutputPortWidth(sourcePort);
                    
                    for (int i = 0; i < outputWidth; ++i)
                    {
                        inputs[sinkSignal + i] = outputs[i];
                    }
                }
                else
                {
                    inputs[sinkSignal] = outputs[sinkSource];
                }
            }
        }

        /// <summary>
        /// Determines the signal dimensions.
        /// </summary>
        /// <param name="sink">The sink</param>
        /// <returns>True if the dimension of any of the signals described by this source system changed</returns>
        public bool DetermineSignalDimensions(QModelSystem sink)
        {
            bool changed = false;

            foreach (var keyValuePair in this.SignalMap)
            {
                // Only entries whose dimension is not yet positive are resolved.
                if (keyValuePair.Key.Dimension <= 0 || keyValuePair.Value.Dimension <= 0)
                {
                    int sourceInput = keyValuePair.Key.Port;
                    int sinkSignal = keyValuePair.Key.Signal;
                    int sourceOutput = keyValuePair.Value.Port;
                    int sinkSource = keyValuePair.Value.Signal;

                    if (sinkSignal == -1)
                    {
                        int outputPortWidth = this.System.GetOutputPortWidth(sourceOutput);

                        // An unknown source width falls back to the sink's input width; if both
                        // are -1 the entry stays unresolved for a later call.
                        if (outputPortWidth == -1)
                        {
                            outputPortWidth = sink.GetInputPortWidth(sourceInput);
                        }

                        if (outputPortWidth != -1)
                        {
                            keyValuePair.Key.Dimension = outputPortWidth;
                            keyValuePair.Value.Dimension = outputPortWidth;
                            changed = true;
                        }
                    }
                    else if (sinkSource == -1)
                    {
                        int outputPortWidth = this.System.GetOutputPortWidth(sourceOutput);

                        if (outputPortWidth != -1)
                        {
                            keyValuePair.Value.Dimension = outputPortWidth;
                            changed = true;
                        }
                    }
                    else
                    {
                        // A single signal linked to a single signal always has width 1.
                        keyValuePair.Key.Dimension = 1;
                        keyValuePair.Value.Dimension = 1;
                        changed = true;
                    }
                }
            }

            // True if any dimension was assigned during this call.
            return changed;
        }
    }
}

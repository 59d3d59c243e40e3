/*
 * Video model with a source, alternate text, control state, control visibility and enablement, and
 * looping.
 */
using System;

using Cyvator.qdex.Core.Bindings;
using Cyvator.qdex.Core.Scripting;
using Cyvator.qdex.Core.Style;

namespace Cyvator.qdex.Core.Models
{
    public interface IQModelVideo : IQModel, IQVideo, IQControl, IQDurationReached
    {
        string Source { get; set; }
        string AlternateText { get; set; }

        new QControlState State { get; set; }

        QVisibility ControlsVisibility { get; set; }
        Boolean ControlsEnabled { get; set; }

        Boolean Loop { get; set; }

        /// <summary>
        /// SeekToTime takes seconds and SeekToPercent takes a percent, both as doubles.
        /// </summary>
        void SeekToTime(double seconds);
        void SeekToPercent(double percent);
    }
}

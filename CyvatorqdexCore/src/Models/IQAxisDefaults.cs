/*
 * Read-only default axis settings (type, scaling, Min, Max and grid-line display), mirroring the
 * matching IQModelAxis members.
 */
using Cyvator.qdex.Core.Bindings;

namespace Cyvator.qdex.Core.Models
{
    public interface IQAxisDefaults
    {
        QAxisType Type { get; }
        QAxisScaling Scaling { get; }
        double Min { get; }
        double Max { get; }
        bool DisplayMajorGridLines { get; }
        bool DisplayMinorGridLines { get; }
    }
}

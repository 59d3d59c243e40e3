using Cyvator.qdex.Core.Numerics;

namespace Cyvator.qdex.Core.Bindings
{
    /// <summary>
    /// A binding to a list of options of which any number can be selected. The value is a vector of the 1-based
    /// positions of the selected options, holding a single <c>0</c> when none is selected.
    /// </summary>
    public interface IQMultiSelectList : IQBindable, IQStylish, IQConcurrent, IQValue<vector>
    {
    }
}

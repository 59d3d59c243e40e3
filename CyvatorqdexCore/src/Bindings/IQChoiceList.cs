namespace Cyvator.qdex.Core.Bindings
{
    /// <summary>
    /// A binding to a list of choices. The value is the 1-based position of the selected choice, <c>0</c> when none is
    /// selected.
    /// </summary>
    public interface IQChoiceList : IQBindable, IQStylish, IQConcurrent, IQValue<int>
    {
    }
}

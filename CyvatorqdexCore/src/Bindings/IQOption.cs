namespace Cyvator.qdex.Core.Bindings
{
    /// <summary>
    /// A binding to one option of a <see cref="IQMultiSelectList"/>. Any number of options of the list can be selected.
    /// </summary>
    public interface IQOption : IQButton
    {
    }
}

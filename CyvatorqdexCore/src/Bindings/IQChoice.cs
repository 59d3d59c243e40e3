namespace Cyvator.qdex.Core.Bindings
{
    /// <summary>
    /// A binding to one choice of a <see cref="IQChoiceList"/>. Only one choice of the list can be selected.
    /// </summary>
    public interface IQChoice : IQButton
    {
    }
}

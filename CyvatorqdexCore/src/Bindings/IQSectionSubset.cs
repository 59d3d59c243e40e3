namespace Cyvator.qdex.Core.Bindings
{
    /// <summary>
    /// A binding to the part of a section that falls on one page, such as a page header or footer. It is laid out like a
    /// <see cref="IQStackLayout"/>.
    /// </summary>
    public interface IQSectionSubset : IQStackLayout
    {
    }
}

namespace Cyvator.qdex.Core.Views
{
    /// <summary>
    /// View of the header at the top of a page.
    /// </summary>
    public interface IQViewPageHeader : IQViewSectionSubset
    {
    }
}

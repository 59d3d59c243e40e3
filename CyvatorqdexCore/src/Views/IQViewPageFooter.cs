namespace Cyvator.qdex.Core.Views
{
    /// <summary>
    /// View of the footer at the bottom of a page.
    /// </summary>
    public interface IQViewPageFooter : IQViewSectionSubset
    {
    }
}

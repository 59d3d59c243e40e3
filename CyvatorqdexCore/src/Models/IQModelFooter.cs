namespace Cyvator.qdex.Core.Models
{
    /// <summary>
    /// Section repeated at the bottom of each page.
    /// </summary>
    public interface IQModelFooter : IQModelSection
    {
    }
}

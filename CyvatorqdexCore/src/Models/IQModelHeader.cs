namespace Cyvator.qdex.Core.Models
{
    /// <summary>
    /// Section repeated at the top of each page; the paginator also passes footers as this type.
    /// </summary>
    public interface IQModelHeader : IQModelSection
    {
    }
}

using Cyvator.qdex.Core.Bindings;
using Cyvator.qdex.Core.Style;
using Cyvator.qdex.Core.Views;

namespace Cyvator.qdex.Play.Droid.Views
{
    /// <summary>
    /// Represents a Page Header View in Play
    /// </summary>
    public class QViewPageHeader : QViewSectionSubset, IQViewPageHeader
    {
        #region Constructors
        ///<inheritdoc/>
        [Unity.InjectionConstructorAttribute]
        public QViewPageHeader(IQSectionSubset model) : base(model) { }

        #endregion
    }
}

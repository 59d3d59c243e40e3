/*
 * A stack-layout view for a section subset that answers tree lookups for its model's section
 * itself and hands every other model to the base search.
 */
using Cyvator.qdex.Core.Bindings;
using Cyvator.qdex.Core.Data;
using Cyvator.qdex.Core.Models;
using Cyvator.qdex.Core.Views;
using Cyvator.qdex.Core.Style;

namespace Cyvator.qdex.Play.Droid.Views
{
    /// <summary>
    /// Represents a Section Subset View in Play
    /// </summary>
    public class QViewSectionSubset : QViewStackLayout, IQViewSectionSubset
    {
        #region Constructors
        ///<inheritdoc/>
        [Unity.InjectionConstructorAttribute]
        public QViewSectionSubset(IQSectionSubset model) : base(model) { }

        #endregion

        #region Methods
        #region Tree Navigation

        ///<inheritdoc/>
        public override IQView FindView(IQBindable model)
        {
            // If boundModel is not an IQModelSectionSubset, the cast gives null and reading
            // Section throws.
            var modelSectionSubset = this.boundModel as IQModelSectionSubset;
            // The match uses reference identity, so an equal but distinct section object goes on
            // to the base search.
            if (ReferenceEquals(model,modelSectionSubset.Section))
            {
                return this;
            }
            return base.FindView(model);
        }
        #endregion
        #endregion

    }
}

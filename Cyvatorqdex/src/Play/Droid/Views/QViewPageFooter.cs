using Cyvator.qdex.Core.Bindings;
using Cyvator.qdex.Core.Data;
using Cyvator.qdex.Core.Style;
using Cyvator.qdex.Core.Views;
using System;
using Android.Widget;
using Android.Graphics;
using Object = Java.Lang.Object;

namespace Cyvator.qdex.Play.Droid.Views
{
    /// <summary>
    /// Represents a Page Footer View in Play
    /// </summary>
    public class QViewPageFooter : QViewStackLayout, IQViewPageFooter
    {
        #region Constructors
        ///<inheritdoc/>
        [Unity.InjectionConstructorAttribute]
        public QViewPageFooter(IQSectionSubset model) : base(model) { }
        #endregion
       
    }
}

using Cyvator.qdex.Core.Bindings;
using Cyvator.qdex.Core.Models;
using Cyvator.qdex.Core.Utilities;
using System.Linq;
using Unity;

namespace Cyvator.qdex.Core.Common.Classes
{
    /// <summary>
    /// Helper class to create objects that implement <see cref="IQCallout"/>.
    /// </summary>
    public static class QCalloutFactory
    {
        /// <summary>
        /// Creates a new callout.
        /// </summary>
        /// <param name="model">Bindable that contains the reference to the callout.</param>
        /// <param name="referencedModelName">Callout name.</param>
        public static IQCallout Create(IQBindable model, string referencedModelName)
        {
            // Plain-text callouts are chosen unless the referenced model carries formatting or
            // structure.
            bool basic = false;
            IQModel callout = null;
            try
            {
                // A model that is not an IQModel is treated like a missing one and yields a
                // plain-text callout.
                callout = model.GetReferencedModel(referencedModelName) as IQModel;
                if (callout != null)
                {
                    QModelStackLayout sl = callout as QModelStackLayout;
                    if (sl != null && sl.Children.Any())
                    {
                        QModelText text = sl?.Children[0] as QModelText;
                        // Basic only when the first child is text with exactly one unstyled span;
                        // further children are not examined.
                        if (text != null && text.FullText.Spans.Count == 1 && text.FullText.Spans[0].Formatting.Styles == QFormattingStyle.None)
                        {
                            basic = true;
                        }
                    }
                }
            }
            catch (QSourceException) { /*Suppress exception ok to display message only callout*/ }

            // Go with message callout.
            if (basic || callout == null)
            {
                // Each call resolves from the container; whether a new instance is returned
                // depends on its registration.
                return QContext.Container.Resolve<IQPlainTextCallout>();
            }

            // Text is more complicated.
            return QContext.Container.Resolve<IQModuleCallout>();
        }
    }
}

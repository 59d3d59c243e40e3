using System;

using Cyvator.qdex.Core.Bindings;
using Cyvator.qdex.Core.Style;
using Cyvator.qdex.Core.Utilities;

namespace Cyvator.qdex.Core.Models
{
    /// <summary>
    /// Instances of this interface are meant to be bounded and represents logical and visual elements.
    /// </summary>
    /// <seealso cref="Cyvator.qdex.Core.Bindings.IQBindable" />
    /// <seealso cref="Cyvator.qdex.Core.Bindings.IQStylish" />
    /// <seealso cref="System.IDisposable" />
    public interface IQModel : IQBindable, IQStylish, IQConcurrent, IDisposable
    {
        /// <summary>
        /// Unique for each model, used to map and look up models.
        /// </summary>
        Guid ID { get; }

        string Name { get; }

        /// <summary>
        /// The style set associted with this model. It is better to refer to this model's <see cref="IQStylish.ActiveStyle"/>
        /// that made up of this style set and the states of this model.
        /// </summary>
        IQStyleSet Style { get; }

        /// <summary>
        /// Null for the root of the tree.
        /// </summary>
        IQModel Parent { get; }

        /// <summary>
        /// Gets a string representation of a reference used to search for other models.
        /// The reference used to search for models are of the format
        /// "URI#parent-child-model-name".
        /// </summary>
        /// <example>
        /// This sample demonstrates that a model might have an associated reference string.
        /// <code>
        /// var name = "visualName";
        /// // the URI is QFileSystem_Uri, "doc/documentName.xml"
        /// // This URI could also be an external reference like "http://www.example.com/exampleFile.xml"
        /// var uri = "doc/documentName.xml";
        /// var parentName = "qdxParent";
        /// var parentUri = "#" + parentName;
        /// var parentModel = metadata.GetReferencedModel(new QSourceContext(uri), parentUri);
        ///
        /// Assert.IsTrue(parentModel is QModelGroup);
        /// Assert.IsTrue(parentModel.Name.Equals(parentName));
        /// Assert.IsTrue(parentModel.ReferenceString.Equals(parentUri));
        ///
        /// var childName = "qdxChild1Parent1";
        /// var childUri = uri + "#" + parentName + "-" + childName;
        /// var childModel = metadata.GetReferencedModel(new QSourceContext(childUri));
        ///
        /// Assert.IsTrue(childModel is QModelSection);
        /// Assert.IsTrue(childModel.Name.Equals(childName));
        /// Assert.IsTrue(childModel.ReferenceString.Equals(childUri));
        /// </code>
        /// </example>
        string ReferenceString { get; }

        /// <summary>
        /// Gets the referenced <see cref="IQModel"/> underneath the <see cref="IQModel"/> (QDX) tree structure.
        /// </summary>
        /// <param name="context">The source underneath that <see cref="IQModel"/> tree structure. This value should be supplied for context, if there are multiple IQModel documents in the same visual window.
        /// In other words, this value is optional unless the reference is not found without it.</param>
        /// <param name="reference">The absolute/relative reference to the <see cref="IQModel"/> within the <see cref="IQModel"/> tree structure.</param>
        /// <example>
        /// This sample demonstrates the <see cref="GetReferencedModel(QSourceContext, string)"/> and <see cref="ReferenceString"/>
        /// methods.
        /// <code language="C#">
        /// var name = "visualName";
        /// // the URI is QFileSystem_Uri, "doc/documentName.xml"
        /// var uri = "doc/documentName.xml";
        /// var parentName = "qdxParent";
        /// var parentUri = "#" + parentName;
        /// var parentModel = metadata.GetReferencedModel(new QSourceContext(uri), parentUri);
        /// Assert.IsTrue(parentModel is QModelGroup);
        /// Assert.IsTrue(parentModel.Name.Equals(parentName));
        /// Assert.IsTrue(parentModel.ReferenceString.Equals(parentUri));
        ///
        /// var childName = "qdxChild1Parent1";
        /// var childUri = uri + "#" + parentName + "-" + childName;
        /// var childModel = metadata.GetReferencedModel(new QSourceContext(childUri));
        /// Assert.IsTrue(childModel is QModelSection);
        /// Assert.IsTrue(childModel.Name.Equals(childName));
        /// Assert.IsTrue(childModel.ReferenceString.Equals(childUri));
        /// </code>
        /// </example>
        /// <seealso cref="ReferenceString"/>
        /// <returns>The referenced IQModel if the reference is valid directed toward an IQModel.
        /// Otherwise, null.</returns>
        IQModel GetReferencedModel(QSourceContext context, string reference);

        /// <summary>
        /// The mapping pairs each original model with its clone, so references inside the copied
        /// subtree can be pointed at the new copies. The parent becomes the Parent of the cloned
        /// root.
        /// </summary>
        IQModel DeepClone(System.Collections.Generic.Dictionary<IQModel, IQModel> modelMapping, IQModel parent);
    }
}

using System;
using System.Collections.Generic;
using Cyvator.qdex.Core.Bindings;
using Cyvator.qdex.Core.Numerics;
using Cyvator.qdex.Core.Parser;
using Cyvator.qdex.Core.Style;
using Cyvator.qdex.Core.Utilities;

namespace Cyvator.qdex.Core.Models
{
    /// <summary>
    /// Defines Q model in Cyvator Document Exchange format
    /// </summary>
    public abstract class QModel : QBindable, IQModel, IQDeepClone<QModel, IQModel>
    {
        /// <summary>Stored action for style changed event</summary>
        private Action StyleChangedAction;

        /// <summary>
        /// Default constructor that creates a truly static model that is not associated with a document
        /// </summary>
        protected QModel()
        {
            // A model with no parent gets a fresh style set with nothing to inherit from.
            Parent = null;
            Style = new QStyleSet();
            SetupStyleEvent();
        }

        /// <summary>
        /// Parent constructor
        /// </summary>
        /// <param name="parent">Parent model around which a visual hierarchy and inheritance tree is formed</param>
        protected QModel(IQModel parent)
        {
            if (parent == null)
                throw new ArgumentNullException("parent");

            Parent = parent;
            // The child style set is built from the parent's style, forming the inheritance chain
            // for style lookups.
            Style = new QStyleSet(parent.Style);
            SetupStyleEvent();
        }

        /// <summary>
        /// Style constructor is useful when not owned by a document, but the style needs to be specified
        /// </summary>
        /// <param name="style"></param>
        protected QModel(IQStyleSet style)
        {
            if (style == null)
                throw new ArgumentNullException("style");

            Parent = null;
            // The given style set is used as passed, not copied, so style changes are shared with
            // its other users.
            Style = style;
            SetupStyleEvent();
        }

        /// <inheritdoc />
        /// <summary>
        /// Sets up a hook for when the object is disposed
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }

        /// <inheritdoc />
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Retrieves the object in the hierarchy with the given name
        /// </summary>
        /// <param name="context">Source file details for debugging</param>
        /// <param name="reference">Attribute expected to be a reference (e.g. [parent.]grandparent.reference)</param>
        /// <returns>Object with the given qualified name in the document</returns>
        public IQModel GetReferencedModel(QSourceContext context, string reference)
        {
            // Splitting an empty reference yields one empty element, so the length check below
            // never fires; the empty name then only matches a model whose Name is empty.
            string[] nameElements = reference.Split('.');

            // Validate the reference
            if (nameElements.Length == 0)
                throw new QParserException(context, string.Format(CoreResources.UnableToResolveReference_Name, string.Empty));

            // The first element in the reference is specifies which element to search for
            string name = nameElements[0];

            // The first element in the reference can specify relative hierarchy (e.g. parent.child.button)
            // In searching for the declaring object, walk up the model hierarchy
            IQModel searchBase = this;
            // Walks from this model up through Parent links and stops at the first ancestor (or
            // this model itself) whose Name equals the first path element.
            while (searchBase != null)
            {
                // If the name matches, then stop the search
                if (searchBase.Name == name)
                    break;

                searchBase = searchBase.Parent;
            }

            // Fail if no first element parent was found in the hierarchy
            if (searchBase == null)
                throw new QParserException(context, string.Format(CoreResources.UnableToResolveReference_Name, name));

            // String length of entire path being resolved (used for reporting accurate error messages on partial match)
            int length = name.Length;

            // The remaining elements specify a path (as though it were a file system)
            for (int i = 1; i < nameElements.Length; i++)
            {
                name = nameElements[i];
                // Tracks how much of the reference has been consumed, adding one for the dot, so
                // errors quote only the prefix that failed; for "a.bc.d" the second step reports
                // "a.bc" (length 4).
                length += name.Length + 1;

                // Fail if the found object is not a parent
                IQModelGroup searchGroup = searchBase as IQModelGroup;
                // Any element after the first must resolve through a group; reaching a non-group
                // model before the path ends is an error.
                if (!(searchBase is IQModelGroup))
                    throw new QParserException(context, string.Format(CoreResources.UnableToResolveReference_Name, reference.Substring(0, length)));

                // Fail if no object with the given name was found on the given search base
                IQModel searchModel = searchGroup.GetChild(name);
                if (searchModel == null)
                    throw new QParserException(context, string.Format(CoreResources.UnableToResolveReference_Name, reference.Substring(0, length)));

                // Descend
                searchBase = searchModel;
            }

            // Once the whole path has been resolved, return the current
            // search base as the object specified by the reference
            return searchBase;
        }

        /// <inheritdoc />
        public override IQBindable GetReferencedModel(string relativeReference)
        {
            // Uses an empty source context, so parser errors raised here carry no file position.
            return GetReferencedModel(new QSourceContext(), relativeReference);
        }

        #region Styling

        private void SetupStyleEvent()
        {
            // The delegate is built once and reused on every style change, so no new closure is
            // allocated per event.
            StyleChangedAction = delegate
            {
                DoOnStyleChanged();
            };
            // The model subscribes to its own style set, so style changes, including those
            // inherited from a parent style, reach StyleChanged.
            Style.OnStyleChanged += StyleChanged;
        }

        #endregion

        /// <summary>
        /// Retrieves a vector property value as an array
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        protected double[] GetVectorProperty(string name, object value)
        {
            // A scalar double is returned as a one-element array, so callers can treat scalars and
            // vectors alike.
            if (value is double)
                return new double[] { (double)value };

            vector v = value as vector;
            if (v != null)
                return v.ToArray();

            // A null value gets past both checks and fails here on value.GetType().
            throw new QException(this, string.Format(CoreResources.InvalidPropertyType_Name_Type, name, value.GetType().Name));
        }

        #region IQModel properties and methods

        /// <summary>
        /// Property that is unique to this object in the document
        /// </summary>
        [QScriptable]
        public Guid ID { get; internal set; }

        /// <inheritdoc />
        [QScriptable]
        public string Name { get; internal set; }

        /// <summary>
        /// Gets the style scope at this position in the hierarchy
        /// </summary>
        [QScriptable]
        public IQStyleSet Style { get; private set; }

        /// <inheritdoc />
        public IQModel Parent { get; private set; }

        /// <summary>
        /// Returns a reference string for the model based on the name.
        /// </summary>
        public virtual string ReferenceString
        {
            get
            {
                // A blank or whitespace-only name falls back to the generic word "object".
                if (string.IsNullOrWhiteSpace(Name))
                    return "object";
                return Name;
            }
        }

        /// <inheritdoc />
        public override void StyleChanged()
        {
            // The style event is only dispatched when something is listening.
            if (StyleChangedListenersExist)
                DoPropertyEvent(StyleChangedAction, null, "StyleChanged");
        }

        #endregion

        #region IQDeepClone<QModel, IQModel> Members

        /// <summary>
        /// Subclasses that support cloning override this; any model type without an override cannot
        /// be deep-cloned.
        /// </summary>
        public virtual IQModel DeepClone(Dictionary<IQModel, IQModel> modelMapping, IQModel parent)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Deep clones members on the QModel class
        /// </summary>
        public void DeepCloneMembers(Dictionary<IQModel, IQModel> modelMapping, QModel original)
        {
            // The name is copied so references still resolve in the clone, but the ID is
            // regenerated so it stays unique in the document.
            Name = original.Name;
            ID = Guid.NewGuid();

            ((QStyleSet)Style).DeepCloneMembers(modelMapping, (QStyleSet)original.Style);
        }

        #endregion
    }
}

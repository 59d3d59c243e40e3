/*
 * A group model for a document section with a nesting level and an optional title text model.
 * ReferenceString shows the title text when there is one, and deep cloning copies the level and
 * clones the title under the new section.
 */
namespace Cyvator.qdex.Core.Models
{
    public class QModelSection : QModelGroup, IQModelSection, IQModelTitle
    {
        [QScriptable]
        public IQModelText Title { get; set; }

        public int Level { get; private set; }

        public override string ReferenceString
        {
            get
            {
                return Title != null ?
                    Title.Text :
                    base.ReferenceString;
            }
        }

        public QModelSection(IQModel parent, int level = 1)
            : base(parent)
        {
            Level = level;
        }

        public QModelSection(int level = 1)
        {
            Level = level;
        }

        public override IQModel DeepClone(System.Collections.Generic.Dictionary<IQModel, IQModel> modelMapping, IQModel parent)
        {
            // The clone starts at level 1 until DeepCloneMembers overwrites Level with the
            // original's.
            var clone = new QModelSection(parent);
            modelMapping.Add(this, clone);
            clone.DeepCloneMembers(modelMapping, this);
            return clone;
        }

        public void DeepCloneMembers(System.Collections.Generic.Dictionary<IQModel, IQModel> modelMapping, QModelSection original)
        {
            base.DeepCloneMembers(modelMapping, original);
            Level = original.Level;
            if (original.Title != null)
            {
                // The title is cloned with the new section as its parent and recorded in the same
                // modelMapping.
                Title = (IQModelText)original.Title.DeepClone(modelMapping, this);
            }
        }
    }
}

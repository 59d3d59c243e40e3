/*
 * Figure layout that keeps its title after every other child: AddChild inserts new children just
 * before the title, and setting Title replaces the old title in place.
 */
namespace Cyvator.qdex.Core.Models
{
    public class QModelFigure : QModelStackLayout, IQModelTitle
    {
        private IQModelText title;

        public IQModelText Title
        {
            get { return title; }
            set
            {
                if (value != null)
                {
                    // With no title yet, IndexOf gives -1, so AddChild appends the new title at
                    // the end; null assignments are ignored.
                    int index = Children.IndexOf(title);
                    title = value;
                    if (index >= 0)
                        children[index] = value;
                    else
                        AddChild(value);
                }
            }
        }

        public QModelFigure(IQModel parent)
            : base(parent)
        {
        }

        public override void AddChild(IQModel child)
        {
            // For example, with children [A, T] where T is the title, AddChild(B) finds T at index
            // 1 and produces [A, B, T].
            int titleIndex = children.IndexOf(title);
            if (titleIndex < 0)
                titleIndex = children.Count;
            children.Insert(titleIndex, child);
        }
    }
}

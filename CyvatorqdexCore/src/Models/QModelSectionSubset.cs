/*
 * A stack layout tied to a section, whose style links to that section's style. The second
 * constructor carries the section and the current header and footer over from an existing subset.
 */
namespace Cyvator.qdex.Core.Models
{
    public class QModelSectionSubset : QModelStackLayout, IQModelSectionSubset
    {
        public IQModelHeader CurrentHeader;
        public IQModelHeader CurrentFooter;

        public IQModelSection Section { get; private set; }

        public QModelSectionSubset(IQModel parent, IQModelSection section)
            : base(parent)
        {
            Section = section;
            Style.AddLinkToStyles(section.Style, true);
        }

        public QModelSectionSubset(IQModel parent, QModelSectionSubset subset)
            : base(parent)
        {
            Section = subset.Section;
            CurrentHeader = subset.CurrentHeader;
            CurrentFooter = subset.CurrentFooter;
            Style.AddLinkToStyles(subset.Section.Style, true);
        }
    }
}

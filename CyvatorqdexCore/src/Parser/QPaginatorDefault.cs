using System;
using System.Collections.Generic;
using System.Linq;

using Cyvator.qdex.Core.Bindings;
using Cyvator.qdex.Core.Models;
using Cyvator.qdex.Core.Style;
using Cyvator.qdex.Core.Utilities;

namespace Cyvator.qdex.Core.Parser
{
    /// <summary>
    /// The default pagination engine.
    /// </summary>
    public class QPaginatorDefault : IQPaginator
    {
        private IQModelDocument document = null;
        private List<IQModelPage> pages = new List<IQModelPage>();
        private QModelPage currentPage = null;
        private WeakReference<IQPage> currentPageReference = null;
        private Stack<QModelSectionSubset> currentSubsets = new Stack<QModelSectionSubset>();
        private List<QParserReference> references = new List<QParserReference>();
        private IQModelHeader currentHeader = null;
        private IQModelHeader currentFooter = null;
        private Dictionary<IQBindable, WeakReference<IQPage>> pageMap = new Dictionary<IQBindable, WeakReference<IQPage>>();
        /// <summary>
        /// Sections whose Level is at or below pageLevel start a new page. Deeper sections become
        /// subsets nested inside the current page.
        /// </summary>
        private int pageLevel;
        /// <summary>
        /// True while no page is open for content. The next content element then opens a page, and
        /// a footer is added only to a page that has not yet been ended.
        /// </summary>
        private bool pageEnded = true;

        public QPaginatorDefault(int pageLevel = 1)
        {
            document = null;
            pages = new List<IQModelPage>();
            currentSubsets = new Stack<QModelSectionSubset>();

            currentPage = null;
            currentPageReference = null;
            references = new List<QParserReference>();
            currentHeader = null;
            currentFooter = null;
            pageMap = new Dictionary<IQBindable, WeakReference<IQPage>>();
            this.pageLevel = pageLevel;
            pageEnded = true;
        }

        #region IPageBuilder members
        /// <summary>
        /// Gets the page map for this layout engine.
        /// </summary>
        /// <value>The page map for this layout engine.</value>
        public Dictionary<IQBindable, WeakReference<IQPage>> PageMap
        {
            get { return pageMap; }
        }

        #endregion

        // Adds the model with the current page reference
        private void AddToPageMap(IQModel model)
        {
            // Dictionary.Add throws if the same model is mapped twice, so each model must reach
            // the page map only once.
            pageMap.Add(model, currentPageReference);
        }

        //Make a deep clones of the header and footer section copies run and adds them to the page near the bottom recursively
        private void AddHeaderOrFooterChildren(QModelSectionSubset subset, IQModel root)
        {
            var child = root as QModelSection;

            //Make new subsection out of each section and add them to the page near the bottom
            if (child != null)
            {
                var newSubset = new QModelSectionSubset(subset, child);

                subset.AddChild(newSubset);
                AddToPageMap(newSubset);
                newSubset.AddChild(child.Title);
                foreach (var c in child.Children)
                {
                    AddHeaderOrFooterChildren(newSubset, c);
                }
            }
            else
            {
                subset.AddChild(root);
            }
        }

        private IQModelHeader GetHeaderModel(QStyleKey key)
        {
            IQModelHeader header = null;

            if (key == QStyleKey.Footer)
            {
                if (currentFooter != null)
                {
                    header = currentFooter;
                }

                // The stack enumerates from the innermost section outwards, so the nearest
                // section's footer wins over the document-level one.
                foreach (var subset in currentSubsets)
                {
                    if (subset.CurrentFooter != null)
                    {
                        header = subset.CurrentFooter;
                        break;
                    }
                }
            }
            else if (key == QStyleKey.Header)
            {
                if (currentHeader != null)
                {
                    header = currentHeader;
                }

                foreach (var subset in currentSubsets)
                {
                    if (subset.CurrentHeader != null)
                    {
                        header = subset.CurrentHeader;
                        break;
                    }
                }
            }

            return header;
        }

        //Add a header or footer to the current page with a hint provides the name of the node to retrieve the header or footer from
        private void AddHeaderOrFooter(QStyleKey key, IQModel parent, IQModelHeader header)
        {
            if (currentPage != null)
            {
                //If there was no valid hint or the hinted node wasn't a header retrieve the default header
                if (header == null)
                {
                    header = currentPage.Style.GetStyle<QModelHeader>(key, null);
                }

                if (header != null)
                {
                    // Make a deep clone of header/footer and add the clone to the page
                    var map = new Dictionary<IQModel, IQModel>();
                    // The clone is taken per page, so every page gets its own header instance. The
                    // map ties original models to their clones for cloned references.
                    var clone = (QModelHeader)header.DeepClone(map, parent);

                    QModelSectionSubset cloneHeaderFooter = null;
                    if (key == QStyleKey.Header)
                    {
                        cloneHeaderFooter = new QModelPageHeader(currentPage, clone);
                    }
                    else
                    {
                        cloneHeaderFooter = new QModelPageFooter(currentPage, clone);
                    }
                    AddToPageMap(cloneHeaderFooter);
                    currentPage.AddChild(cloneHeaderFooter);

                    //Iterate over the children and create a subset of each section and a clone of the content
                    foreach (var c in clone.Children)
                    {
                        AddHeaderOrFooterChildren(cloneHeaderFooter, c);
                    }

                    // Add references from header/footer to model mapping
                    references.AddRange(clone.References);
                }
            }
        }

        protected void AddHeaderOrFooter(QStyleKey key, IQModel parent)
        {
            var header = GetHeaderModel(key);
            AddHeaderOrFooter(key, parent, header);
        }

        private void HandleVisibilityChange(IQModelPage page, IQModel accessPoint)
        {

            //Set up the default visibility to be visible
            var visibility = QVisibility.Visible;
            IQModel root;

            // Check if anything in the parent chain is hidden.
            // Abort if nothing is found between the access point and the root
            for (root = accessPoint; (root != null) && (root != page); root = root.Parent)
            {
                if (root.Style.GetStyle(QStyleKey.Visibility, QVisibility.Visible) != QVisibility.Visible)
                {
                    visibility = QVisibility.Hidden;
                    break;
                }
            }

            //Set the visibility if it has changed
            var oldVisibility = page.Style.GetStyle(QStyleKey.Visibility, QVisibility.Visible);
            if (visibility != oldVisibility)
            {
                page.Style.SetStyle(QStyleKey.Visibility, visibility, true);
            }
        }

        //Make a new page, append it to the list of pages and reset the current heading to the new page
        private void AddNewPage(IQModelSection section = null)
        {
            QModelSectionSubset subsetItem;
            // The header is looked up before the subset stack is rebuilt, so it reflects the
            // sections that were open on the previous page.
            IQModelHeader header = GetHeaderModel(QStyleKey.Header);
            currentPage = new QModelPage(document);
            currentPageReference = new WeakReference<IQPage>(currentPage);
            // Styles are linked here rather than through the document because the page is not yet
            // attached to it.
            currentPage.Style.AddLinkToStyles(QStyleKey.Pages, false); // Needs to be initializer since the pages hasn't been added to the document yet
            pages.Add(currentPage);
            currentPage.PageNumber = pages.Count;
            var subsets = new QModelSectionSubset[currentSubsets.Count];
            currentSubsets.CopyTo(subsets, 0);
            IQModelGroup parent = currentPage;
            currentSubsets.Clear();
            // CopyTo writes from the top of the stack first, so walking backwards recreates the
            // open sections outermost first. Each one becomes a fresh subset on the new page,
            // nested in its parent.
            for (var i = subsets.Length - 1; i >= 0; --i)
            {
                subsetItem = new QModelSectionSubset(parent, subsets[i]);
                AddToPageMap(subsetItem);
                parent = subsetItem;
                currentSubsets.Push(subsetItem);
            }
            if (section != null)
            {
                subsetItem = new QModelSectionSubset(parent, section);
                AddToPageMap(subsetItem);
                AddToPageMap(section);
                currentSubsets.Push(subsetItem);
            }

            // Peek throws if nothing is on the stack, so a page needs either an open section or a
            // section argument.
            var deepestSubset = currentSubsets.Peek();
            AddHeaderOrFooter(QStyleKey.Header, deepestSubset, header);

            var page = currentPage;
            var vis = QVisibility.Visible;
            // The page's visibility is recomputed whenever any subset in its chain changes style,
            // so hiding any enclosing section hides the whole page.
            var styleHandler = new QStyleChangedHandler(() => HandleVisibilityChange(page, deepestSubset));
            parent = currentPage;
            // ElementAt(i) with i falling from Count-1 visits the stack from bottom to top, so
            // subsets are attached outermost first.
            for (var i = currentSubsets.Count - 1; i >= 0; --i)
            {
                subsetItem = currentSubsets.ElementAt(i);
                parent.AddChild(subsetItem);
                subsetItem.OnStyleChanged += styleHandler;
                if (subsetItem.Style.GetStyle(QStyleKey.Visibility, QVisibility.Visible) != QVisibility.Visible)
                {
                    vis = QVisibility.Hidden;
                }
                parent = subsetItem;
            }
            currentPage.Style.SetStyle(QStyleKey.Visibility, vis, true);
        }

        //Create a new page to the list of pages
        protected void CreateNewPage(IQModelSection section)
        {
            AddNewPage(section);
            pageEnded = false;
        }

        protected void AddSubsection(IQModelSection section)
        {
            var parent = currentSubsets.Peek();
            var newSubsection = new QModelSectionSubset(parent, section);
            AddToPageMap(newSubsection);
            AddToPageMap(section);
            parent.AddChild(newSubsection);
            currentSubsets.Push(newSubsection);
        }

        protected bool HasSubsets
        {
            get { return (currentSubsets.Count > 0); }
        }

        protected IQModelSectionSubset PopSection(IQModelSection section)
        {
            var s = currentSubsets.Peek();
            // Sections must close in the reverse order they were opened. A mismatch means an
            // improperly nested document.
            if (s.Section != section)
            {
                throw new QParserException(new QSourceContext(),
                    string.Format(CoreResources.InvalidEndOfSection, section.Name, section.ID, s.Section.Name, s.Section.ID));
            }
            currentSubsets.Pop();
            return s;
        }

        private void AddPageBreak()
        {
            if (!pageEnded)
            {
                AddHeaderOrFooter(QStyleKey.Footer, currentSubsets.Peek());
            }
            AddNewPage();
        }

        /// <summary>
        /// Gets the list of pages.
        /// </summary>
        /// <value>The list of pages.</value>
        public IList<IQModelPage> Pages
        {
            get { return pages; }
        }

        /// <summary>
        /// Gets the current page.
        /// </summary>
        /// <value>The current page.</value>
        public IQModelPage CurrentPage
        {
            get { return currentPage; }
        }

        /// <summary>
        /// Starts the document based on an existing set of models in the Document
        /// </summary>
        /// <param name="document">The document.</param>
        public void StartDocument(IQModelDocument document)
        {
            this.document = document;
        }

        /// <summary>
        /// Ends the document.
        /// </summary>
        /// <param name="document">The document.</param>
        public void EndDocument(IQModelDocument document)
        {
            foreach (var r in references)
            {
                r.Apply();
            }
            references.Clear();
            this.document = null;
        }

        /// <summary>
        /// Starts the Section. If a section is higher than the document break, create a new page, create
        /// a  clone of the section and start parsing elements that belong to that section.
        /// </summary>
        /// <param name="section">The Section.</param>
        public virtual void StartSection(IQModelSection section)
        {
            if (section.Level <= pageLevel)
            {
                if (currentSubsets.Count > 0)
                {
                    var parent = currentSubsets.Peek();
                    // The footer is only added when the innermost open section itself sits at page
                    // level. Inside deeper subsections the page is closed by EndSection instead.
                    if (!pageEnded && (parent.Section.Level <= pageLevel))
                    {
                        AddHeaderOrFooter(QStyleKey.Footer, parent);
                    }
                }
                CreateNewPage(section);
            }
            else
            {
                if (!HasSubsets)
                {
                    throw new QParserException(new QSourceContext(),
                        string.Format(CoreResources.MissingTopLevelSection, section.Name, section.ID));
                }
                AddSubsection(section);
            }
        }

        /// <summary>
        /// Ends the Section. Append the contents of the section directly to the document
        /// </summary>
        /// <param name="section">The Section.</param>
        public virtual void EndSection(IQModelSection section)
        {
            var parent1 = PopSection(section);
            // Only a section whose subset hangs directly off a page finishes that page with a
            // footer.
            if (!pageEnded && (parent1.Parent is QModelPage))
            {
                AddHeaderOrFooter(QStyleKey.Footer, parent1);
                pageEnded = true;
            }
        }

        /// <summary>
        /// Starts the element or section element.
        /// </summary>
        /// <param name="element">The Element.</param>
        public void StartSectionElement(IQModel element)
        {
            // Content after a page-level section has ended gets a continuation page that repeats
            // the sections still open.
            if (pageEnded)
            {
                AddPageBreak();
                pageEnded = false;
            }
            var section = element as IQModelSection;
            if (section != null)
            {
                AddSubsection(section);
            }
            else
            {
                currentSubsets.Peek().AddChild(element);
                AddToPageMap(element);
            }
        }

        /// <summary>
        /// Ends the element or section element.
        /// </summary>
        /// <param name="element">The element.</param>
        public void EndSectionElement(IQModel element)
        {
            var section = element as IQModelSection;
            if (section != null)
            {
                PopSection(section);
            }
        }

        public void StartHeader(IQModelHeader header)
        // If header is encountered, it'll be used as the default header and it applies to the current section and all subsections
        {
        }

        public void EndHeader(IQModelHeader header)
        {
            // A header met outside any section becomes the default for the document. Inside a
            // section it applies to that section and its subsections.
            if (!currentSubsets.Any())
            {
                currentHeader = header;
            }
            else
            {
                currentSubsets.Peek().CurrentHeader = header;
            }
        }

        public void StartFooter(IQModelHeader footer)
        {
        }

        public void EndFooter(IQModelHeader footer)
        {
            if (!currentSubsets.Any())
            {
                currentFooter = footer;
            }
            else
            {
                currentSubsets.Peek().CurrentFooter = footer;
            }
        }

        //Generates a new page for explicit page breaks
        public void PageBreak()
        {
            // An explicit break is ignored while no page is open, so repeated breaks never make
            // empty pages.
            if (!pageEnded)
            {
                AddPageBreak();
                pageEnded = false;
            }
        }
    }
}

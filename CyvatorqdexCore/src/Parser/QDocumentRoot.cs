using System;
using System.Collections.Generic;
using System.Linq;

using Cyvator.qdex.Core.Bindings;
using Cyvator.qdex.Core.Models;
using Cyvator.qdex.Core.Scripting;
using Cyvator.qdex.Core.Style;

namespace Cyvator.qdex.Core.Parser
{
    /// <summary>
    /// A root document containing information about a given document.
    /// </summary>
    public class QDocumentRoot : IDisposable
    {
        /// <summary>
        /// Gets the model document corresponding to this root.
        /// </summary>
        /// <value>The model document corresponding to this root.</value>
        public IQModelDocument Model { get; internal set; }

        /// <summary>
        /// Gets the pages present in this document.
        /// </summary>
        /// <value>The pages present in this document.</value>
        public IList<IQModelPage> Pages { get; internal set; }

        /// <summary>
        /// Gets the currently open page of this document, if any. 
        /// May return <em>null</em> if no pages are currently open.
        /// </summary>
        /// <value>The currently open page of this document, if any.</value>
        public IQModelPage ActivePage
        {
            get
            {
                // Pages is null until Repaginate has run and again after Dispose, so this returns
                // null in both cases as well as when no page is active.
                return Pages?.FirstOrDefault(p => p.Active);
            }
        }

        /// <summary>
        /// Gets the mapping of document content to pages.
        /// </summary>
        /// <value>The mapping of document content to pages.</value>
        public Dictionary<IQBindable, WeakReference<IQPage>> PageMap { get; internal set; }

        /// <summary>
        /// Gets the script container for this document.
        /// </summary>
        /// <value>The script container for this document.</value>
        public IQScript Script { get; private set; }

        /// <summary>
        /// Gets/sets the learning module ID associated with this document.
        /// </summary>
        /// <value>The learning module ID associated with this document.</value>
        public Guid LearningModuleId { get; set; }

        /// <summary>
        /// Create a new root instance.
        /// </summary>
        public QDocumentRoot(IQScript script)
        {
            Script = script;
        }

        /// <summary>
        /// Walks the model tree depth first. Divisions are sections but are passed to the paginator
        /// as plain elements, so they never start a page of their own.
        /// </summary>
        private void paginate(IQModelGroup parent, IQPaginator paginator)
        {
            foreach (var c in parent.Children)
            {
                var section = c as IQModelSection;
                if ((section != null) &&
                    !(c is QModelDivision))
                {
                    // StartSection, the recursion into the children and EndSection must stay
                    // paired in this order, because the paginator keeps a stack of open sections
                    // and throws if an end does not match the section on top.
                    paginator.StartSection(section);
                    paginate(section, paginator);
                    paginator.EndSection(section);
                }
                else if (c is IQModelPageBreak)
                {
                    paginator.PageBreak();
                }
                else
                {
                    paginator.StartSectionElement(c);
                    paginator.EndSectionElement(c);
                }
            }
        }

        /// <summary>
        /// Re-paginates using a new engine.
        /// </summary>
        /// <param name="paginator">The paginator to use.</param>
        public void Repaginate(IQPaginator paginator)
        {
            // The paginator resolves its collected references only in EndDocument, so Pages and
            // PageMap are read after it has finished.
            paginator.StartDocument(Model);
            paginate(Model, paginator);
            paginator.EndDocument(Model);
            Pages = paginator.Pages;
            PageMap = paginator.PageMap;
        }

        /// <summary>
        /// Does the work required when the document is opened.
        /// </summary>
        public void Open()
        {
            Model.FireOnDocumentOpened();
        }

        /// <summary>
        /// Does the work required when a document is closed.
        /// </summary>
        public void Close()
        {
            Model.FireOnDocumentClosed();
            // Close also disposes, which nulls Model, so calling Open or Close again afterwards
            // fails on the null Model.
            Dispose();
        }

        /// <summary>
        /// Given a reference in the form of file_name.module.section, tries to find the page that corresponds to the reference.
        /// </summary>
        /// <returns>The referenced page number, or zero if no such page exists.</returns>
        /// <param name="reference">The referenced section.</param>
        /// <param name="model">The referenced model.</param>
        public int GetReferencedPage(string reference, out IQBindable model)
        {
            var pageIndex = 0;
            model = null;
            if (!string.IsNullOrWhiteSpace(reference))
            {
                // If the assigned variable didn't start with the document name, prepend that as well
                if (!reference.StartsWith(Model.Name + "."))
                {
                    reference = Model.Name + "." + reference;
                }

                model = Model.GetReferencedModel(reference);
                pageIndex = GetPageNumber(model);
            }
            return pageIndex;
        }

        /// <summary>
        /// Gets the index of the page associated with a model.
        /// </summary>
        /// <returns>
        /// For pages and document, this is the one-based index of the page, otherwise 
        /// the zero-based index of page. Returns zero if the model doesn't have
        /// a corresponding page.
        /// </returns>
        public int GetPageNumber(IQBindable model)
        {
            var index = 0;
            // The page map holds weak references, so a page that has been collected also gives
            // zero, the same result as an unmapped model. PageMap must be set by Repaginate before
            // this is called.
            if (model != null && PageMap.TryGetValue(model, out WeakReference<IQPage> pageRef) && pageRef.TryGetTarget(out IQPage page))
            {
                index = page.PageNumber;
            }
            return index;
        }

        /// <summary>
        /// Disposes state if required. Supports IDisposable.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            // Pages are disposed separately from Model because they are built by the paginator
            // rather than held under the model tree.
            if (disposing)
            {
                if (Model != null)
                {
                    Model.Dispose();
                    Model = null;
                }
                if (Pages != null)
                {
                    foreach (var p in Pages)
                    {
                        p.Dispose();
                    }
                    Pages = null;
                }
            }
        }

        /// <summary>
        /// Disposes state if required. Supports IDisposable.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
    // This object will be cleaned up by the Dispose method.
    // Therefore, you should call GC.SupressFinalize to
    // take this object off the finalization queue
    // and prevent finalization code for this object
    // from executing a second time.
    GC.SuppressFinalize(this);
        }
    }
}

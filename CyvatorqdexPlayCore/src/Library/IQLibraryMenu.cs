/*
 * Declares the library menu's selection event and its payload, which each constructor fills with
 * either a sort type or a module group.
 */
using System;
using Cyvator.qdex.Core.Library;

namespace Cyvator.qdex.Play.Core.Library
{
    public interface IQLibraryMenu
    {
        event EventHandler<QMenuItemEventArgs> MenuItemSelected;
    }

    public class QMenuItemEventArgs : EventArgs
    {
        public QLibraryLearningModuleGroup Group { get; private set; }

        public QLibrarySortType SortType { get; set; }

        public QMenuItemEventArgs(QLibrarySortType sortType)
        {
            this.SortType = sortType;
        }

        /// <summary>
        /// Called with no argument, this leaves Group null and SortType at its type's default.
        /// </summary>
        public QMenuItemEventArgs(QLibraryLearningModuleGroup group = null)
        {
            this.Group = group;
        }
    }
}

/*
 * A settings entry with a title and an optional destination URI; the title-only constructor leaves
 * Destination null, and the string constructor parses its argument into a Uri.
 */
using System;

namespace Cyvator.qdex.Play.Core.Settings
{
    public class QTopLevelSettingsOptionItem
    {
        #region Properties

        public string Title { get; set; }

        public Uri Destination { get; set; }

        #endregion Properties

        #region Method

        public QTopLevelSettingsOptionItem(string title, Uri destination)
        {
            Title = title;
            Destination = destination;
        }

        /// <summary>
        /// The cast selects the Uri overload; a bare null would be ambiguous between the Uri and
        /// string constructors.
        /// </summary>
        public QTopLevelSettingsOptionItem(string title) : this(title, (Uri)null)
        {
        }

        public QTopLevelSettingsOptionItem(string title, string destination) : this(title, new Uri(destination))
        {
        }

        #endregion Method
    }
}

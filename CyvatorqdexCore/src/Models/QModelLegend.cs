/*
 * Keeps a legend's title, visibility and position for a parent model. Setting Title or Show to a
 * new value stores it and then fires the matching event through an action cached by Initialize.
 * Both constructors call Initialize before any property can be set, so those actions already exist
 * when a setter uses them.
 */
using System;
using Cyvator.qdex.Core.Bindings;
using Cyvator.qdex.Core.Style;

namespace Cyvator.qdex.Core.Models
{
    /// <summary>
    /// Legend model; Title and Show changes are raised through DoPropertyEvent only when a handler
    /// is attached.
    /// </summary>
    public class QModelLegend : QModelGroup, IQModelLegend
    {
        public string Title
        {
            get
            {
                return title;
            }
            set
            {
                // An equal value returns early, so assigning the current title raises no event.
                if (value != title) {
                    title = value;
                    if (OnTitleChanged != null) {
                        DoPropertyEvent(titleChangedAction, null, "Title");
                    }
                }
            }
        }
        private readonly IQModelPlot plot;
        private string title;

        public bool Show
        {
            get
            {
                return isShown;
            }
            set
            {
                if (value != isShown) {
                    isShown = value;
                    if (OnShowChanged != null) {
                        DoPropertyEvent(showChangedAction, null, "Show");
                    }
                }
            }
        }
        private bool isShown;

        public QLegendPosition Position { get; set; }

        public QModelLegend()
        {
            Initialize();
        }

        public QModelLegend(IQModel parent)
            : base(parent)
        {
            Initialize();
            // Stays null when the parent is not an IQModelPlot; the parameterless constructor
            // never sets it.
            plot = parent as IQModelPlot;
        }
        private Action titleChangedAction;
        private Action showChangedAction;

        /// <summary>
        /// The actions are built once so every property event reuses them and reads the current
        /// field values.
        /// </summary>
        private void Initialize()
        {
            titleChangedAction = () => OnTitleChanged?.Invoke(title);
            showChangedAction = () => OnShowChanged?.Invoke(isShown);
        }

        public event QValueChangedHandler<string> OnTitleChanged;
        public event QValueChangedHandler<bool> OnShowChanged;

        public void TitleChanged(string text)
        {
            Title = text;
        }

        /// <summary>
        /// The parameter shadows the field, but the assignment goes through Show, so the equality
        /// check and event still apply.
        /// </summary>
        public void ShowChanged(bool isShown)
        {
            Show = isShown;
        }
    }
}

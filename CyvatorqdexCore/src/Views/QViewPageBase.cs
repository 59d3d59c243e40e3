#region

using System;
using Cyvator.qdex.Core.Bindings;
using Cyvator.qdex.Core.Style;

#endregion

namespace Cyvator.qdex.Core.Views
{
    /// <summary>
    ///     Base Implementation of an <see cref="IQViewPage" />
    /// </summary>
    public abstract class QViewPageBase : QViewGroup, IQViewPage
    {
        #region Private data

        private IQPage pageModel;
        Action ActiveChangedAction;
        bool active;
        private QSenderQueue activeQueue;

        #endregion Private data

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="QViewPageBase"/> class.
        /// </summary>
        /// <param name="model">Model.</param>
        public QViewPageBase(IQPage model) : base(model)
        {
            // Active changes pass through a queue of size 10.
            pageModel = model;
            activeQueue = new QSenderQueue(10);
            // The action reads the active field when it runs. This is why the setter updates the
            // field before raising.
            ActiveChangedAction = new Action(() => OnActiveChanged?.Invoke(active));
        }

        #endregion Constructor

        #region IQViewPage

        /// <summary>
        ///     Gets the page number.
        /// </summary>
        /// <value>The page number.</value>
        public int PageNumber 
        {
            get
            {
                if(pageModel != null)
                {
                    return pageModel.PageNumber;
                }

                // A page with no model reports page number 0.
                return 0;
            }  
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="T:Cyvator.qdex.Core.Views.QViewPageBase"/> is active.
        /// </summary>
        /// <value><c>true</c> if active; otherwise, <c>false</c>.</value>
        public bool Active
        {
            get => active;
            set
            {
                // Setting the current value again raises nothing, so only real transitions are
                // reported.
                if (value != active)
                {
                    // The field must be assigned before DoPropertyEvent, because the action reads
                    // it.
                    active = value;
                    DoPropertyEvent(ActiveChangedAction, activeQueue, nameof(Active));
                }
            }
        }

        #endregion IQViewPage

        #region IQPage

        /// <summary>
        ///     Event that is raised when the active state changes
        /// </summary>
        public event QValueChangedHandler<bool> OnActiveChanged;

        /// <summary>
        ///     Notifies subscribers that the active state changes
        /// </summary>
        /// <param name="active">If set to <c>true</c> active.</param>
        public void ActiveChanged(bool active)
        {
            // This always throws. Active state is driven only through the Active setter on the
            // view.
            throw new NotImplementedException($"The {nameof(ActiveChanged)} handler cannot be called directly for the page view.");
        }
        #endregion IQPage

        #region IQView

        /// <summary>
        ///     Updates the underlying UI element based on the IQModel.
        /// </summary>
        public override void UpdateNativeView()
        {
            // A page refresh only applies style. It reads no model values.
            ApplyStyle();
        }
        #endregion IQView

        #region IDisposable

        /// <summary>
        /// Only managed disposal releases the queue, and the field is nulled so a repeat call is
        /// harmless.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if(disposing)
            {
                if(activeQueue != null)
                {
                    activeQueue.Dispose();
                    activeQueue = null;
                }
            }

            base.Dispose(disposing);
        }

        #endregion IDisposable
    }
}

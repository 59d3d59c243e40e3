using System;
using System.Threading.Tasks;

namespace Cyvator.qdex.Core
{
    /// <summary>
    /// Shared state and events for platform alerts. Subclasses supply the display, vibration and
    /// beep.
    /// </summary>
    public abstract class QAlertBase : IQAlert
    {
        #region Constants

        /// <summary>
        /// Read once when the type is first used, so later changes to the resource do not reach
        /// this default.
        /// </summary>
        private static string DEFAULT_TITLE = CoreResources.AppName;

        #endregion

        #region Property Members

        public string Title { get; set; }
        public string Message { get; set; }

        private string okButtonTitle = "OK";
        private string cancelButtonTitle = "Cancel";

        /// <summary>
        /// Null or empty values are ignored, so a button always keeps a non-empty caption.
        /// </summary>
        public string CancelButtonTitle
        {
            get { return cancelButtonTitle; }

            set
            {
                if(string.IsNullOrEmpty(value))
                {
                    return;
                }
                cancelButtonTitle = value;
            }            
        }

        public string OKButtonTitle
        {
            get { return okButtonTitle; }

            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    return;
                }
                okButtonTitle = value;
            }
        }

        public bool OKButtonIsDestructive { get; set; }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Raised through HandleDismissed. QAlertService hooks this to move its queue forward, so
        /// subclasses must raise it when the user closes the alert.
        /// </summary>
        public event EventHandler<EventArgs> OnDismissed;

        public event EventHandler<EventArgs> OnCancelled;

        #endregion

        #region Constructors

        /// <summary>
        /// Uses the app name as the title.
        /// </summary>
        protected QAlertBase(string message) : this(DEFAULT_TITLE, message)
        {

        }

        protected QAlertBase(string title, string message)
        {
            this.Title = title;
            this.Message = message;
        }

        /// <summary>
        /// Empty message with the default title.
        /// </summary>
        protected QAlertBase() : this(string.Empty)
        {
        }

        #endregion

        #region Helper Methods

        protected void HandleDismissed(object sender, EventArgs e)
        {
            OnDismissed?.Invoke(sender, e);
        }

        protected void HandleCancelled(object sender, EventArgs e)
        {
            OnCancelled?.Invoke(sender, e);
        }

        #endregion

        #region Interface Implementation

        /// <summary>
        /// Shows the alert with an OK button only.
        /// </summary>
        public abstract void Show();

        /// <summary>
        /// Shows the alert with an OK button only.
        /// </summary>
        public abstract Task ShowAsync();

        /// <summary>
        /// Shows the alert with both OK and Cancel buttons.
        /// </summary>
        public abstract void ShowOKCancel();

        /// <summary>
        /// Shows the alert as a notification.
        /// </summary>
        public abstract void ShowNotification();

        /// <summary>
        /// Causes the device to vibrate for a specified period of time/
        /// </summary>
        /// <param name="durationMs">vibration time in milliseconds</param>
        public abstract void Vibrate(long durationMs = 500);

        /// <summary>
        /// Produces a beep sound on the device.
        /// </summary>
        public abstract void Beep();

        #endregion
    }
}

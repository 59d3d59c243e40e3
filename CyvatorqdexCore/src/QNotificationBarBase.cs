using System;
using System.Threading.Tasks;

using Cyvator.qdex.Core.Library;
using Cyvator.qdex.Core.Style;

namespace Cyvator.qdex.Core
{
    /// <summary>
    /// Defines a "bar" like UI representation that shows information in the bottom area of the screen
    /// (overlaid).
    /// </summary>
    public abstract class QNotificationBarBase : IQNotificationBar
    {
        /// <summary>
        /// Gets or sets the module associated with the bar.
        /// </summary>
        public QLearningModule Module { get; set; }

        /// <summary>
        /// Gets or sets the text color used (this may be ignored on some platforms).
        /// </summary>
        public QColor TextColor { get; set; }

        /// <summary>
        /// Defines the action text color.
        /// </summary>
        private QColor actionTextColor;

        /// <summary>
        /// Duration (seconds) of how long call out should remain visible for.
        /// </summary>
        protected int duration;

        /// <summary>
        /// The action text associated with the notification.
        /// </summary>
        private string actionText;

        /// <summary>
        /// The message to display in the bar.
        /// </summary>
        protected string message;

        /// <summary>
        /// Creates a notification bar with a default message.
        /// </summary>
        public QNotificationBarBase() : this(string.Empty)
        {
        }

        /// <summary>
        /// Creates a notification bar with the given message.
        /// </summary>
        public QNotificationBarBase(string message)
        {
            this.message = message;
            TextColor = QColor.White;
            actionTextColor = QColor.Red;
            actionText = string.Empty;
            // The default is 5 seconds; the same default appears in SetDuration(int).
            duration = 5;
        }

        /// <summary>
        /// Gets a value indicating whether the notification bar is visible.
        /// </summary>
        public abstract bool IsVisible { get; }

        /// <summary>
        /// Dismisses the bar if it is visible, or ignores this if it is not.
        /// </summary>
        public abstract void Dismiss();

        /// <summary>
        /// Gets or sets whether or not the bar is indefinite (stays on screen).
        /// </summary>
        protected bool IsIndefinite
        {
            // Any value of -1 or less means the bar stays until dismissed.
            get { return duration <= -1; }
        }

        /// <summary>
        /// Set the action (button) in the Notification bar.
        /// </summary>
        /// <param name="actionText">The text of the action to be placed on the widget.</param>
        /// <param name="action">What should happen when the action is taken.</param>
        public abstract void SetAction(string actionText, Action action);

        /// <summary>
        /// Displays the bar.  If shown already, this will reset the duration on the bar (only applicable
        /// on platforms with a non-indefinite bar).
        /// </summary>
        public abstract void Show();

        /// <summary>
        /// Shows the notification on the page and immediately returns, IF the user has notification bars
        /// enabled.
        /// </summary>
        public abstract Task ShowNotificationAsync();

        /// <summary>
        /// Shows the notification on the page and immediately returns, IF the user has notification bars
        /// enabled.
        /// </summary>
        public abstract void ShowNotification();

        /// <summary>
        /// Fires when the bar has been clicked.
        /// </summary>
        public event EventHandler<EventArgs> OnClicked;

        /// <summary>
        /// Fires when the bar had been dismissed.
        /// </summary>
        public event EventHandler<EventArgs> OnDismissed;

        /// <summary>
        /// Handles the call out being dismissed.
        /// </summary>
        protected void HandleDismissed(object sender, EventArgs e)
        {
            // Raising the event with no subscribers does nothing.
            OnDismissed?.Invoke(sender, e);
        }

        /// <summary>
        /// Handles when the layer is clicked.
        /// </summary>
        protected void HandleClicked(object sender, EventArgs e)
        {
            OnClicked?.Invoke(sender, e);
        }

        /// <summary>
        /// Sets the action text color to the specified <see cref="QColor"/>.
        /// </summary>
        /// <param name="color">The <see cref="QColor"/> to use.</param>
        public void SetActionTextColor(QColor color)
        {
            actionTextColor = color;
        }

        /// <summary>
        /// Gets the duration of how long the bar should stay on screen.
        /// </summary>
        /// <returns>The duration.</returns>
        public int GetDuration()
        {
            return duration;
        }

        /// <summary>
        /// Sets the duration of how long the bar should stay on screen.
        /// </summary>
        /// <param name="seconds">The duration in seconds. This can also be <see cref="QNotificationDuration.ShortDuration"/>,
        /// <see cref="QNotificationDuration.LongDuration"/>, or <see cref="QNotificationDuration.Indefinite"/>.</param>
        public virtual void SetDuration(QNotificationDuration seconds)
        {
            // The enum values are cast directly to seconds, so the indefinite value must be -1 or
            // less for IsIndefinite to see it.
            duration = (int)seconds;
        }

        /// <summary>
        /// Sets the duration of how long the bar should stay on screen.
        /// </summary>
        /// <param name="seconds">The duration in seconds.</param>
        public virtual void SetDuration(int seconds = 5)
        {
            duration = seconds;
        }

        /// <summary>
        /// Gets the notification bar's message.
        /// </summary>
        /// <returns>The notification bar's message.</returns>
        public string GetMessage()
        {
            return message;
        }

        /// <summary>
        /// Sets the notification bar's message text.
        /// </summary>
        /// <param name="message">The notification bar's message.</param>
        public abstract void SetMessage(string message);

        /// <summary>
        /// Gets or sets the action text.
        /// </summary>
        public string ActionText
        {
            get
            {
                return actionText;
            }

            set
            {
                actionText = value;
            }
        }
    }
}

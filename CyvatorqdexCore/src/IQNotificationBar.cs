/*
 * Declares a notification bar tied to a learning module, with a message, a duration, colors and
 * one action. CS1591 warnings for missing XML docs are suppressed around it.
 */
#pragma warning disable 1591

using System;
using Cyvator.qdex.Core.Library;
using Cyvator.qdex.Core.Style;

namespace Cyvator.qdex.Core
{
    public interface IQNotificationBar
    {
        QLearningModule Module { get; set; }

        event EventHandler<EventArgs> OnDismissed;

        event EventHandler<EventArgs> OnClicked;

        QColor TextColor { get; set; }

        int GetDuration();

        void SetDuration(int seconds = 5);

        /// <summary>
        /// Enum values are 5, 10 and -1 for Short, Long and Indefinite; the int overload's default
        /// of 5 matches Short.
        /// </summary>
        void SetDuration(QNotificationDuration seconds);

        void Show();

        System.Threading.Tasks.Task ShowNotificationAsync();

        void ShowNotification();

        void Dismiss();

        void SetAction(string actionText, Action action);

        void SetActionTextColor(QColor color);

        void SetMessage(string message);

        string GetMessage();

        string ActionText { get; set; }

        bool IsVisible { get; }
    }
}

#pragma warning restore 1591

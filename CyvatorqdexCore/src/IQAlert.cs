/*
 * Declares a platform alert whose title, message and button captions are set before one of its
 * show calls. OnDismissed reports that it closed, and Vibrate defaults to 500 ms.
 */
using Cyvator.qdex.Core.Style;
using System;
using System.Threading.Tasks;

namespace Cyvator.qdex.Core
{
    public interface IQAlert
    {
        event EventHandler<EventArgs> OnDismissed;

        string Title { get; set; }

        string Message { get; set; }

        string CancelButtonTitle { get; set; }

        string OKButtonTitle { get; set; }

        bool OKButtonIsDestructive { get; set; }

        void Show();

        Task ShowAsync();

        void ShowOKCancel();

        void ShowNotification();

        void Vibrate(long durationMs = 500);

        void Beep();
    }
}

/*
 * Declares a callout that is configured with an anchor, a target and text, optionally with a text
 * range, then displayed and dismissed. It raises events for display, click, rotation and
 * dismissal, and its anchor is typed only as IDisposable.
 */
using System;

using Cyvator.qdex.Core.Common.Types;
using Cyvator.qdex.Core.Library;

namespace Cyvator.qdex.Core
{
    public interface IQCallout
    {
        event EventHandler<EventArgs> OnDismissed;

        event EventHandler<EventArgs> OnDisplayed;

        event EventHandler<EventArgs> OnClicked;

        event EventHandler<EventArgs> OnRotated;

        bool IsVisible { get; }

        string ActionableText { get; set; }

        bool ApplicationHasFocus { get; set; }

        void Display();

        void Dismiss(bool animated);

        void Configure(IDisposable anchor, QCalloutTarget calloutTarget, string content);

        void Configure(IDisposable anchor, QCalloutTarget calloutTarget, string content, QCalloutTextRange range);
    }
}

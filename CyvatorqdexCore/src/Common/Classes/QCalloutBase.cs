using System;
using Cyvator.qdex.Core.Common.Types;

namespace Cyvator.qdex.Core.Common.Classes
{
    /// <summary>
    /// Base class for callout subclasses.
    /// </summary>
    public abstract class QCalloutBase : IQCallout
    {
        /// <summary>Minimum width of the callout.</summary>
        public const float MIN_CALLOUT_WIDTH = 125f;
        /// <summary>Minimum height of the callout.</summary>
        public const float MIN_CALLOUT_HEIGHT = 44f;
        /// <summary>Largest percent of the target width a callout can be.</summary>
        public const float MAX_CALLOUT_WIDTH_FACTOR = 0.9f;
        /// <summary>Largest percent of the target height a callout can be.</summary>
        public const float MAX_CALLOUT_HEIGHT_FACTOR = 0.49f;
        /// <summary>Padding size on all sides of the callout text.</summary>
        public const float PADDING = 24;

        /// <summary><inheritdoc cref="IQCallout.OnDismissed"/></summary>
        public event EventHandler<EventArgs> OnDismissed;
        /// <summary><inheritdoc cref="IQCallout.OnDisplayed"/></summary>
        public event EventHandler<EventArgs> OnDisplayed;
        /// <summary><inheritdoc cref="IQCallout.OnClicked"/></summary>
        public event EventHandler<EventArgs> OnClicked;
        /// <summary>Occurs when the callout changes orientation.</summary>
        public event EventHandler<EventArgs> OnRotated;

        /// <summary><inheritdoc cref="IQCallout.IsVisible"/></summary>
        public abstract bool IsVisible { get; }
        /// <summary><inheritdoc cref="IQCallout.ApplicationHasFocus"/></summary>
        public abstract bool ApplicationHasFocus { get; set; }

        /// <summary><inheritdoc cref="IQCallout.ActionableText"/></summary>
        public string ActionableText { get; set; }

        /// <summary><inheritdoc cref="IQCallout.Dismiss"/></summary>
        public abstract void Dismiss(bool animated);
        /// <summary><inheritdoc cref="IQCallout.Display"/></summary>
        public abstract void Display();

        /// <summary>Configures the callout with its anchor, target and content.</summary>
        public abstract void Configure(IDisposable anchor, QCalloutTarget calloutTarget, string content);
        /// <summary>Configures the callout with its anchor, target, content and actionable text range.</summary>
        public abstract void Configure(IDisposable anchor, QCalloutTarget calloutTarget, string content, QCalloutTextRange range);

        /// <summary>
        /// Raises the <see cref="OnDismissed"/> event.
        /// </summary>
        protected void HandleDismissed(object sender, EventArgs e)
        {
            // Sender is passed through, so listeners see the platform view that raised it, not
            // necessarily this object.
            OnDismissed?.Invoke(sender, e);
        }

        /// <summary>
        /// Raises the <see cref="OnDisplayed"/> event.
        /// </summary>
        protected void HandleDisplayed(object sender, EventArgs e)
        {
            OnDisplayed?.Invoke(sender, e);
        }

        /// <summary>
        /// Raises the <see cref="OnClicked"/> event.
        /// </summary>
        protected void HandleClicked(object sender, EventArgs e)
        {
            OnClicked?.Invoke(sender, e);
        }

        /// <summary>
        /// Raises the <see cref="OnRotated"/> event.
        /// </summary>
        protected void HandleRotated(object sender, EventArgs e)
        {
            OnRotated?.Invoke(sender, e);
        }
    }
}

/*
 * Contract for an inline group that runs a feedback prompt workflow. Its events announce when the
 * prompt should be shown or dismissed, and when a native prompt or the feedback form should be
 * shown or has completed. Separate methods handle the positive and negative branches.
 * CurrentWorkflowState holds one of the three QFeedbackManagerState values, and ResetFeedbackState
 * takes a flag that controls whether a message is displayed. DisplayNativePrompt is the only
 * display method that returns a value, a DateTime.
 */
using System;
using System.Collections.Generic;

namespace Cyvator.qdex.Core.Library
{
    public interface IQFeedbackManager : IQInlineGroupManager
    {
        event EventHandler PromptShouldDisplay;
        event EventHandler PromptShouldDismiss;
        event EventHandler NativePromptShouldDisplay;
        event EventHandler NativePromptWorkflowHasCompleted;
        event EventHandler FeedbackFormShouldDisplay;
        event EventHandler FeedbackFormWorkflowHasCompleted;
        bool ShouldDisplayPrompt { get; }
        bool IsPromptVisible { get; set; }
        byte DisplayPromptIndex { get; }
        bool HasCompletedFeedbackWorkflow { get; }
        bool HasDismissedFeedbackWorkflow { get; }
        byte ModuleViewDisplayThreshold { get; }
        IList<DateTime> NativeFeedbackPromptLastDisplayed { get; set; }
        DateTime FeedbackPromptLastDisplayed { get; }
        Tuple<string, string, string> FeedbackCellValues { get; }
        QFeedbackManagerState CurrentWorkflowState { get; }
        void DisplayPrompt();
        void DismissPrompt();
        void DisplayFeedbackForm();
        DateTime DisplayNativePrompt();
        void PositiveWorkflowNext();
        void NegativeWorkflowNext();
        void FeedbackFormWorkflowComplete();
        void NativePromptWorkflowComplete();
        void ResetFeedbackState(bool displayMessage);
    }

    public enum QFeedbackManagerState
    {
        Default,
        EnjoyingExperience,
        NotEnjoyingExperience
    }
}

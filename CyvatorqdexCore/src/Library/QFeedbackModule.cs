/*
 * Describes the built-in feedback entry as a public learning module with a fixed id and today's
 * publish date, and turns off the base cover-image handling.
 */
using System;

namespace Cyvator.qdex.Core.Library
{
    public class QFeedbackModule : QLearningModule
    {
        public const string FeedbackModuleId = "ad3d4dc9-0565-462e-b0fc-edc58c528c57";
        public QFeedbackModule()
        {
            ID = Guid.Parse(FeedbackModuleId);
            AccessLevel = QDocumentAccessLevel.Public;
            DatePublished = DateTime.Today;
        }

        #region QLearningModule
        protected override void CoverImageChanged(string coverImageUrl) { }
        #endregion
    }
}

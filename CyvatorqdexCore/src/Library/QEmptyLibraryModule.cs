/*
 * Builds the placeholder learning module with a fixed ID, public access and today's date as its
 * publication date.
 */
using System;

namespace Cyvator.qdex.Core.Library
{
    public class QEmptyLibraryModule : QLearningModule
    {
        public const string EmptyLibraryModuleId = "3415bd2e-fcc5-4a24-963f-ea7519785255";

        /// <summary>
        /// Empty body: calls to CoverImageChanged on this module do nothing.
        /// </summary>
        protected override void CoverImageChanged(string coverImageUrl) { }

        public QEmptyLibraryModule() : base()
        {
            // A fixed ID makes every instance equal under the ID-based Equals.
            ID = Guid.Parse(EmptyLibraryModuleId);
            AccessLevel = Library.QDocumentAccessLevel.Public;
            DatePublished = DateTime.Today;
        }
    }
}

/*
 * Builds a fixed list holding one built-in learning module, filled once by the static constructor,
 * and exposes it read-only; its bundle is named as an embedded resource path rather than a
 * download address. QEmbeddedLearningModuleGroup reads its first entry, so this list must never be
 * empty.
 */
using Cyvator.qdex.Core.Library;
using System;
using System.Collections.Generic;

namespace Cyvator.qdex.Core
{
    public static class QEmbeddedDocuments
    {
        static List<QLearningModule> embeddedList;
        /// <summary>
        /// Returns the same list instance on every read; the static constructor has already filled
        /// it before any caller can reach this property.
        /// </summary>
        public static IReadOnlyList<QLearningModule> EmbeddedDocuments => embeddedList;

        static QEmbeddedDocuments()
        {
            embeddedList = new List<QLearningModule>();
            embeddedList.Add(new QLearningModule()
            {
                ID = new Guid("A73099E1-7379-4B65-9E94-20DD0C242BBE"),
                Title = "Welcome to qdex!",
                Author = CoreResources.EmbeddedDocumentsAuthorName,
                BundleUrl = $"Cyvator.qdex.Core.Documents.A73099E1-7379-4B65-9E94-20DD0C242BBE.zip",
                LocalDateModified = DateTime.MinValue,
                Abstract = "How to use qdex Play",
                DateModified = new DateTime(2016, 12, 7, 11, 34, 25),
                DatePublished = new DateTime(2016, 12, 7, 11, 34, 25)
            });
        }
    }
}

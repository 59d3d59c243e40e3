/*
 * Orders document records by title, then by author, then by ID, with null records placed after all
 * others.
 */
using System;
using System.Collections.Generic;

using Cyvator.qdex.Core.Scripting;
using Cyvator.qdex.Core.Parser;
using Cyvator.qdex.Core.Utilities;

namespace Cyvator.qdex.Core.Library {
  public class QDocumentRecordComparer : IComparer<QDocumentRecord> {
    public QDocumentRecordComparer() { }

    public int Compare(QDocumentRecord x, QDocumentRecord y) {
      if (x == null && y == null)
        return 0;

      if (x == null)
        return 1;

      if (y == null)
        return -1;

      // Title decides only when both records have one, otherwise author is tried; ordinal
      // comparison is case-sensitive, so 'Zeta' sorts before 'alpha'.
      if(!String.IsNullOrEmpty(x.Title) && !String.IsNullOrEmpty(y.Title))
        return String.CompareOrdinal(x.Title, y.Title);

      if (!String.IsNullOrEmpty(x.Author) && !String.IsNullOrEmpty(y.Author))
        return String.CompareOrdinal(x.Author, y.Author);

      return x.ID.CompareTo(y.ID);
    }
  }
}

namespace Cyvator.qdex.Core.Library {
	/// <summary>
	/// Abstract representation of the data model of a cell in the document
	/// library view.
	/// </summary>
	public interface IQLibraryCell {
		/// <summary>
		/// The backing document record behind this entry.
		/// </summary>
		QDocumentRecord DocumentRecord {
			get;
		}

		/// <summary>
		/// The category this document belongs to.
		/// </summary>
		QLibraryDocumentSource Category {
			get;
		}

		/// <summary>
		/// Configure this cell to represent a document.
		/// </summary>
		/// <param name="documentRecord">The new document record this cell should represent.</param>
		void Configure(QDocumentRecord documentRecord);
	}

	/// <summary>
	/// Abstract representation of a fector for adding cells to the library
	/// or repositioning them.
	/// </summary>
	public interface IQLibraryCellFactory {
		/// <summary>
		/// Create, configure (or reconfigure) a library cell object to represent a document.
		/// </summary>
		/// <param name="category">The category the cell is to be configured for.</param>
		/// <param name="documentRecord">The document meta_data to be represented by this view.</param>
		IQLibraryCell CreateCell(QLibraryDocumentSource category, QDocumentRecord documentRecord);
	}
}

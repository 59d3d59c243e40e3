namespace Cyvator.qdex.Core.Library {
	/// <summary>
	/// Abstract interface of the library view displaying the elements of the library
	/// catalogue.
	/// </summary>
	public interface IQLibraryView {
		/// <summary>
		/// Returns the view title.
		/// </summary>
		string Title {
			get;
		}

		/// <summary>
		/// Return the catalog this view is displaying.
		/// </summary>
		QLibraryDocumentSource Category {
			// Each view is built for one category by CreateView and reports that same category.
			get;
		}

		/// <summary>
		/// Reload this view, updating and reorganizing as necessary.
		/// </summary>
		void Update();
	}

	/// <summary>
	/// Abstract interface containing the method used to create library views.
	/// </summary>
	public interface IQLibraryViewFactory {
		/// <summary>
		/// Create a view fo the specified category.
		/// </summary>
		/// <param name="category">The content category this view is to be associated with.</param>
		IQLibraryView CreateView(QLibraryDocumentSource category);
	}
}

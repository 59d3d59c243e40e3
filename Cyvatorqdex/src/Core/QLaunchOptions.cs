namespace Cyvator.qdex.Core {
	/// <summary>
	/// Options for the mode the application is launched in.
	/// </summary>
	public enum QLaunchOptions {
		/// <summary>
		/// Library is 0, which makes it the value of an unset QLaunchOptions.
		/// </summary>
		Library = 0,
		MultiPage = 1,
	}
}

using Cyvator.qdex.Core;
namespace Cyvator.qdex.Play.Droid
{
	/// <summary>
	/// This is currently used in the HTML5 / CSS/ JavaScript layer to identify the location of file:///android_asset/Assets directory
	/// </summary>
	public class QBaseUrl : IQBaseUrl
	{
		public string Get ()
		{
			// The trailing slash lets relative paths be appended directly.
			return "file:///android_asset/";
		}
	}
}

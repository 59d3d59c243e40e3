/*
 * Abstract subclass of QActivity that adds no members; it inherits all toolbar, status-bar and
 * context setup.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Support.V7.App;
using Android.Support.V4.Content;

namespace Cyvator.qdex.Play.Droid.Activities
{
	public abstract class QFragmentActivity : QActivity
	{
	}
}

/*
 * A support-library fragment that only sets RetainInstance in OnCreate, so the instance is kept
 * when its activity is re-created.
 */
using Android.OS;
using Android.Content;
using Android.Views;
using Android.Widget;
using Android.Support.V4.App;

namespace Cyvator.qdex.Play.Droid.Views
{
    public class QModalFragment : Fragment
    {
        public QModalFragment() : base()
        {
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            RetainInstance = true;
        }
    }
}

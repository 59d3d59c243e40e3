/*
 * Hosts one fragment chosen from intent extras: an integer modal type, image or web, and a
 * non-empty descriptor string passed to that fragment's factory. OnCreate reads the type before
 * base.OnCreate so the window features can be requested before the layout is set, then checks both
 * extras and throws QException if either is bad. The fragment is added to the toolbar container
 * under a fixed tag unless the fragment manager already holds one under that tag. Home and back
 * finish the activity, and on web modals back goes to the fragment first.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Cyvator.qdex.Core;
using Cyvator.qdex.Play.Droid.Views;
using Android.Support.V4.App;
using Fragment = Android.Support.V4.App.Fragment;

namespace Cyvator.qdex.Play.Droid.Activities
{
	[Activity (Label = "" , MainLauncher = false, Theme ="@style/Theme.Codex")]
	public class QModalActivity : QActivity
	{
		private const string viewName = "Module";

		public override string ViewName {
			get { 
				return viewName;
			}
		}

		public QModalActivity ()
		{
		}

		static readonly int CONTENT_VIEW_ID = 1;
		static readonly string MODAL_FRAGMENT_TAG = "Modal Fragment";

		public static readonly string INTENT_KEY_INT_MODAL_TYPE = "intent_key_int_modal_type";
		public static readonly string INTENT_KEY_STRING_MODAL_DESCRIPTOR = "intent_key_string_modal_descriptor";

		public static class ModalType
		{
			public const int NO_VALUE = 0;
			public const int IMAGE = 1;
			public const int WEB = 2;
		}

		private int modalType;
		private string modalDescriptor;
		FrameLayout container;

		protected override void OnCreate (Bundle bundle)
		{
			// A missing extra defaults to IMAGE, so an absent key is treated as an image modal
			// instead of being rejected.
			modalType = Intent.GetIntExtra(INTENT_KEY_INT_MODAL_TYPE, ModalType.IMAGE);
			// This call must come before any calls to SetContentView
			// because it must precede the creation of the activity window.
			ApplyModalFragmentEnforcedWindowFeatures();

			base.OnCreate (bundle);
			
			container = (FrameLayout) FindViewById(Resource.Id.toolbar_container_id);

			ValidateModalAttributes();
			
			// This depends on the base class having found the toolbar and set it as the support
			// action bar.
			SupportActionBar.SetDisplayHomeAsUpEnabled(true);

			Fragment modalFragment = GetModalFragment();
			// A fragment already held under the tag, such as one restored by the fragment manager,
			// is reused, so the activity never holds two.
			if (modalFragment == null)
			{
				modalFragment = CreateModalFragment();
				var transaction = SupportFragmentManager.BeginTransaction();
				transaction.Add(container.Id, modalFragment, MODAL_FRAGMENT_TAG);
				transaction.Commit();
			}
		}

		public override bool OnOptionsItemSelected(Android.Views.IMenuItem item)
		{
			if (item.ItemId == Android.Resource.Id.Home)
			{
				this.Finish();
				return true;
			}
			return base.OnOptionsItemSelected(item);
		}

		/// <summary>
		/// Delegating the event first to the modal fragment
		/// </summary>
		public override void OnBackPressed()
		{
			// The && ensures the cast runs only for web modals; when the fragment returns true,
			// the back press stops there and the activity stays open.
			if (modalType == ModalType.WEB &&
			    ((QWebModalFragment) GetModalFragment()).OnKeyDown(Keycode.Back))
			{
				// Event handled by modal fragment
				return;
			}

			base.OnBackPressed();
		}

		protected override void OnDestroy()
		{
			// After disposal the field is set to null, so a later call skips this step.
			if (container != null)
			{
				container.Dispose();
				container = null;
			}
			base.OnDestroy();
		}

		public override void Finish()
		{
			((ViewGroup) Window.DecorView).RemoveAllViews();
			base.Finish();
		}

		private void ValidateModalAttributes()
		{
			modalType = Intent.GetIntExtra(INTENT_KEY_INT_MODAL_TYPE, ModalType.IMAGE);
			modalDescriptor = Intent.GetStringExtra(INTENT_KEY_STRING_MODAL_DESCRIPTOR);

			// Example: type 3 fails IsModalTypeValid and throws, while a missing key has already
			// become 1 and passes.
			if (modalType <= 0 || !IsModalTypeValid())
			{
				throw new QException(this, "The required intent key " + INTENT_KEY_INT_MODAL_TYPE
				                     + " is not defined or invalid. "
				                     + "Please specify an appropriate value from " + typeof(ModalType));
			}
			// Both a null and an empty descriptor are rejected.
			if (string.IsNullOrEmpty(modalDescriptor))
			{
				throw new QException(this, "The required intent key " + INTENT_KEY_STRING_MODAL_DESCRIPTOR
				                     + " is not defined. "
				                     + "Please specify an appropriate value corresponding to the "
				                     + "name or path of the modal target.");
			}
		}

		private bool IsModalTypeValid()
		{
			return modalType == ModalType.IMAGE || modalType == ModalType.WEB;
		}

		/// <summary>
		/// An image modal hides the title; a web modal requests both progress features and shows
		/// them. Other types request nothing here and are rejected later during validation.
		/// </summary>
		private void ApplyModalFragmentEnforcedWindowFeatures()
		{
			if (modalType == ModalType.IMAGE)
			{
				SupportRequestWindowFeature((int) WindowFeatures.NoTitle);
			}

			if (modalType == ModalType.WEB)
			{
				SupportRequestWindowFeature((int) WindowFeatures.IndeterminateProgress);
				SupportRequestWindowFeature((int) WindowFeatures.Progress);
				SetSupportProgressBarIndeterminateVisibility(true);
				SetProgressBarVisibility(true);
			}
		}

		Fragment GetModalFragment()
		{
			return SupportFragmentManager.FindFragmentByTag(MODAL_FRAGMENT_TAG);
		}

		/// <summary>
		/// Any type besides IMAGE or WEB gives null, but validation has already thrown for such
		/// types before this is called.
		/// </summary>
		Fragment CreateModalFragment()
		{
			Fragment fragment = null;
			switch (modalType)
			{
				case ModalType.IMAGE: 
					fragment = QImageModalFragment.Instance(modalDescriptor);
					break;
			
				case ModalType.WEB:
					fragment = QWebModalFragment.Instance(modalDescriptor);
					break;
			}
			return fragment;
		}
	}

}

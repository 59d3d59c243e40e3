/*
 * Shows a read-only details page for one learning module, looked up by the Guid in the intent's
 * module_id extra. OnCreate resolves the library manager from the container and finds the module
 * in its map. It then fills the cover image, title, author, institution, abstract and dates; an
 * unknown id leaves the views as the layout defines them. The image load's scheduled work is kept
 * so OnDestroy can cancel it if the activity goes away first.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using FFImageLoading.Work;
using Cyvator.qdex.Core;
using Cyvator.qdex.Core.Library;
using System;
using Unity;
using Toolbar = Android.Support.V7.Widget.Toolbar;

namespace Cyvator.qdex.Play.Droid.Activities
{
    [Activity(Label = "Module Details", Theme = "@style/Theme.Dialog",
    ConfigurationChanges = ConfigChanges.Locale | ConfigChanges.Orientation | ConfigChanges.ScreenSize, WindowSoftInputMode = SoftInput.AdjustResize)]
    public class QModuleDetailsActivity : QNativeActivityBase
    {
        const string viewName = "ModuleDetails";
        public const string QNOTIFICATION_BAR_EXTRA_KEY = "notificationBar";

        QLearningModule module;
        ImageView imageView;
        TextView titleText, authorText, institutionText, descriptionText, publicationDateText, lastUpdatedText;
        IQLibraryManager libraryManager;
        LinearLayout rootView;

        IScheduledWork imageLoader;

        public override ProgressBar ProgressBar
        {
            get
            {
                return null;
            }
        }

        public override View RootView
        {
            get
            {
                return null;
            }
        }

        public override ScrollView ScrollView
        {
            get
            {
                return null;
            }
        }

        public override string ViewName
        {
            get
            {
                return viewName;
            }
        }


        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Set before SetContentView so phones get the full-screen dialog theme, while tablets
            // keep the dialog theme from the attribute.
            if (QContext.Device.IsTablet == false)
            {
                SetTheme(Resource.Style.Theme_FullScreenDialog);
            }

            SetContentView(Resource.Layout.module_details_activity);


            this.libraryManager = QContext.Container.Resolve<IQLibraryManager>();

            // The extra must hold a Guid string; new Guid throws ArgumentNullException when it is
            // absent and FormatException when the text is malformed.
            var moduleId = new Guid(this.Intent.GetStringExtra("module_id"));


            // An id missing from the map leaves module null, and the later null check then skips
            // filling the views.
            if (libraryManager.ModuleMap.ContainsKey(moduleId))
            {
                this.module = libraryManager.ModuleMap[moduleId];
            }

            Toolbar toolbar = FindViewById<Toolbar>(Resource.Id.settings_toolbar_id);
            {
                SetSupportActionBar(toolbar);
                SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            }

            this.imageView = FindViewById<ImageView>(Resource.Id.module_details_image);
            this.titleText = FindViewById<TextView>(Resource.Id.module_details_title_text);
            this.authorText = FindViewById<TextView>(Resource.Id.module_details_author_text);
            this.institutionText = FindViewById<TextView>(Resource.Id.module_details_institution_text);
            this.descriptionText = FindViewById<TextView>(Resource.Id.module_details_description_text);
            this.publicationDateText = FindViewById<TextView>(Resource.Id.module_details_publication_date_text);
            this.lastUpdatedText = FindViewById<TextView>(Resource.Id.module_details_last_updated_text);
            this.rootView = FindViewById<LinearLayout>(Resource.Id.module_details_activity_root_view);

            if (this.module != null)
            {
                // The module ID is passed as the reference id, and an error placeholder is
                // requested in case the load fails.
                var imageParams = new QImageParameters()
                {
                    ReferenceId = module.ID.ToString(),
                    UseErrorPlaceholder = true
                };

                this.imageLoader = QContext.ImageService.LoadIntoImageView(module.CoverImageUrl, imageView, imageParams);
                titleText.Text = module.Title;
                authorText.Text = module.Author;
                institutionText.Text = module.Institution;
                descriptionText.Text = module.Abstract;

                if (module.DatePublished.HasValue)
                {
                    // Dates are converted to the device's local time and formatted with the
                    // current culture's default pattern; an absent date leaves the layout's text
                    // in place.
                    publicationDateText.Text = module.DatePublished.Value.ToLocalTime().ToString();
                }

                if (module.DateModified.HasValue)
                {
                    lastUpdatedText.Text = module.DateModified.Value.ToLocalTime().ToString();
                }
            }
        }

        protected override void OnDestroy()
        {
            // Cancels a load that is still pending so it cannot write into the view of a destroyed
            // activity; the field is null when no module was found.
            if(this.imageLoader != null)
            {
                this.imageLoader.Cancel();
                this.imageLoader = null;
            }

            base.OnDestroy();
        }
    }
}

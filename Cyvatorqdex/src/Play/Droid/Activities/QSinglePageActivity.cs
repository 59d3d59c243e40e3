using Android.App;
using Android.Widget;
using Cyvator.qdex.Core;
using Cyvator.qdex.Core.Models;
using Cyvator.qdex.Core.Views;
using Cyvator.qdex.Play.Droid.Views;

namespace Cyvator.qdex.Play.Droid.Activities
{
    /// <summary>
    /// Activity for displaying an individual page. This is used when a page is added as a module
    /// to the document. Since it's not part of the main document view, it needs to be displayed separately.
    /// </summary>
    [Activity(Label = "qdex", ConfigurationChanges = (Android.Content.PM.ConfigChanges.Orientation |
        Android.Content.PM.ConfigChanges.ScreenSize),
        Theme = "@style/Theme.Codex")]
    public class QSinglePageActivity : QActivity
    {
        /// <summary>
        /// The key to the page to display.
        /// </summary>
        private const string PAGE_KEY = "SinglePage";
        public override string ViewName => viewName;

        private const string viewName = "Module";

        private IQModelPage page;
        private LinearLayout layout; 
        private QViewPage pageView; 

        protected override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Runs before the layout and page view are created.
            InitializeMainActivity(false);
            InitializeLayout();
            page = QAndroidContext.GetExtra<IQModelPage>(PAGE_KEY);
            // A null page view is skipped by DisplayPage but would throw in
            // OnConfigurationChanged.
            pageView = (QViewPage)QViewFactory.CreateView<IQViewPage>(page);
            DisplayPage(pageView);
        }

        /// <summary>
        /// Initializes the dialog layout. 
        /// </summary>
        private void InitializeLayout()
        {
            layout = new LinearLayout(this) { Orientation = Android.Widget.Orientation.Vertical };
            SetContentView(layout);
        }

        /// <summary>
        /// Handler method to display the specified page. 
        /// </summary>
        /// <param name="view">The view to display.</param>
        private void DisplayPage(IQViewPage view)
        {
            if(view != null && layout != null)
            {
                view.Load();
                var nativeView = view.NativeView as Android.Views.View;
                if (nativeView != null)
                    layout.AddView(nativeView);
            }
        }

        /// <summary>
        /// The manifest handles orientation and screen size changes here instead of recreating the
        /// activity, so child widths are recomputed manually.
        /// </summary>
        public override void OnConfigurationChanged(Android.Content.Res.Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);
            pageView.UpdateChildrenWidths();
        }
    }
}

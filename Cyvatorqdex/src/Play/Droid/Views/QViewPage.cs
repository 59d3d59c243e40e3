/*
 * Builds the Android view for a document page: a ScrollView that first shows a loading placeholder
 * and, once Load runs, holds a RelativeLayout in which the page's child views are stacked from top
 * to bottom. The placeholder is made of loading text, an animated image and a hidden progress bar,
 * and each is stored as a tag on the scroll view. AddSubviewsWithConstraints loads each child,
 * gives it an id, and sets its alignment, width and margins from its style values. Footer children
 * are placed in a bottom-gravity LinearLayout below the last stacked view. Percentage widths
 * become pixel widths here and are passed down through nested groups by UpdateChildrenWidths. The
 * page listens to the reading activity's font-size and cleanup events and holds that activity only
 * through a weak reference.
 */
using System;
using Android.Content;
using Android.Views;
using Android.Widget;
using Cyvator.qdex.Core;
using Cyvator.qdex.Core.Bindings;
using Cyvator.qdex.Core.Style;
using Cyvator.qdex.Core.Views;
using Point = Android.Graphics.Point;
using Cyvator.qdex.Play.Droid.Activities;
using System.Threading.Tasks;

namespace Cyvator.qdex.Play.Droid.Views
{
    public class QViewPage : QViewPageBase, IQViewGroupAndroid
    {
        public override string EntityName => "Page";

        private ScrollView scroll;
        private RelativeLayout relativeContainer;
        private QImageView splashLoadingAnimation;
        private TextView loading;

        private LinearLayout footerContainer;
        /// <summary>
        /// Held weakly so that the page does not keep the reading activity alive.
        /// </summary>
        private WeakReference<QDocumentReadingActivity> documentReadingActivity;

        /// <summary>
        /// The getter returns null once the activity has been collected, so callers must check the
        /// result before using it.
        /// </summary>
        private QDocumentReadingActivity DocumentReadingActivity
        {
            get
            {
                QDocumentReadingActivity ret;
                documentReadingActivity.TryGetTarget(out ret);
                return ret;
            }
            set
            {
                documentReadingActivity = new WeakReference<QDocumentReadingActivity>(value);
            }
        }

        [Unity.InjectionConstructor]
        public QViewPage(IQPage model) : base(model)
        {
            scroll = new ScrollView(QAndroidContext.CurrentContext);
            scroll.SetBackgroundColor(QColor.White.ToColor());
            scroll.FillViewport = true;
            scroll.OverScrollMode = OverScrollMode.Always;

            loading = new TextView(QAndroidContext.CurrentContext);

            // The generic loading text is used when the page number is below 1 or there is no
            // document or page list. Otherwise the resource is formatted with the page number and
            // the page count, for example 3 and 12.
            if (model.PageNumber < 1 || QContext.CurrentDocument == null || QContext.CurrentDocument.Pages == null)
            {
                loading.Text = CoreResources.Loading;
            }
            else
            {
                loading.Text = string.Format(CoreResources.LoadingPageXOfY, model.PageNumber, QContext.CurrentDocument.Pages.Count);
            }

            loading.TextSize = 20;
            loading.SetTextColor(QColor.Black.ToColor());
            // Each loading widget is stored as a tag under its own resource id, so it can be found
            // again from the scroll view alone.
            scroll.SetTag(Resource.Id.module_loading_text_id, loading);


            RelativeLayout relativeLayout = new RelativeLayout(QAndroidContext.CurrentContext);
            relativeLayout.LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            scroll.AddView(relativeLayout);

            splashLoadingAnimation = new QImageView("loading_animation.gif", "Loading page..");
            relativeLayout.AddView(splashLoadingAnimation);

            // The animation gets a fixed 210 by 210 pixel box and is centred in the placeholder
            // layout.
            RelativeLayout.LayoutParams lp = new RelativeLayout.LayoutParams(200 + 10, 200 + 10);
            lp.AddRule(LayoutRules.CenterInParent);
            splashLoadingAnimation.LayoutParameters = lp;

            scroll.SetTag(Resource.Id.module_loading_image_id, splashLoadingAnimation);
            // SetImage runs on a thread-pool task, so the constructor does not wait for the image
            // to load.
            Task.Run(() =>
            {
                splashLoadingAnimation.SetImage();
            });

            lp = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            lp.AddRule(LayoutRules.AlignParentTop);
            lp.AddRule(LayoutRules.CenterHorizontal);
            loading.LayoutParameters = lp;

            relativeLayout.AddView(loading);

            ProgressBar progressBar = new ProgressBar(QAndroidContext.CurrentContext, null, Android.Resource.Attribute.ProgressBarStyleLarge);
            progressBar.Indeterminate = true;
            progressBar.Visibility = ViewStates.Visible;
            // The spinner is tinted with the theme's primary colour and then set to Gone, so it
            // starts hidden until it is shown through its tag.
            progressBar.IndeterminateDrawable.SetColorFilter(QTheme.PrimaryColor.ToColor(), Android.Graphics.PorterDuff.Mode.Multiply);
            progressBar.Visibility = ViewStates.Gone;


            scroll.SetTag(Resource.Id.module_loading_progress_bar_id, progressBar);

            // This is the same params object that was assigned to the loading text, so the
            // vertical-centre rule added here is carried by both views.
            RelativeLayout.LayoutParams relativeLayoutParams = lp;
            relativeLayoutParams.AddRule(LayoutRules.CenterVertical);
            progressBar.LayoutParameters = relativeLayoutParams;

            relativeLayout.AddView(progressBar);
            // The placeholder scroll view serves as the page's native view until Load replaces its
            // content.
            NativeView = scroll;

            // The cast gives null when the current context is not a QDocumentReadingActivity, and
            // the two subscriptions below dereference it without a check.
            DocumentReadingActivity = QAndroidContext.CurrentContext as QDocumentReadingActivity;
            DocumentReadingActivity.ModuleFontSizeHasChanged += QViewChoiceList_ModuleFontSizeHasChanged;
            DocumentReadingActivity.OnDocumentReadingActivityCleanup += QViewPage_OnDocumentReadingActivityCleanup;
        }

        public override void ApplyStyle()
        {
            ((View)NativeView).SetPaddingRelative(0, 0, 0, 0);

            // relativeContainer exists only after Load, so before that only the padding reset
            // applies. The style background colour, white by default, is set on both the container
            // and the scroll view so that they match.
            if (relativeContainer != null)
            {
                relativeContainer.SetPadding(0, 0, 0, 0);
                relativeContainer.LayoutParameters = new FrameLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
                var color = Style.GetStyle(QStyleKey.BackgroundColor, QColor.White).ToColor();
                relativeContainer.SetBackgroundColor(color);
                scroll.SetBackgroundColor(color);
            }
        }

        public override void Load()
        {
            // The base load runs first, and then the scroll view and container are recreated if
            // Unload or Dispose cleared them.
            base.Load();

            if (scroll == null)
            {
                scroll = new ScrollView(QAndroidContext.CurrentContext);
            }

            if (relativeContainer == null)
            {
                relativeContainer = new RelativeLayout(QAndroidContext.CurrentContext);
            }

            NativeView = scroll;

            // A ScrollView holds only one direct child, so the placeholder layout must be removed
            // before the container is added.
            scroll.RemoveAllViews();

            // The loading animation is no longer shown after Load, so it is disposed here.
            if (splashLoadingAnimation != null)
            {
                splashLoadingAnimation.Dispose();
                splashLoadingAnimation = null;
            }

            scroll.AddView(relativeContainer);
            AddSubviewsWithConstraints();
        }

        /// <summary>
        /// Child view ids are reset to -1 before the base unload. On the next Load,
        /// AddSubviewsWithConstraints then generates fresh ids, because it does so for any id of 0
        /// or below.
        /// </summary>
        public override void Unload()
        {
            if (Children != null)
            {
                foreach (IQView child in Children)
                {
                    if (child.NativeView != null)
                    {
                        ((View)child.NativeView).Id = -1;
                    }
                }
            }

            base.Unload();

            // The container is disposed and cleared, so the next Load builds a new one.
            if (relativeContainer != null)
            {
                relativeContainer.Dispose();
                relativeContainer = null;
            }
        }

        /// <summary>
        /// Walks Children in order. Each child with a native view is anchored below the previous
        /// such view, or to the top if it is the first. Null children and children with a null
        /// native view are logged and skipped.
        /// </summary>
        private void AddSubviewsWithConstraints()
        {
            // Does nothing unless Load has prepared both the scroll view and the container.
            if (scroll == null || relativeContainer == null)
            {
                return;
            }

            if (Children != null)
            {
                // previousView holds the last child that produced a native view, whether or not
                // that child is a footer. It is the anchor for the next Below rule.
                View previousView = null;
                for (int i = 0; i < Children.Count; i++)
                {
                    IQView child = Children[i];

                    if (child == null)
                    {
                        QLog.Write(this, "Child element in QViewPage is null.", QLogLevel.Error);
                        continue;
                    }

                    // In this special case we load it here for coding simplicity.
                    child.Load();
                    View childView = (View)child.NativeView;

                    if (childView == null)
                    {
                        QLog.Write(this, string.Format("Child view {0} has a null native view.", child), QLogLevel.Error);
                        continue;
                    }

                    // Footer views are not added to the container directly; they go into their own
                    // footer layout further down.
                    if (!(child is QViewPageFooter))
                    {
                        relativeContainer.AddView(childView);
                    }

                    // Below rules need a positive id, so an existing positive id is kept and any
                    // other gets a generated one.
                    if (childView.Id <= 0)
                    {
                        childView.Id = View.GenerateViewId();
                    }

                    float width = child.Style.GetStyle<float>(QStyleKey.WidthPercentage, 0.0f);
                    RelativeLayout.LayoutParams layoutParams;

                    // Copying the existing params keeps the child's own width and height. Without
                    // them, the child defaults to full width and wrapped height.
                    if (childView.LayoutParameters != null)
                    {
                        layoutParams = new RelativeLayout.LayoutParams(childView.LayoutParameters);
                    }
                    else
                    {
                        layoutParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent,
                                                                       ViewGroup.LayoutParams.WrapContent);
                    }

                    childView.LayoutParameters = layoutParams;

                    // Margins are read from style in dip and converted to whole pixels.
                    int marginLeft = (int)this.MarginDipToPx(child.Style.GetStyle<float>(QStyleKey.MarginLeft, 0.0f));
                    int marginRight = (int)this.MarginDipToPx(child.Style.GetStyle<float>(QStyleKey.MarginRight, 0.0f));
                    int marginTop = (int)this.MarginDipToPx(child.Style.GetStyle<float>(QStyleKey.MarginTop, 0.0f));
                    int marginBottom = (int)this.MarginDipToPx(child.Style.GetStyle<float>(QStyleKey.MarginBottom, 0.0f));

                    // Positioning
                    switch (child.Style.GetStyle<QHorizontalAlignment>(QStyleKey.HorizontalAlignment, QHorizontalAlignment.Left))
                    {
                        // In a RelativeLayout, CenterInParent centres the child both horizontally
                        // and vertically. Left and any unrecognised value fall to AlignParentLeft.
                        case QHorizontalAlignment.Center:
                            layoutParams.AddRule(LayoutRules.CenterInParent);
                            break;
                        case QHorizontalAlignment.Right:
                            layoutParams.AddRule(LayoutRules.AlignParentRight);
                            break;
                        case QHorizontalAlignment.Left:
                        default:
                            layoutParams.AddRule(LayoutRules.AlignParentLeft);
                            break;
                    }

                    // Widths
                    if (width > 0)
                    {
                        // The width percentage is a fraction of the screen width scaled by
                        // density. For example, 0.5 × 400 × 2 gives 400, and with 16 px margins on
                        // each side the result is 368.
                        layoutParams.Width = (int)(width * QContext.Device.ScreenSize.Width * QContext.Device.ScreenDensity) - marginLeft - marginRight;

                        // Nested groups then recompute their own children's widths from their
                        // styles.
                        if (child is IQViewGroupAndroid childGroup)
                        {
                            childGroup.UpdateChildrenWidths();
                        }
                    }

                    layoutParams.SetMargins(marginLeft, marginTop, marginRight, marginBottom);

                    // Each footer child gets a new vertical LinearLayout that matches the parent
                    // and uses bottom gravity, so the footer view sits at the bottom of that
                    // layout.
                    if (child is QViewPageFooter)
                    {
                        footerContainer = new LinearLayout(QAndroidContext.CurrentContext);
                        RelativeLayout.LayoutParams footerContainerLayout = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
                        footerContainer.Orientation = Orientation.Vertical;
                        footerContainer.SetVerticalGravity(GravityFlags.Bottom);

                        relativeContainer.AddView(footerContainer);
                        footerContainer.LayoutParameters = footerContainerLayout;

                        // The footer layout goes to the top when nothing came before it; otherwise
                        // it is placed below the last stacked view.
                        if (previousView == null)
                        {
                            footerContainerLayout.AddRule(LayoutRules.AlignParentTop);
                        }
                        else
                        {
                            // The previous child is the last one that had a native view.
                            footerContainerLayout.AddRule(LayoutRules.Below, previousView.Id);
                        }

                        // The footer lives in a LinearLayout, so its params are converted to
                        // LinearLayout params. The RelativeLayout rules are dropped, and the
                        // margins are set again on the new params.
                        LinearLayout.LayoutParams childLayoutParams = new LinearLayout.LayoutParams(layoutParams);
                        childLayoutParams.SetMargins(marginLeft, marginTop, marginRight, marginBottom);

                        childView.LayoutParameters = childLayoutParams;

                        footerContainer.AddView(childView);
                    }
                    else if (previousView == null)
                    {
                        layoutParams.AddRule(LayoutRules.AlignParentTop);
                    }
                    else
                    {
                        layoutParams.AddRule(LayoutRules.Below, previousView.Id);
                    }
                    // Footers also become the anchor, so a child that follows a footer is stacked
                    // below the footer's view.
                    previousView = childView;
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            // The scroll view reference is cleared on both dispose paths. The container, the
            // footer layout and the animation are disposed only when disposing is true, and the
            // base runs last.
            scroll = null;

            if (disposing)
            {
                if (relativeContainer != null)
                {
                    relativeContainer.Dispose();
                    relativeContainer = null;
                }

                if (footerContainer != null)
                {
                    footerContainer.Dispose();
                    footerContainer = null;
                }

                if (splashLoadingAnimation != null)
                {
                    splashLoadingAnimation.Dispose();
                    splashLoadingAnimation = null;
                }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// When the module font size changes, StyleChanged is called on each child so that it
        /// re-applies its style. Nothing happens when Children is null.
        /// </summary>
        void QViewChoiceList_ModuleFontSizeHasChanged(object sender, EventArgs e)
        {
            if (Children == null)
            {
                return;
            }

            foreach (IQView child in Children)
            {
                IQStylish childStyle = child;
                childStyle.StyleChanged();
            }
        }

        /// <summary>
        /// Removes both handlers from the activity. If the weak reference no longer has a target,
        /// there is nothing to remove.
        /// </summary>
        void QViewPage_OnDocumentReadingActivityCleanup(object sender, EventArgs e)
        {
            if (DocumentReadingActivity != null)
            {
                DocumentReadingActivity.OnDocumentReadingActivityCleanup -= QViewPage_OnDocumentReadingActivityCleanup;
                DocumentReadingActivity.ModuleFontSizeHasChanged -= QViewChoiceList_ModuleFontSizeHasChanged;
            }
        }

        /// <summary>
        /// Recomputes the pixel width of every child that has a width percentage and a native view.
        /// The change is then passed into nested groups, and children that accept width notices are
        /// told the new width.
        /// </summary>
        public void UpdateChildrenWidths()
        {
            if (Children != null)
            {
                foreach (IQView view in Children)
                {
                    float width = view.Style.GetStyle<float>(QStyleKey.WidthPercentage, 0.0f);

                    // If we have a constrained width, override the layout to conform to that width.
                    if (view.NativeView != null && width > 0)
                    {
                        // For example, 0.25 × 360 × 3 = 270, and with 10 px margins on each side
                        // the width is 250. Math.Max keeps the result from going below 0 when the
                        // margins exceed the scaled width.
                        int pixelWidth = Math.Max(0, (int)(width * QContext.Device.ScreenSize.Width * QContext.Device.ScreenDensity - view.MarginDipToPx(view.Style.GetStyle<float>(QStyleKey.MarginLeft, 0.0f)) - view.MarginDipToPx(view.Style.GetStyle<float>(QStyleKey.MarginRight, 0.0f))));

                        ((View)view.NativeView).LayoutParameters.Width = pixelWidth;

                        // Blab through the children of that child to update the children of it.
                        if (view is IQViewGroupAndroid childGroupSelf)
                        {
                            childGroupSelf.UpdateChildrenWidths();
                        }

                        if (view is IQNotifyWidthChanged canNotifyWidthChanged)
                        {
                            // The notice carries the final, clamped pixel width.
                            canNotifyWidthChanged.WidthChanged(pixelWidth);
                        }
                    }
                }
            }
        }
    }
}

/*
 * Arranges child views in a row or a column on Android by putting them in a RelativeLayout and
 * chaining each one to the previous child with positioning rules. Initialize creates the container
 * once. LoadChildren loads each child, adds its native view and gives it a positive id.
 * LayoutChildren then uses those ids to set margins, the first-child anchor, the RightOf or Below
 * rule, and horizontal alignment in columns. When the container has a fixed pixel width,
 * UpdateChildrenWidths splits it among the children by their WidthPercentage style and recurses
 * into nested groups, and Unload resets child ids so the next load generates fresh ones.
 */
using Android.Content.Res;
using Android.Views;
using Android.Widget;
using Microsoft.AppCenter.Analytics;
using Cyvator.qdex.Core;
using Cyvator.qdex.Core.Bindings;
using Cyvator.qdex.Core.Style;
using Cyvator.qdex.Core.Views;
using Unity;

namespace Cyvator.qdex.Play.Droid.Views
{
    /// <summary>
    /// Layout as a HTML div layout, with the view align by row (horizontal) or columns (vertical)
    /// </summary>
    public class QViewStackLayout : QViewStackLayoutBase, IQViewGroupAndroid
    {
        public override string EntityName
        {
            get { return "StackLayout"; }
        }

        private int viewId = 1;

        /// <summary>
        /// underlying native view that holds children
        /// </summary>
        private RelativeLayout relativeContainer;

        /// <summary>
        /// Constructor taking the model as a parameter
        /// </summary>
        /// <param name="model"> Layout model containing properties related to the layout </param>
        [InjectionConstructor]
        public QViewStackLayout(IQStackLayout model) : base(model)
        {
        }

        /// <summary>
        /// Individual implementation of intitialization
        /// </summary>
        protected override void Initialize()
        {
            // Creates the container only on the first call, so later calls keep the same
            // RelativeLayout and the children already added to it.
            if (relativeContainer == null)
            {
                relativeContainer = new RelativeLayout(QAndroidContext.CurrentContext);

                // Parent groups such as another QViewStackLayout read NativeView to add and
                // position this layout, so here it is the container itself.
                NativeView = relativeContainer;
            }
        }

        /// <summary>
        /// Unload all the children and the layout from the native view
        /// </summary>
        public override void Unload()
        {
            // Unload all the children
            if (Children != null)
            {
                // Ids are reset here, ahead of base.Unload; an id of -1 fails the
                // greater-than-zero check in LoadChildren, which then generates a new id on the
                // next load.
                foreach (var child in Children)
                {
                    if (child.NativeView != null)
                    {
                        // Forces a native request to recreate the layout
                        ((View) child.NativeView).Id = -1;
                    }
                }
            }

            base.Unload();
        }

        /// <summary>
        /// Load each child provided on the layout
        /// </summary>
        protected override void LoadChildren()
        {
            if (Children != null)
            {
                foreach (var child in Children)
                {
                    child.Load();

                    View nativeChild = (View) child.NativeView;
                    // A child whose Load left no native view is logged and not added to the
                    // container, and LayoutChildren later skips it as well.
                    if (nativeChild == null)
                    {
                        QLog.Write(this,
                            $"Child view {child} has a null native view.");
                        continue;
                    }

                    relativeContainer.AddView(nativeChild);

                    // LayoutChildren refers to the previous sibling by id in its RightOf and Below
                    // rules, so every added view needs a positive id; ids that are already
                    // positive are kept.
                    if (nativeChild.Id <= 0)
                    {
                        nativeChild.Id = View.GenerateViewId();
                    }
                }
            }
        }

        /// <summary>
        /// Individual implantation of placing children
        /// </summary>
        /// <param name="orientation"></param>
        protected override void LayoutChildren(QLayout.Orientation orientation)
        {
            // For each child in the Layout, align the view
            if (Children != null)
            {
                // Holds the last child that had a native view, so null or view-less children are
                // skipped without breaking the chain: with children A, null, B, B is placed right
                // after A.
                View previousNative = null;
                for (int childIndex = 0; childIndex < Children.Count; childIndex++)
                {
                    IQView child = Children[childIndex];

                    if (child == null)
                    {
                        QLog.Write(this, $"Child element in QViewRow is null.");
                        continue;
                    }

                    // Check if the native view is available
                    View childNative = ((View) child.NativeView);
                    if (childNative == null)
                    {
                        QLog.Write(this, $"Child view {child} has a null native view.");
                        continue;
                    }

                    // Get the layout parameters for the element
                    RelativeLayout.LayoutParams rlp;
                    // A new params object is built on each pass; copying from the existing one
                    // keeps its width and height while the rules start empty, so repeated layouts
                    // don't pile up old anchors.
                    if (childNative.LayoutParameters != null)
                    {
                        rlp = new RelativeLayout.LayoutParams(childNative.LayoutParameters);
                    }
                    else
                    {
                        // Without existing params the child fills the container's width and wraps
                        // its content height.
                        rlp = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent,
                            ViewGroup.LayoutParams.WrapContent);
                    }

                    // Margin styles default to 0 and are given in dip; each is converted to pixels
                    // and truncated to a whole pixel.
                    int marginLeft = (int) this.MarginDipToPx(child.Style.GetStyle(QStyleKey.MarginLeft, 0f));
                    int marginRight = (int) this.MarginDipToPx(child.Style.GetStyle(QStyleKey.MarginRight, 0f));
                    int marginTop = (int) this.MarginDipToPx(child.Style.GetStyle(QStyleKey.MarginTop, 0f));
                    int marginBottom = (int) this.MarginDipToPx(child.Style.GetStyle(QStyleKey.MarginBottom, 0f));
                    rlp.SetMargins(marginLeft, marginTop, marginRight, marginBottom);
                    // The params are assigned on the UI thread, and the rules below are added to
                    // the same rlp object that the lambda assigns.
                    QAndroidContext.CurrentContext.RunOnUiThread(() =>
                    {
                        childNative.LayoutParameters = rlp;
                    });
                    
                    // Sets the relative position of the child from the previous one
                    if (previousNative == null)
                    {
                        // The first placed child anchors to the parent's left edge in a row or to
                        // its top edge in a column.
                        if (orientation == QLayout.Orientation.Horizontal)
                        {
                            rlp.AddRule(LayoutRules.AlignParentLeft);
                        }
                        else
                        {
                            rlp.AddRule(LayoutRules.AlignParentTop);
                        }
                    }
                    else
                    {
                        // Later children follow the previous one by its id, which LoadChildren
                        // made positive.
                        if (orientation == QLayout.Orientation.Horizontal)
                        {
                            // The previous child is the last one that had a native view.
                            rlp.AddRule(LayoutRules.RightOf, previousNative.Id);
                        }
                        else
                        {
                            rlp.AddRule(LayoutRules.Below, previousNative.Id);
                        }
                    }

                    // Only columns set cross-axis alignment; in a row each child keeps just its
                    // RightOf or parent-left rule.
                    if (orientation != QLayout.Orientation.Horizontal)
                    {
                        // Set the horizontal alignment of the child
                        switch (child.Style.GetStyle(QStyleKey.HorizontalAlignment,
                            QHorizontalAlignment.Left))
                        {
                            case QHorizontalAlignment.Center:
                                rlp.AddRule(LayoutRules.CenterHorizontal);
                                break;
                            case QHorizontalAlignment.Right:
                                rlp.AddRule(LayoutRules.AlignParentRight);
                                break;
                            case QHorizontalAlignment.Left:
                            // A missing style or any value other than Center or Right aligns the
                            // child to the left.
                            default:
                                rlp.AddRule(LayoutRules.AlignParentLeft);
                                break;
                        }
                    }

                    previousNative = childNative;
                }
            }

            // Width > 0 means a fixed pixel width; MatchParent (-1) and WrapContent (-2) fail the
            // test, so percentage widths apply only once a parent has set a concrete width, for
            // example through its own UpdateChildrenWidths.
            if (relativeContainer.LayoutParameters != null && relativeContainer.LayoutParameters.Width > 0)
            {
                UpdateChildrenWidths();
            }
        }

        /// <summary>
        /// Applies the specified background color.
        /// </summary>
        /// <param name="color">Color.</param>
        protected override void ApplyBackgroundColor(QColor color)
        {
            // Posted to the UI thread like the other native view changes in this class.
            QAndroidContext.CurrentContext.RunOnUiThread(() =>
            {
                relativeContainer.SetBackgroundColor(color.ToColor());
            });
        }

        /// <summary>
        /// Splits the container's pixel width among the children and passes the new widths down to
        /// nested groups and width listeners. In a column the divisor is 1, so WidthPercentage is a
        /// fraction of the container and unset children keep their width. In a row the divisor is
        /// the sum of all ratios, with unset ones counting as 1. Example row, width 900, ratios 2,
        /// unset, unset: the divisor is 4 and the widths are 450, 225 and 225, each less its left
        /// and right margins in pixels.
        /// </summary>
        public void UpdateChildrenWidths()
        {
            if (Children != null)
            {
                float sizeRatios = 1;
                if (GetOrientation() == QLayout.Orientation.Horizontal)
                {
                    sizeRatios = 0;
                    foreach (var child in Children)
                    {
                        var ratio = child.Style.GetStyle<float>(QStyleKey.WidthPercentage, -1f);
                        // If child does not specify this style don't assign 0 space to it
                        if (ratio >= 0)
                        {
                            sizeRatios += ratio;
                        }
                        else
                        {
                            sizeRatios += 1;
                        }

                    }

                    // A sum below 1 is raised to 1 so children never grow past the container: a
                    // lone row child with ratio 0.5 gets 0.5 × 900 = 450, not 900.
                    if (sizeRatios < 1)
                    {
                        sizeRatios = 1;
                    }
                }

                foreach (var child in Children)
                {
                    float portion = child.Style.GetStyle<float>(QStyleKey.WidthPercentage, -1f);
                    
                    // If child does not specify this style and layout orientation is ok with it
                    if (GetOrientation() == QLayout.Orientation.Horizontal && portion == -1) 
                    {
                        portion = 1;
                    }

                    if (child.NativeView == null)
                    {
                        QLog.Write(this, $"Child view {child} has a null native view.");
                        continue;
                    }

                    // The cast requires RelativeLayout params, which LayoutChildren assigns and
                    // QViewTable sets in its constructor.
                    RelativeLayout.LayoutParams rlp =
                        (RelativeLayout.LayoutParams) ((View) child.NativeView).LayoutParameters;
                    
                    if (rlp == null)
                    {
                        QLog.Write(this,
                            $"Warning, during UpdateChildrenWidths for {this}, a child ({child}) has no layout parameters. Assigning new layout parameters.",
                            QLogLevel.Warning);
                        // Fallback params are handed to the view on the UI thread, while the width
                        // below is written to this same object.
                        rlp = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent,
                            ViewGroup.LayoutParams.WrapContent);
                        QAndroidContext.CurrentContext.RunOnUiThread(() =>
                        {
                            ((View) child.NativeView).LayoutParameters = rlp;
                        });
                        
                    }

                    if (portion > 0.0f)
                    {
                        float leftMargin = this.MarginDipToPx(child.Style.GetStyle(QStyleKey.MarginLeft, 0f));
                        float rightMargin = this.MarginDipToPx(child.Style.GetStyle(QStyleKey.MarginRight, 0f));

                        rlp.Width =
                            (int) ((portion / sizeRatios) * relativeContainer.LayoutParameters.Width -
                                   leftMargin - rightMargin);


                        // Nested groups recompute only after this width is set, because they size
                        // their children from their own container's params width, which is the
                        // params object just updated.
                        if (child is IQViewGroupAndroid groupAndroid)
                        {
                            groupAndroid.UpdateChildrenWidths();
                        }

                        if (child is IQNotifyWidthChanged childWidthHandler)
                        {
                            // Do not change the height from the initial layout params
                            childWidthHandler.WidthChanged(rlp.Width);
                        }
                    }
                }

                NeedsUpdate = true;
            }
        }

        protected override void Dispose(bool disposing)
        {
            // The container reference is dropped before base disposal, and Initialize would build
            // a new one if it were called again.
            relativeContainer = null;
            base.Dispose(disposing);
        }
    }
}

/*
 * A table cell view that wraps its children in a RelativeLayout and stacks them vertically. Load
 * builds the container, makes it the native view and loads each child into it with full-width,
 * wrap-height params and a fixed margin. UpdateChildrenWidths reads the container's layout width
 * and turns each child's WidthPercentage into pixels. It also adds alignment and stacking rules
 * and recurses into nested groups. ApplyStyle paints the container background and an optional
 * grid-line border on the UI thread. Before Load, ApplyStyle does nothing.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Cyvator.qdex.Core;
using Cyvator.qdex.Core.Bindings;
using Cyvator.qdex.Core.Style;
using Cyvator.qdex.Core.Views;
using Cyvator.qdex.Play.Droid.Common;

using QColor = Cyvator.qdex.Core.Style.QColor;
using QHorizontalAlignment = Cyvator.qdex.Core.Style.QHorizontalAlignment;
using QStyleKey = Cyvator.qdex.Core.Style.QStyleKey;
using QVerticalAlignment = Cyvator.qdex.Core.Style.QVerticalAlignment;
using IQTableData = Cyvator.qdex.Core.Bindings.IQTableData;
using Object = Java.Lang.Object;

namespace Cyvator.qdex.Play.Droid.Views
{
    /// <summary>
    /// Represents a Table Data View in Play
    /// </summary>
    public class QViewTableData : QViewTableDataBase, IQViewGroupAndroid
    {
        public override string EntityName => "TableData";

        #region Member Fields

        /// <summary>
        /// Created in Load and set to null in Dispose; ApplyStyle and UpdateChildrenWidths work on
        /// it.
        /// </summary>
        private RelativeLayout cellContainer;

        #endregion

        #region Properties

        /// <summary>
        /// When true, ApplyStyle draws a 1-pixel black stroke around the cell; otherwise the stroke
        /// width is 0.
        /// </summary>
        public bool GridLines { get; set; }

        /// <summary>
        /// An ID associated with the Table Data View.
        /// </summary>
        private int viewId = 1;

        #endregion

        #region Constructors

        [Unity.InjectionConstructorAttribute]
        public QViewTableData(IQTableData model) : base(model)
        {
        }

        #endregion

        #region Methods

        #region Style

        /// <summary>
        /// Applies the Style that this IQStylish has.
        /// </summary>
        public override void ApplyStyle()
        {
            // Styling called before Load is dropped, not deferred.
            if (cellContainer == null)
                return;

            // Views are changed through RunOnUiThread, and the local function may run after
            // ApplyStyle returns, so it reads GridLines and the style at that moment.
            QAndroidContext.CurrentContext.RunOnUiThread(Update);
            void Update()
            {
                GradientDrawable shape = new GradientDrawable();
                shape.SetColor((int)Style.GetStyle(QStyleKey.BackgroundColor, default(QColor)).ToColor());
                shape.SetCornerRadius(0);
                // The 1-pixel padding is applied whether or not grid lines are drawn.
                cellContainer.SetPadding(1, 1, 1, 1);
                if (GridLines)
                {
                    shape.SetStroke(1, QColor.Black.ToColor());
                }
                else
                {
                    shape.SetStroke(0, QColor.Black.ToColor());
                }
                cellContainer.Background = shape;
            }
        }

        #endregion

        #region Load & Unload

        public override void Load()
        {
            base.Load();

            cellContainer = new RelativeLayout(QAndroidContext.CurrentContext);
            cellContainer.LayoutParameters = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            // This container is the native view that a parent QViewTableRow adds to its TableRow.
            NativeView = cellContainer;

            LoadChildren();
        }

        private void LoadChildren()
        {
            if (Children == null)
                return;

            foreach (var child in Children)
            {
                // Each child is loaded first so its NativeView exists; a child without one is
                // logged and left out of the container.
                child.Load();

                var child_View = (View)child.NativeView;
                if (child_View == null)
                {
                    QLog.Write(this, $"Child view {child} has a null native view.", QLogLevel.Warning);
                    continue;
                }

                cellContainer.AddView(child_View);

                // These starting params are replaced later: UpdateChildrenWidths casts them to
                // RelativeLayout.LayoutParams and sets the width and the rules.
                var relativeLayoutParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
                var margin = (int)this.MarginDipToPx(MarginFixedSize);
                relativeLayoutParams.SetMargins(margin, margin, margin, margin);
                child_View.LayoutParameters = relativeLayoutParams;

                // Later siblings refer to this view through the Below rule, so it needs a positive
                // id; an id already set is kept.
                if (child_View.Id <= 0)
                    child_View.Id = View.GenerateViewId();
            }
        }

        #endregion

        #region Layout

        /// <summary>
        /// Resizes the Table Data and its subcomponents to meet the length of the parent.
        /// </summary>
        public void UpdateChildrenWidths()
        {
            if (Children == null)
                return;

            int i = 0;
            View previousView = null;
            for (; i < Children.Count; i++)
            {
                var child = Children[i];
                var child_View = child.NativeView as View;
                if (child_View == null)
                    continue;

                // The cast relies on the params set in LoadChildren.
                var childLayoutParams = (RelativeLayout.LayoutParams)child_View.LayoutParameters;

                var margin = (int)this.MarginDipToPx(MarginFixedSize);

                // WidthPercentage is a fraction of the container width and defaults to 0; a
                // negative value gives -2, the wrap-content width.
                var childRelativeWidth = child.Style.GetStyle(QStyleKey.WidthPercentage, 0f);
                float width;
                int marginLeft0, marginTop0;
                if (childRelativeWidth < 0)
                {
                    width = -2;
                    marginLeft0 = margin;
                    marginTop0 = margin;
                }
                else
                {
                    // Example: with a container width of 400 px, a fraction of 0.9 and a margin of
                    // 24 px, the width is 360 and leaves 40. That is less than 48, so the width
                    // becomes 400 − 48 = 352.
                    width = cellContainer.LayoutParameters.Width * childRelativeWidth;
                    var validWidthMargin = cellContainer.LayoutParameters.Width - width;
                    if (validWidthMargin < 2 * margin)
                    {
                        width = Math.Max(0, cellContainer.LayoutParameters.Width - 2 * margin);
                    }
                    marginLeft0 = margin;
                    marginTop0 = margin;
                }
                // Both branches put the same margin on all four sides.
                childLayoutParams.SetMargins(marginLeft0, marginTop0, marginLeft0, marginTop0);
                childLayoutParams.Width = (int)width;


                var alignment_H = child.Style.GetStyle(QStyleKey.HorizontalAlignment, QHorizontalAlignment.Left);
                // An unknown alignment value falls back to centering, while a missing style
                // defaults to Left.
                switch (alignment_H)
                {
                    case QHorizontalAlignment.Left:
                        {
                            childLayoutParams.AddRule(LayoutRules.AlignParentLeft);
                            break;
                        }
                    case QHorizontalAlignment.Center:
                        {
                            childLayoutParams.AddRule(LayoutRules.CenterHorizontal);
                            break;
                        }
                    case QHorizontalAlignment.Right:
                        {
                            childLayoutParams.AddRule(LayoutRules.AlignParentRight);
                            break;
                        }
                    default:
                        {
                            childLayoutParams.AddRule(LayoutRules.CenterHorizontal);
                            break;
                        }
                }

                // Children stack vertically: the first with a native view is pinned to the top and
                // each later one sits below the nearest earlier child that has a native view.
                if (previousView == null)
                {
                    childLayoutParams.AddRule(LayoutRules.AlignParentTop);
                }
                else
                {
                    // previousView has a positive id because LoadChildren assigned one.
                    childLayoutParams.AddRule(LayoutRules.Below, previousView.Id);
                }
                previousView = child_View;

                // Nested groups lay out their own children after this child's width is set, and
                // listeners get that pixel width, which is -2 for wrap-content children.
                var child_ViewGroup = child as IQViewGroupAndroid;
                if (child_ViewGroup != null)
                    child_ViewGroup.UpdateChildrenWidths();

                var child_NotifyWidthChanged = child as IQNotifyWidthChanged;
                if (child_NotifyWidthChanged != null)
                    child_NotifyWidthChanged.WidthChanged(childLayoutParams.Width);
            }
        }

        #endregion

        #region Dispose

        /// <inheritdoc/>
        protected override void Dispose(bool disposing)
        {
            // With the field cleared, later ApplyStyle calls return early.
            cellContainer = null;
            base.Dispose(disposing);
        }

        #endregion

        #endregion
    }
}

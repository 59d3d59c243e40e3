/*
 * Renders a table as an Android TableLayout whose children must be rows. Load hands the table's
 * column widths to each row before loading it, then adds the row's TableRow. ApplyStyle pushes the
 * grid-line flag to every cell and draws the table's background and border, and
 * UpdateChildrenWidths gives each row the table's own pixel width and recurses.
 */
using Android.Content.Res;
using Android.Graphics.Drawables;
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
    public class QViewTable : QViewTableBase, IQViewGroupAndroid
    {
        public override string EntityName
        {
            get { return "Table"; }
        }

        private TableLayout tableContainer;

        [InjectionConstructor]
        public QViewTable(IQTable model) : base(model)
        {
            tableContainer = new TableLayout(QAndroidContext.CurrentContext);
            // RelativeLayout params match the type QViewStackLayout casts to when it sets this
            // table's width inside a stack.
            tableContainer.LayoutParameters =
                new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent,
                    ViewGroup.LayoutParams.WrapContent);
            tableContainer.Orientation = Android.Widget.Orientation.Vertical;
            // Stretching and shrinking all columns lets them share the row width between them.
            tableContainer.StretchAllColumns = true;
            tableContainer.ShrinkAllColumns = true;

            NativeView = tableContainer;
        }

        public override void Load()
        {
            base.Load();

            // Rows are loaded and added only when column widths are defined, and otherwise the
            // table stays empty; every child must be a QViewTableRow or the casts throw.
            if (Children != null && GetColumnWidths() != null)
            {
                foreach (IQViewTableRow child in Children)
                {
                    ((QViewTableRow) child).ColumnWidths = GetColumnWidths();

                    // Column widths are assigned before Load so the row has them while it builds
                    // its cells.
                    child.Load();

                    if (child.NativeView is TableRow childItem)
                    {
                        tableContainer.AddView(childItem);
                    }
                    else
                    {
                        throw new QException(
                            "Only TableRow views may be children of the TableLayout parent view group.");
                    }
                }
            }
        }

        public override void ApplyStyle()
        {
            // Read once and captured by the UI-thread lambda below.
            var hasGridLines = GetGridLines();

            if (Children != null)
            {
                foreach (IQViewTableRow child in Children)
                {
                    if (child.Children != null)
                    {
                        // Every cell of every row must be a QViewTableData for this cast to
                        // succeed.
                        foreach (IQView childAndroid in child.Children)
                        {
                            ((QViewTableData) childAndroid).GridLines = hasGridLines;
                        }
                    }
                }
            }

            if (tableContainer != null)
            {
                QAndroidContext.CurrentContext.RunOnUiThread(() =>
                {
                    var dr = new GradientDrawable();
                    dr.SetColor((int) Style.GetStyle(QStyleKey.BackgroundColor, QColor.Transparent).ToColor());
                    dr.SetCornerRadius(0f);
                    tableContainer.SetPadding(1, 1, 1, 1);
                    // Grid lines give a 1 px black stroke; otherwise the stroke width is 0 and no
                    // border shows.
                    if (hasGridLines)
                    {
                        dr.SetStroke(1, QColor.Black.ToColor());
                    }
                    else
                    {
                        dr.SetStroke(0, QColor.Black.ToColor());
                    }


                    tableContainer.Background = dr;
                });
            }
        }

        public void UpdateChildrenWidths()
        {
            if (Children != null)
            {
                foreach (IQView child in Children)
                {
                    // Each row is expected to carry TableLayout params; a missing one is replaced
                    // with MatchParent by WrapContent before its width is set.
                    TableLayout.LayoutParams rlp =
                        (TableLayout.LayoutParams) ((View) child.NativeView).LayoutParameters;
                    if (rlp == null)
                    {
                        QLog.Write(this,
                            $"Warning, during UpdateChildrenWidths for {this}, a child ({child}) has no layout parameters. Assigning new layout parameters.",
                            QLogLevel.Warning);
                        rlp = new TableLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent,
                            ViewGroup.LayoutParams.WrapContent);
                        ((View) child.NativeView).LayoutParameters = rlp;
                    }

                    // Every row gets the table's own params width, which the parent set earlier,
                    // so rows span the full table.
                    rlp.Width = tableContainer.LayoutParameters.Width;

                    // Nested groups and width listeners are updated only after the row's width has
                    // been set.
                    if (child is IQViewGroupAndroid groupAndroid)
                    {
                        groupAndroid.UpdateChildrenWidths();
                    }

                    if (child is IQNotifyWidthChanged childHandler)
                    {
                        childHandler.WidthChanged(rlp.Width);
                    }
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            tableContainer = null;
            base.Dispose(disposing);
        }
    }
}

/*
 * A table row view backed by an Android TableRow whose children must be QViewTableData cells. Load
 * loads each cell and adds its native view to the row. UpdateChildrenWidths gives each cell a
 * pixel width from the ColumnWidths fractions covered by its ColumnSpan, and removes cells that do
 * not fit. ApplyStyle sets the row background on the UI thread.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Text.Style;
using Android.Text;
using Android.Views;
using Android.Widget;
using Cyvator.qdex.Core.Style;
using Cyvator.qdex.Core.Views;

using IQBindable = Cyvator.qdex.Core.Bindings.IQBindable;
using IQTableRow = Cyvator.qdex.Core.Bindings.IQTableRow;

namespace Cyvator.qdex.Play.Droid.Views
{
    /// <summary>
    /// Represents a Table Row View in Play
    /// </summary>
    public class QViewTableRow : QViewTableRowBase, IQViewGroupAndroid
    {
        public override string EntityName => "TableRow";

        #region Member Fields

        private TableRow rowContainer;

        #endregion

        #region Properties

        private float[] columnWidths;
        /// <summary>
        /// Only the first non-null assignment takes effect, and later arrays are ignored; each
        /// entry is the fraction of the row width for one column.
        /// </summary>
        public float[] ColumnWidths
        {
            get
            {
                return columnWidths;
            }
            set
            {
                if (columnWidths == null)
                {
                    columnWidths = value;
                }
            }
        }

        #endregion

        #region Constructors

        [Unity.InjectionConstructorAttribute]
        public QViewTableRow(IQTableRow model) : base(model)
        {
            // The TableRow is created in the constructor, so ApplyStyle works even before Load.
            rowContainer = new TableRow(QAndroidContext.CurrentContext);
            NativeView = rowContainer;
        }

        #endregion

        #region Methods

        #region Layout

        /// <summary>
        /// Resizes the Table Row and its subcomponents to meet the length of the table.
        /// </summary>
        public void UpdateChildrenWidths()
        {
            // Nothing happens until both Children and ColumnWidths are set.
            if (Children != null && ColumnWidths != null)
            {
                IQViewTableData child;
                // i is the next free column index, and sumWidth holds the pixels already given to
                // earlier cells.
                var i = 0;
                var sumWidth = 0;
                for (var k = 0; k < Children.Count; k++)
                {
                    child = (IQViewTableData)Children[k];
                    // A cell fits only if its span is positive and ends within the columns.
                    // Otherwise it is removed and i jumps to the end, so every later cell is
                    // removed too.
                    if (child.ColumnSpan > 0 && i + child.ColumnSpan <= ColumnWidths.Length)
                    {
                        var width = 0f;
                        for (var j = i; j < i + child.ColumnSpan; j++)
                        {
                            width += ColumnWidths[j];
                        }
                        i = i + child.ColumnSpan;
                        //Set the child width to match the specified relative width.
                        var childParam = (TableRow.LayoutParams)((View)child.NativeView).LayoutParameters;
                        // Cells fill the row height and pass their span to the TableRow.
                        childParam.Height = ViewGroup.LayoutParams.MatchParent;
                        childParam.Span = child.ColumnSpan;
                        ((View)child.NativeView).LayoutParameters = childParam;

                        // The cell that reaches the last column takes the rest of the row width.
                        // Example: with a 1001 px row and fractions 0.5 and 0.5, the first cell
                        // gets (int)500.5 = 500 and the last gets 1001 − 500 = 501.
                        if (i == ColumnWidths.Length)
                        {
                            childParam.Width = rowContainer.LayoutParameters.Width - sumWidth;
                        }
                        else
                        {
                            childParam.Width = (int)(width * rowContainer.LayoutParameters.Width);
                        }
                        sumWidth += childParam.Width;

                        // The cell's own layout runs after its params get the new width, and
                        // QViewTableData reads that width from the same container.
                        var child_ViewGroup = child as IQViewGroupAndroid;
                        if (child_ViewGroup != null)
                            child_ViewGroup.UpdateChildrenWidths();

                        var child_NotifyWidthChanged = child as IQNotifyWidthChanged;
                        if (child_NotifyWidthChanged != null)
                            child_NotifyWidthChanged.WidthChanged(childParam.Width);
                    }
                    else
                    {
                        rowContainer.RemoveView((View)child.NativeView);
                        i = ColumnWidths.Length;
                    }
                }
            }
        }

        #endregion

        #region Style

        /// <summary>
        /// Applies the Style that this IQStylish has.
        /// </summary>
        public override void ApplyStyle()
        {
            if (rowContainer == null)
                return;

            // The background falls back to default(QColor) when the style has none.
            QAndroidContext.CurrentContext.RunOnUiThread(Update);
            void Update()
            {
                rowContainer.SetBackgroundColor(Style.GetStyle(QStyleKey.BackgroundColor, default(QColor)).ToColor());
            }
        }

        #endregion

        #region Load & Unload

        public override void Load()
        {
            base.Load();
            if (Children == null)
                return;

            foreach (var child in Children)
            {
                // The cast throws if any child is not a QViewTableData.
                var child_ViewTableData = (QViewTableData)child;
                child_ViewTableData.Load();
                rowContainer.AddView((View)child_ViewTableData.NativeView);
            }
        }

        #endregion

        #region Dispose

        protected override void Dispose(bool disposing)
        {
            // With the field cleared, later ApplyStyle calls return early.
            rowContainer = null;
            base.Dispose(disposing);
        }

        #endregion

        #endregion
    }
}

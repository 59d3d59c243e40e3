/*
 * Base for table cell views that take their column span from the bound table data model and
 * refresh only by reapplying style. RowSpan throws NotSupportedException.
 */
using System;
using Cyvator.qdex.Core.Bindings;

namespace Cyvator.qdex.Core.Views
{
	//-----------------------------------------------------------------------
	public abstract class QViewTableDataBase : QViewGroup, IQViewTableData
	{
		public static readonly float MarginFixedSize = 8f;

		private IQTableData tdModel;
		
		//-----------------------------------------------------------------------
		public QViewTableDataBase(Cyvator.qdex.Core.Bindings.IQTableData model)
			: base(model)
		{
			tdModel = model;
		}
		
		//-----------------------------------------------------------------------
		public int ColumnSpan
		{
			get 
			{
				// Without a model the cell spans one column.
				if (tdModel != null)
					return tdModel.ColumnSpan;
				return 1;
			}
		}

        //-----------------------------------------------------------------------
        public int RowSpan
        {
            get => throw new NotSupportedException("The RowSpan property of the table data view is not supported.");
        }

        //-----------------------------------------------------------------------
        public override void UpdateNativeView()
		{
			ApplyStyle();
		}
	}
}

/*
 * Base for table views whose children may only be row views. Column widths and grid lines come
 * from the bound table model through protected getters, while the public properties throw
 * NotSupportedException. UpdateNativeView only reapplies style.
 */
using System;
using Cyvator.qdex.Core.Bindings;

namespace Cyvator.qdex.Core.Views
{
	//-----------------------------------------------------------------------
	public abstract class QViewTableBase : QViewGroup, IQViewTable
	{
		protected const string entityName = "Table";
		
		private IQTable tableModel;
		
		//-----------------------------------------------------------------------
		public QViewTableBase(Cyvator.qdex.Core.Bindings.IQTable model)
			: base(model)
		{
			tableModel = model;
		}

		//-----------------------------------------------------------------------
		public float[] ColumnWidths
		{
			get => throw new NotSupportedException("The ColumnWidths property for the table view is not supported.");
		}
		
		//-----------------------------------------------------------------------
		protected float[] GetColumnWidths()
		{
			// Returns null when no model is bound, so subclasses must handle a missing width
			// array.
			if (tableModel != null)
				return tableModel.ColumnWidths;
			return null;
		}
		
		//-----------------------------------------------------------------------
		public bool GridLines
		{
			get => throw new NotSupportedException("The GridLines property for the table view is not supported.");
		}
		
		//-----------------------------------------------------------------------
		protected bool GetGridLines()
		{
			// Grid lines default to shown when no model is bound.
			return tableModel == null || tableModel.GridLines;
		}
		
		//-----------------------------------------------------------------------
		public override void UpdateNativeView()
		{
			ApplyStyle();
		}
		
		//-----------------------------------------------------------------------
		public override void AddChild(IQView child)
		{
			// Rejects any child that is not an IQViewTableRow with a QException before it reaches
			// the group.
			if (child is IQViewTableRow == false)
				throw new QException("Table view children must always be table row views.");
			
			base.AddChild(child);
		}
	}
}

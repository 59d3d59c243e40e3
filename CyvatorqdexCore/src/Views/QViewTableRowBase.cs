/*
 * Base for table row views. The only children it accepts are table data views, and any other child
 * raises a QException before it reaches the group. UpdateNativeView only reapplies style.
 */
using Cyvator.qdex.Core.Bindings;

namespace Cyvator.qdex.Core.Views
{
	//-----------------------------------------------------------------------
	public abstract class QViewTableRowBase : QViewGroup, IQViewTableRow
	{

		public QViewTableRowBase(Cyvator.qdex.Core.Bindings.IQTableRow model)
			: base(model)
		{
		}
		
		//-----------------------------------------------------------------------
		public override void UpdateNativeView()
		{
			ApplyStyle();
		}
		
		//-----------------------------------------------------------------------
		public override void AddChild(IQView child)
		{
			if (child is IQViewTableData == false)
				throw new QException("Table row view children must always be table data views.");
			
			base.AddChild(child);
		}
	}
}

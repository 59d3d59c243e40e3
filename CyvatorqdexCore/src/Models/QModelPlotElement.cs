/*
 * Base for elements owned by a plot. The constructor rejects a null parent and keeps it as Plot,
 * and Update raises OnUpdated, which the plot subscribes to so it can redraw.
 */
using System;
using Cyvator.qdex.Core.Bindings;

namespace Cyvator.qdex.Core.Models
{
	public abstract class QModelPlotElement : QModelGroup, IQModelPlotElement
	{
		public IQModelPlot Plot { get; protected set; }

		protected QModelPlotElement(IQModelPlot parent) : base(parent)
		{
			if (parent == null)
				throw new ArgumentNullException(nameof(parent));
			Plot = parent;
		}

		public event EventHandler<QPlotEventArgs> OnUpdated;
		public virtual void Update(QPlotEventArgs e = null) => OnUpdated?.Invoke(this, e);
		public abstract void Reset();
	}
}

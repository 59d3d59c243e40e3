/*
 * A plot texture that collects images: AddChild keeps children that are IQTextureImage in Images
 * and ignores all others. Reset does nothing.
 */
using System.Collections.Generic;
using Cyvator.qdex.Core.Bindings;

namespace Cyvator.qdex.Core.Models
{
	public class QModelTexture : QModelPlotElement, IQModelTexture
	{
		public QModelTexture(IQModelPlot parent) : base(parent) {
			Initialize();
		}

		private void Initialize()
		{
			Images = new List<IQTextureImage>();
		}

		public IList<IQTextureImage> Images { get; private set; }

		public override void Reset() { }

		public override void AddChild(IQModel child)
		{
			if (child is IQTextureImage image)
				Images.Add(image);
		}
	}
}

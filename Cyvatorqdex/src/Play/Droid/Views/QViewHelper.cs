/*
 * Applies a view's Visibility style by calling Show, Hide or Collapse on it; a view with no
 * Visibility entry, or with any other value, is left as it is.
 */
using Cyvator.qdex.Core.Style;
using Cyvator.qdex.Core.Views;

namespace Cyvator.qdex.Play.Droid.Views
{
	public class QViewHelper : IQViewHelper
	{
		public void UpdateVisibility(IQView view)
		{
			QVisibility visibility;

			if (view.Style.TryGetStyle<QVisibility>(QStyleKey.Visibility, out visibility))
			{
				switch (visibility)
				{
					case QVisibility.Visible:
						view.Show();
						break;
					case QVisibility.Hidden:
						view.Hide();
						break;
					case QVisibility.Collapsed:
						view.Collapse();
						break;
				}
			}
		}
	}
}

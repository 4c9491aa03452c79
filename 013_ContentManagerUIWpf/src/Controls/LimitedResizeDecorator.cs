/*
 * Decorator that, once loaded, creates a LimitedResizeAdorner for the ContentControl in its
 * DataContext and adds it, keeping a typed reference for callers.
 */
using System;
using System.Windows.Controls;

namespace ContentManager.UI.Wpf.Controls
{
	public class LimitedResizeDecorator : DecoratorBase
	{
		public LimitedResizeDecorator()
		{
			Loaded += This_Loaded;
		}

		private void This_Loaded(object sender, EventArgs e)
		{
			Adorner = TypedAdorner = new LimitedResizeAdorner(DataContext as ContentControl);
			this.AddAdorner(Adorner, null);
		}

		public LimitedResizeAdorner TypedAdorner { get; private set; }
	}
}

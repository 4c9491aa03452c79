/*
 * Base for content that a LimitedResizeThumb resizes. It holds two boolean resize flags that
 * default to false, finds its decorator in the control template, and shows or hides a highlight
 * through that decorator's adorner chrome; the thumb calls the two virtual hooks when a drag
 * starts and when it ends.
 */
using System.Windows;
using System.Windows.Controls;

namespace ContentManager.UI.Wpf.Controls
{
	public abstract class LimitedResizeContent : BackgroundContentControl
	{

		public static readonly DependencyProperty CanResizeHorizontalProperty = DependencyProperty.Register("CanResizeHorizontal",
			typeof (bool),
			typeof (LimitedResizeContent),
			new PropertyMetadata(false));

		public static readonly DependencyProperty CanResizeVerticalProperty = DependencyProperty.Register("CanResizeVertical",
			typeof (bool),
			typeof (LimitedResizeContent),
			new PropertyMetadata(false));

		protected LimitedResizeContent()
		{
			// TryFindResource returns null when the key is absent, which leaves Style null.
			Style = TryFindResource("LimitedResizeContentStyle") as Style;
		}

		public bool CanResizeHorizontal
		{
			get { return (bool) GetValue(CanResizeHorizontalProperty); }
			set { SetValue(CanResizeHorizontalProperty, value); }
		}

		public bool CanResizeVertical
		{
			get { return (bool) GetValue(CanResizeVerticalProperty); }
			set { SetValue(CanResizeVerticalProperty, value); }
		}

		private LimitedResizeDecorator _decorator;
		/// <summary>
		/// Found once by template part name and then cached; this is null until a template
		/// containing PART_Decorator has been applied.
		/// </summary>
		private LimitedResizeDecorator Decorator { get { return _decorator ?? (_decorator = Template.FindName("PART_Decorator", this) as LimitedResizeDecorator); } }

		/// <summary>
		/// This works only after the decorator has loaded, because TypedAdorner is assigned in the
		/// decorator's Loaded handler.
		/// </summary>
		public bool IsHighlighted
		{
			get { return Decorator.TypedAdorner.Chrome.HighlightVisibility == Visibility.Visible; }
			set { Decorator.TypedAdorner.Chrome.HighlightVisibility = value ? Visibility.Visible : Visibility.Collapsed; }
		}

		public virtual void ResizeStarting()
		{
		}

		public virtual void ResizeStopped()
		{
		}
	}
}

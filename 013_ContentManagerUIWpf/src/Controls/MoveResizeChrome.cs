/*
 * Chrome control that takes its default style, and with it its template, from a theme style keyed
 * by its own type.
 */
using System.Windows;
using System.Windows.Controls;

namespace ContentManager.UI.Wpf.Controls
{
	public class MoveResizeChrome : Control
	{
		static MoveResizeChrome()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(MoveResizeChrome), new FrameworkPropertyMetadata(typeof(MoveResizeChrome)));
		}
	}
}

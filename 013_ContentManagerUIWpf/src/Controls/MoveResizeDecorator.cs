/*
 * Toggle decorator whose Create builds a MoveResizeAdorner for the MoveResizeContent in its
 * DataContext; the base class decides when to call it.
 */
namespace ContentManager.UI.Wpf.Controls
{
	public class MoveResizeDecorator : DecoratorToggleBase<MoveResizeAdorner>
	{
		protected override MoveResizeAdorner Create()
		{
			return new MoveResizeAdorner(DataContext as MoveResizeContent);
		}
	}
}

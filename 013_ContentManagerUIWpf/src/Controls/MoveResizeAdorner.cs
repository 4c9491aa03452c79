/*
 * Adorner that hosts a MoveResizeChrome over a MoveResizeContent; its behaviour comes from the
 * generic base.
 */
namespace ContentManager.UI.Wpf.Controls
{
	public class MoveResizeAdorner : ChromeAdornerBase<MoveResizeChrome>
	{
		public MoveResizeAdorner(MoveResizeContent control) : base(control) { }
	}
}

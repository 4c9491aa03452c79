/*
 * Exposes an element's rendered size as ActualWidth and ActualHeight.
 */
namespace Signage.LiveData {
	public interface IElement
	{
		double ActualWidth { get; }
		double ActualHeight { get; }

	}
}

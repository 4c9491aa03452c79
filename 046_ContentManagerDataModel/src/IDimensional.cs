/*
 * Integer width and height, both settable.
 */
namespace ContentManager.DataModel {
	public interface IDimensional {
		int Width { get; set; }
		int Height { get; set; }
	}
}

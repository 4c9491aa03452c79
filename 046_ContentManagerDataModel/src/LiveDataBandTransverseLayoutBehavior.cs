/*
 * Band sizing across its axis: designed size, tiled, or stretched.
 */
namespace ContentManager.DataModel {
	public enum LiveDataBandTransverseLayoutBehavior {
		DesignedSize,
		DesignedSizeTile,
		Stretch,
		DesignedSizeTileHorizontal
	}
}

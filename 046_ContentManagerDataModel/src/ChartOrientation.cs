/*
 * Horizontal or vertical chart direction, marked serializable.
 */
namespace ContentManager.DataModel {
	[System.Serializable]
	public enum ChartOrientation {
		Horizontal,
		Vertical,
	}
}

/*
 * Chart kinds: bar, column, line and pie, marked serializable.
 */
namespace ContentManager.DataModel {
	[System.Serializable]
	public enum ChartType {
		Bar,
		Column,
		Line,
		Pie,
	}
}

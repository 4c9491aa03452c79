/*
 * Ascending or descending sort direction, marked serializable.
 */
namespace ContentManager.DataModel {
	[System.Serializable]
	public enum EventListSortOrder {
		Ascending,
		Descending,
	}
}

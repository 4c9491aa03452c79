/*
 * How JSON data is queried: SelectToken or XPath expressions.
 */
namespace ContentManager.DataModel {
	[System.Serializable]
	public enum JsonDataFormatQueryType {
		SelectToken,
		XPath
	}
}

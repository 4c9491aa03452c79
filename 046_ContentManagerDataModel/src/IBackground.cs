/*
 * Background given both as a path string and as a DynamicUrl.
 */
namespace ContentManager.DataModel {
	public interface IBackground {
		string BackgroundPath { get; set; }
		DynamicUrl Background { get; set; }
	}
}

/*
 * Map view members: a load hook, printing and logging, plus getters for the key, language, units,
 * zoom and route icons.
 */
namespace Signage.WebMaps {
	public interface IWebMapsOfs {
		void Body_OnLoad();
		void PrintMap(string directions);
		string GetKey();
		string GetLanguage();
		string GetDistanceUnit();
		int GetZoomLevel();
		string GetRouteStartIconPath();
		string GetRouteEndIconPath();
		void Log(string message);
	}
}

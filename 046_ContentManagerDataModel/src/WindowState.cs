/*
 * Window state, written to JSON by name; Normal is zero.
 */
using System.Text.Json.Serialization;

namespace ContentManager.DataModel {
	[JsonConverter(typeof(JsonStringEnumConverter))]
	public enum WindowState {
		Normal,
		Minimized,
		Maximized,
	}
}

/*
 * TV player kinds as JSON names; the second member shares value zero.
 */
using System.Text.Json.Serialization;

namespace ContentManager.DataModel {
	[JsonConverter(typeof(JsonStringEnumConverter))]
	public enum TvPlayerType {
		Hauppauge,
		HauppaugeHVR950Q = Hauppauge,
		BlackMagic,
		Direct,
		LeadTools,
	}
}

/*
 * Display control types, written to JSON by name; Custom is -1, and the others run from 0 to 12.
 */
using System.Text.Json.Serialization;

namespace ContentManager.DataModel {
	[JsonConverter(typeof(JsonStringEnumConverter))]
	public enum MachineDisplayType	{
		Custom = -1,
		NonRs232 = 0,
		Lg = 1,
		Nec = 2,
		Olevia = 3,
		Samsung = 4,
		SharpAquos = 5,
		Sony = 6,
		PanelWorx = 7,
		SharpPNE = 8,
		Chilin = 9,
		SharpPNEVideowall = 10,
		SunBrite = 11,
		Generic = 12,
	}
}

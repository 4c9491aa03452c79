using System.Text.Json.Serialization;

namespace ContentManager.DataModel {
	[JsonConverter(typeof(JsonStringEnumConverter))]
	public enum Protocol {
		Ftp,
		Sftp,
		ZalvatroDrive,
		Zalvatro,
		Lan,
		Http,
		ZalvatroCloud,
		Https,
	}

}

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
		Amazon,
		Cloud,
		Cloudinary,
		ContentLibrary,
		FTP,
		FWICLOUD,
		FileSystem,
		Ftpsv3,
		HTTP,
		LAN,
		LOCAL,
		Local,
		LocalDirectory,
		NONE,
		Network,
		SFTP,
		SMB,
		SecureFileSystem,
		SecureFileTransfer,
		Unc,
		WebDav,
		ZalvaTroServices,
		ZalvaTro_Web_Service,
		ZalvatroServices
	}

}

/*
 * Transfer protocols, written to JSON by name; some members are aliases.
 */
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
		FWICLOUD,
		FileSystem,
		Ftpsv3,
		Local,
		LocalDirectory,
		NONE,
		Network,
		SMB,
		SecureFileSystem,
		SecureFileTransfer,
		Unc,
		WebDav,
		ZalvaTroServices,
		ZalvaTro_Web_Service,
		Socks5,
		// The same protocols under the names other callers use.
		FTP = Ftp,
		SFTP = Sftp,
		LAN = Lan,
		HTTP = Http,
		LOCAL = Local,
		ZalvatroServices = ZalvaTroServices
	}

}

using System;
using System.Collections.Generic;
using System.Linq;

namespace ContentManager.Util
{
	/// <summary>
	/// Maps file extensions (without their dot) to MIME types and back.
	/// </summary>
	public static class MimeType
	{
		private static readonly Dictionary<string, string> MimeTypesByExtension = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
		{
			{ "jpg", "image/jpeg" }, { "jpeg", "image/jpeg" }, { "png", "image/png" }, { "apng", "image/apng" },
			{ "gif", "image/gif" }, { "bmp", "image/bmp" }, { "tif", "image/tiff" }, { "tiff", "image/tiff" },
			{ "svg", "image/svg+xml" }, { "ico", "image/x-icon" },
			{ "mp4", "video/mp4" }, { "m4v", "video/x-m4v" }, { "mov", "video/quicktime" }, { "wmv", "video/x-ms-wmv" },
			{ "avi", "video/x-msvideo" }, { "mpg", "video/mpeg" }, { "mpeg", "video/mpeg" }, { "webm", "video/webm" },
			{ "mp3", "audio/mpeg" }, { "wav", "audio/wav" },
			{ "txt", "text/plain" }, { "csv", "text/csv" }, { "htm", "text/html" }, { "html", "text/html" },
			{ "xml", "text/xml" }, { "json", "application/json" }, { "pdf", "application/pdf" }, { "zip", "application/zip" },
			{ "swf", "application/x-shockwave-flash" },
			{ "ppt", "application/vnd.ms-powerpoint" },
			{ "pptx", "application/vnd.openxmlformats-officedocument.presentationml.presentation" },
			{ "xls", "application/vnd.ms-excel" },
			{ "xlsx", "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet" },
			{ "doc", "application/msword" },
			{ "docx", "application/vnd.openxmlformats-officedocument.wordprocessingml.document" },
			{ "ttf", "font/ttf" }, { "otf", "font/otf" }, { "woff", "font/woff" }, { "woff2", "font/woff2" },
			{ "eot", "application/vnd.ms-fontobject" },
		};

		/// <summary>
		/// Font types that predate the "font/" top-level type.
		/// </summary>
		private static readonly HashSet<string> LegacyFontTypes = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
		{
			"application/vnd.ms-fontobject", "application/font-woff", "application/font-woff2", "application/font-sfnt",
			"application/x-font-ttf", "application/x-font-otf", "application/x-font-truetype", "application/x-font-opentype",
		};

		/// <summary>
		/// The MIME type of a file extension (with or without its dot), or null when the extension is unknown.
		/// </summary>
		public static string GetMimeType(string extension)
		{
			if (string.IsNullOrEmpty(extension))
			{
				return null;
			}
			return MimeTypesByExtension.TryGetValue(extension.TrimStart('.'), out string mimeType) ? mimeType : null;
		}

		/// <summary>
		/// The extensions (without dot) known for a MIME type, most common first; empty when the type
		/// is unknown. Parameters such as "; charset=utf-8" are ignored.
		/// </summary>
		public static IEnumerable<string> Extension(string mimeType)
		{
			var type = BareType(mimeType);
			if (type.Length == 0)
			{
				return Enumerable.Empty<string>();
			}
			return MimeTypesByExtension.Where(x => string.Equals(x.Value, type, StringComparison.OrdinalIgnoreCase))
				.Select(x => x.Key)
				.ToList();
		}

		public static bool IsFontType(string mimeType)
		{
			var type = BareType(mimeType);
			return type.StartsWith("font/", StringComparison.OrdinalIgnoreCase) || LegacyFontTypes.Contains(type);
		}

		private static string BareType(string mimeType)
		{
			if (string.IsNullOrWhiteSpace(mimeType))
			{
				return string.Empty;
			}
			var separator = mimeType.IndexOf(';');
			return (separator >= 0 ? mimeType.Substring(0, separator) : mimeType).Trim();
		}
	}
}

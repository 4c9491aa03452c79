/*
 * Describes a file's attributes, UTC timestamps, length and path, with slots for a hash and its
 * algorithm name. FromSystemFileInfo copies the metadata from a FileInfo, trims the path with
 * PathRelativeTo and leaves both hash fields unset.
 */
using System;
using System.IO;

namespace ZalvaTro.WebServicesShared
{
    public class ContentFileInfo
	{
		public ContentFileInfo()
		{
		}

		public FileAttributes Attributes { get; set; }
		public DateTime CreationTimeUtc { get; set; }
		public byte[] HashValue { get; set; }
		public string HashAlgorithm { get; set; }
		public DateTime LastAccessTimeUtc { get; set; }
		public DateTime LastWriteTimeUtc { get; set; }
		public long Length { get; set; }
		public string Path { get; set; }

		/// <summary>
		/// Strips relativeTo from the front of path. The match is case-insensitive and is made
		/// after relativeTo gains a trailing separator. A null path, a blank relativeTo or a prefix
		/// that does not match returns path unchanged. With separator '\', "C:\data\a\b.txt"
		/// relative to "C:\data" gives "a\b.txt".
		/// </summary>
		public static string PathRelativeTo(string path, string relativeTo)
		{
			if (path == null || String.IsNullOrWhiteSpace(relativeTo))
			{
				return path;
			}

			if (relativeTo[relativeTo.Length - 1] != System.IO.Path.DirectorySeparatorChar)
			{
				relativeTo += System.IO.Path.DirectorySeparatorChar;
			}

			if (!path.StartsWith(relativeTo, StringComparison.OrdinalIgnoreCase))
			{
				return path;
			}


			return path.Substring(relativeTo.Length);
		}

		public static ContentFileInfo FromSystemFileInfo(FileInfo fileInfo, string relativeTo)
		{
			if (fileInfo == null)
			{
				throw new ArgumentNullException("fileInfo");
			}

			return new ContentFileInfo()
			{
				Attributes = fileInfo.Attributes,
				CreationTimeUtc = fileInfo.CreationTimeUtc,
				LastAccessTimeUtc = fileInfo.LastAccessTimeUtc,
				LastWriteTimeUtc = fileInfo.LastWriteTimeUtc,
				Length = fileInfo.Length,
				Path = PathRelativeTo(fileInfo.FullName, relativeTo),
			};

		}
	}
}

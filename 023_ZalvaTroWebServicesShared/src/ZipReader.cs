/*
 * Extracts each file entry of a zip archive into a destination directory and records its path.
 * Each entry's resolved path must lie under the resolved destination, or an IOException stops the
 * run, and entries already extracted are kept. DestPaths returns a read-only view of the recorded
 * paths under a lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace ZalvaTro.WebServicesShared
{
    public class ZipReader
	{
		private readonly object _lock = new object();
		private readonly List<string> _destPaths = new List<string>();

		public readonly string ZipPath;
		public readonly string DestDirectory;
		public IEnumerable<string> DestPaths { get { lock (_lock) { return _destPaths.AsReadOnly(); } } }
		
		public ZipReader(string zipPath, string destDirectory)
		{
			ZipPath = zipPath;
			DestDirectory = destDirectory;
		}

		public void Execute()
		{
			var baseDirectory = Path.GetFullPath(string.IsNullOrEmpty(DestDirectory) ? "." : DestDirectory);
			// The trailing separator keeps a sibling such as C:\out2 from passing the prefix check
			// against C:\out.
			if (!baseDirectory.EndsWith(Path.DirectorySeparatorChar))
			{
				baseDirectory += Path.DirectorySeparatorChar;
			}

			using (var zip = ZipFile.OpenRead(ZipPath))
			{
				foreach (var entry in zip.Entries)
				{

					var destinationName = Path.Combine(DestDirectory, entry.FullName);
					var fullDestinationName = Path.GetFullPath(string.IsNullOrEmpty(destinationName) ? "." : destinationName);
					if (!fullDestinationName.StartsWith(baseDirectory, StringComparison.Ordinal))
					{
						throw new IOException("Extracting zip entry would have resulted in a file outside the specified destination directory: " + entry.FullName);
					}
					Directory.CreateDirectory(Path.GetDirectoryName(fullDestinationName));
					// Directory entries have an empty Name, so their handling ends once the folder
					// exists and they are not recorded.
					if (string.IsNullOrEmpty(entry.Name))
					{
						continue;
					}
					_destPaths.Add(destinationName);
					entry.ExtractToFile(destinationName);
				}
			}
		}
	}
}

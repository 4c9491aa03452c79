/*
 * Creates a new zip archive at ZipPath holding each source file as a top-level entry named by its
 * file name alone, so folder structure is dropped. The constructor copies the path array, so later
 * changes to the caller's array do not reach Execute.
 */
using System.IO;
using System.IO.Compression;

namespace ZalvaTro.WebServicesShared
{
    public class ZipWriter
    {
        public readonly string ZipPath;
        public readonly string[] SourcePaths;

        public ZipWriter(string sourcePath, string zipPath) : this(new string[] { sourcePath }, zipPath)
        {
        }

        public ZipWriter(string[] sourcePaths, string zipPath)
        {
            SourcePaths = new string[sourcePaths.Length];
            sourcePaths.CopyTo(SourcePaths, 0);
            ZipPath = zipPath;
        }

        public void Execute()
        {
            using (var zip = ZipFile.Open(ZipPath, ZipArchiveMode.Create))
            {
                foreach (var sourcePath in SourcePaths)
                {
                    var fileName = new FileInfo(sourcePath);
                    zip.CreateEntryFromFile(sourcePath, fileName.Name);
                }
            }
        }
    }
}

/*
 * Rejects a zip archive, logging the first offending entry, if any entry name contains a ".." path
 * segment or is rooted; an archive with no entries passes.
 */
using System.IO;
using System.IO.Compression;

namespace ContentManager.Util
{
    public static class ZipUtil
    {
        public static bool IsZipArchiveValid(ZipArchive zipArchive)
        {
            // Rule out any zip entries that reference the parent directory using path relative notation,
            // or that are absolute or drive-rooted paths.
            foreach (var entry in zipArchive.Entries)
            {
                if (ReferencesParentDirectory(entry.FullName))
                {
                    Logging.LogAdmin($"The entry \"{entry.FullName}\" in the zip archive references the parent directory.");
                    return false;
                }

                if (IsRootedEntryName(entry.FullName))
                {
                    Logging.LogAdmin($"The entry \"{entry.FullName}\" in the zip archive is an absolute path.");
                    return false;
                }
            }

            return true;
        }

        static bool ReferencesParentDirectory(string name)
        {
            // Both separators are split on, so "a/../b" and "a\..\b" are caught, while a segment
            // such as "..." or "..x" is not.
            foreach (var segment in name.Split('/', '\\'))
            {
                if (segment == "..")
                    return true;
            }
            return false;
        }

        static bool IsRootedEntryName(string name)
        {
            if (name.Length == 0)
                return false;
            if (name[0] == '/' || name[0] == '\\' || Path.IsPathRooted(name))
                return true;
            // Catches drive-prefixed names such as "C:file", which Path.IsPathRooted does not
            // report as rooted on platforms without drive letters.
            return name.Length >= 2 && name[1] == ':' && char.IsLetter(name[0]);
        }
    }
}

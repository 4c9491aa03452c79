/*
 * Finds, names, dates, moves and prunes log files whose names are a prefix, a time stamp in
 * TimeUtil.StampFormat and an extension. FilePath builds such a name from a date and LogFileDate
 * reads the date back out. AllFiles selects matching files by exact name length, and MoveFiles and
 * DeleteEmptyFiles depend on that selection.
 */
using ContentManager.Util;
using static Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ZalvaTro.ContentPlayerShared
{
    public class PlayLogFileUtils
    {
        public static void MoveFiles(string prefix, string extension, string fromDirectory, string toDirectory)
        {
            foreach (var value in AllFiles(prefix, extension, fromDirectory))
            {
                MoveFile(value, toDirectory);
            }
        }

        public static IEnumerable<string> AllFiles(string prefix, string extension, string directory)
        {
            // Assumes a stamp is exactly as long as its format string; with a 4-character prefix,
            // a 14-character format and ".log", only 22-character names pass, so files renamed by
            // CopyFile or MoveFile, which gain "-" and a random name, are skipped.
            int expectedFileNameLength = prefix.Length + TimeUtil.StampFormat.Length + extension.Length;
            return Directory
                .GetFiles(directory, prefix + "*" + extension)
                .Where(path => Path.GetFileName(path).Length == expectedFileNameLength);
        }

        public static void CopyFile(string logFilePath, string toDirectory)
        {
            string name = Path.GetFileNameWithoutExtension(logFilePath);
            string extension = Path.GetExtension(logFilePath);
            // The random suffix keeps copies of the same log from colliding in toDirectory.
            string toFileName = name + "-" + Path.GetRandomFileName() + extension; // e.g. "content.log.yq2kgvnz.htv.txt"
            var toPath = Path.Combine(toDirectory, toFileName);
            File.Copy(logFilePath, toPath);
        }

        private static void MoveFile(string logFilePath, string toDirectory)
        {
            string name = Path.GetFileNameWithoutExtension(logFilePath);
            string extension = Path.GetExtension(logFilePath);
            string toFileName = name + "-" + Path.GetRandomFileName() + extension; // e.g. "content.log.yq2kgvnz.htv.txt"
            var toPath = Path.Combine(toDirectory, toFileName);
            // clobber: true lets the move replace a file that already has the target name.
            IO.MoveFile(logFilePath, toPath, clobber: true);
        }

        public static DateTime LogFileDate(string path, string prefix)
        {
            var fileName = Path.GetFileName(path);
            // Throws if the name is shorter than the prefix plus the stamp; names that come from
            // AllFiles always have that length.
            var stamp = fileName.Substring(prefix.Length, TimeUtil.StampFormat.Length);
            return TimeUtil.StampToDate(stamp);
        }

        public static string FilePath(DateTime dt, string prefix, string extension, string directory)
        {
            var stamp = TimeUtil.DateToStamp(dt);
            var filename = prefix + stamp + extension;
            return Path.Combine(directory, filename);
        }

        public static void DeleteEmptyFiles(string prefix, string extension, string directory, int historySize)
        {
            var now = DateTime.Now;
            
            foreach (var value in AllFiles(prefix, extension, directory))
            {
                var diff = now - LogFileDate(value, prefix);
                // Days counts whole days only, so with historySize 7 a file must be at least 8
                // days old before its size is checked.
                if (diff.Days > historySize)
                {
                    // We extend the log file in 4k chunks when playing. And we add a few
                    // bytes when we go through check mode. So normally our log files
                    // are larger than that. This file must be virtually empty
                    var fi = new FileInfo(value);
                    if (fi.Length < 5)
                    {
                        File.Delete(value);
                    }
                }
            }
        }
    }
}

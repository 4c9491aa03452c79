using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using ContentManager.Util;

namespace ZalvaTro.PlayerManagerLink
{
    /// <summary>
    /// This class represents an error log - that is, a diagnostic text file to which error messages can be written.
    /// The log files are rolled over daily.
    /// </summary>
    public class ErrorLog : IDisposable
    {
        /// <summary>
        /// The extension is part of the expected file name length used by AllFiles to pick out log
        /// files.
        /// </summary>
        public static readonly string DefaultExtension = ".log";

        /// <summary>
        /// Days of logs kept before DeleteOldFiles removes them; the setter ignores values of 1 or
        /// less.
        /// </summary>
        private int _historySize = 7;

        public string Extension { get; } = DefaultExtension;

        private string _currentFilePath = string.Empty;
        private XmlTextWriterFormattedNoDeclaration _logWriter;

        public ErrorLog()
        {
        }

        /// <summary>
        /// Opens today's file right away; the parameterless constructor leaves the log closed until
        /// Roll or CheckForDateBoundary opens it.
        /// </summary>
        public ErrorLog(string directory, string prefix)
        {
            this.Directory = directory;
            this.Prefix = prefix;
            this.OpenLogFile();
        }

        /// <summary>
        /// Gets or sets the directory in which error log files are written.
        /// </summary>
        public string Directory { get; set; }
        /// <summary>
        /// Gets or sets the log file prefix (typically, the application name).
        /// <para>For example, "MyApp-2014-07-18.log".</para>
        /// </summary>
        public string Prefix { get; set; }

        public int HistorySize
        {
            get => _historySize;
            set
            {
                if (value > 1)
                    _historySize = value;
            }
        }

        public static IEnumerable<string> AllFiles(string prefix, string extension, string directory)
        {
            // File names should look like: prefix/date/extension
            int expectedFileNameLength = prefix.Length + TimeUtil.StampFormat.Length + extension.Length;
            // Get all the candidate files - from the specified directory, with a name that starts with the prefix and has the extension.
            return System.IO.Directory.GetFiles(directory, $"{prefix}*{extension}", SearchOption.TopDirectoryOnly)
                .Where(path => Path.GetFileName(path).Length == expectedFileNameLength);
        }

        IEnumerable<string> AllFiles()
        {
            return AllFiles(this.Prefix, this.Extension, this.Directory);
        }

        /// <summary>
        /// Deletes all log files older than the history size, regardless of the amount of content.
        /// </summary>
        public void DeleteOldFiles()
        {
            var now = DateTime.Now;
            foreach (var path in AllFiles())
            {
                // Parse the date portion of the file name.
                var days = (now - LogFileDate(path)).Days;
                // TimeSpan.Days is whole days, truncated, so with HistorySize 7 a file is deleted
                // only once it is at least 8 full days old.
                if (days > this.HistorySize)
                {
                    // This file is older than the number of days called for by the history size - delete it.
                    File.Delete(path);
                }
            }
        }

        /// <summary>
        /// Deletes all log files older than the history size, provided they are (nearly) empty.
        /// </summary>
        public void DeleteEmptyFiles()
        {
            var now = DateTime.Now;
            foreach (var path in AllFiles())
            {
                // Parse the date portion of the file name.
                var span = now - LogFileDate(path);
                if (span.Days > this.HistorySize)
                {
                    // This file is older than the number of days called for by the history size.
                    var info = new FileInfo(path);
                    // Files under 5 bytes count as empty; anything longer is kept regardless of
                    // age.
                    if (info.Length < 5)
                    {
                        // Delete it.
                        File.Delete(path);
                    }
                }
            }
        }

        public static void MoveFiles(string prefix, string extension, string fromDirectory, string toDirectory)
        {
            foreach (var src in AllFiles(prefix, extension, fromDirectory))
            {
                ErrorLog.MoveFile(src, toDirectory);
            }
        }

        public static void MoveFile(string logFilePath, string toDirectory)
        {
            string logFileNameWithoutExtension = Path.GetFileNameWithoutExtension(logFilePath);
            string logFileExtension = Path.GetExtension(logFilePath);
            // A random suffix keeps moved files from colliding with existing ones; for example
            // "App2014-07-18.log" becomes "App2014-07-18-<random>.log", which AllFiles no longer
            // matches because of its length.
            string destFileName = logFileNameWithoutExtension + "-" + Path.GetRandomFileName() + logFileExtension;
            var dest = Path.Combine(toDirectory, destFileName);
            IO.MoveFile(logFilePath, dest, true, null, 0);
        }

        public static void CopyFile(string logFilePath, string toDirectory)
        {
            // We add a random string to the destination file name to avoid clobbering existing files that might have the same name.
            string logFileNameWithoutExtension = Path.GetFileNameWithoutExtension(logFilePath);
            string logFileExtension = Path.GetExtension(logFilePath);
            string destFileName = logFileNameWithoutExtension + "-" + Path.GetRandomFileName() + logFileExtension;
            var dest = Path.Combine(toDirectory, destFileName);
            File.Copy(logFilePath, dest);
        }

        public void CheckForDateBoundary()
        {
            var path = this.FilePath(DateTime.Now);
            // Compares paths case-insensitively, as Windows file names are; a different path means
            // the date has rolled, so the writer reopens on the new file.
            if (!path.Equals(_currentFilePath, StringComparison.OrdinalIgnoreCase))
            {
                this.CloseLogFile();
                this.OpenLogFile();
            }
        }

        public static DateTime LogFileDate(string path, string prefix)
        {
            // The stamp is taken by position directly after the prefix; a name shorter than prefix
            // plus stamp throws here.
            return TimeUtil.StampToDate(Path.GetFileName(path).Substring(prefix.Length, TimeUtil.StampFormat.Length));
        }

        DateTime LogFileDate(string path)
        {
            return LogFileDate(path, this.Prefix);
        }

        public static string FilePath(DateTime dt, string prefix, string extension, string directory)
        {
            var logFileName = prefix + TimeUtil.DateToStamp(dt) + extension;
            return Path.Combine(directory, logFileName);
        }

        string FilePath(DateTime dt)
        {
            return FilePath(dt, this.Prefix, this.Extension, this.Directory);
        }

        void OpenLogFile()
        {
            _currentFilePath = this.FilePath(DateTime.Now);
            // Append mode continues today's file across restarts; FileShare.Read lets other
            // processes read it while it is being written.
            _logWriter = new XmlTextWriterFormattedNoDeclaration(new StreamWriter(new FileStream(_currentFilePath, FileMode.Append, FileAccess.Write, FileShare.Read), Encoding.UTF8));
        }

        void CloseLogFile()
        {
            if (_logWriter != null)
            {
                _logWriter.Close();
                _logWriter = null;
                // Clearing the path is what Roll uses to detect whether the log was open.
                _currentFilePath = string.Empty;
            }
        }

        /// <summary>
        /// Logging failures are swallowed so that a diagnostic write can never break the caller;
        /// nothing is written while the log is closed.
        /// </summary>
        public void LogObject<T>(T obj, XmlSerializer<T> ser)
        {
            try
            {
                if (_logWriter != null)
                {
                    if (ser == null)
                        ser = new XmlSerializer<T>();
                    ser.ToWriter(obj, _logWriter);
                    // Flushing after each object keeps the file current if the process exits.
                    _logWriter.Flush();
                }
            }
            catch
            { }
        }

        public void Roll(string toDirectory)
        {
            // Captured before closing, because CloseLogFile clears the path.
            var wasOpen = !string.IsNullOrEmpty(_currentFilePath);
            this.CloseLogFile();
            // The file has to be closed first so that the active file can be moved along with the
            // others.
            ErrorLog.MoveFiles(this.Prefix, this.Extension, this.Directory, toDirectory);
            if (wasOpen)
            {
                this.OpenLogFile();
            }
        }

        public void Dispose()
        {
            this.CloseLogFile();
        }
    }
}

/*
 * Reads a six-character invite code from a file at a fixed path. Initialize must be called before
 * InviteCode has a value. It reads at most ten characters, trims surrounding whitespace, and keeps
 * the result only if exactly six characters remain; otherwise the code is null. A missing file, or
 * any other read error, also gives null. DeleteFile removes the file and ignores any failure.
 */
using System;
using System.IO;
using static Logging;

namespace ZALVATRO.ContentPlayerTasks
{
    class InviteCodeFinder
    {
        private readonly string _inviteCodePath;

        public string InviteCode {get; private set;}

        public InviteCodeFinder(string inviteCodePath)
        {
            // An empty string is rejected the same way as null.
            if (string.IsNullOrEmpty(inviteCodePath))
            {
                throw new ArgumentNullException("inviteCodePath");
            }
            _inviteCodePath = inviteCodePath;
        }

        public void Initialize()
        {
            InviteCode = FindInviteCode();
        }

        private string FindInviteCode()
        {
            try
            {
                using (var fileStream = File.OpenRead(_inviteCodePath))
                {
                    using (var reader = new StreamReader(fileStream))
                    {
                        // Example: "ABC123\r\n" is read, trimmed to ABC123 and kept. A
                        // twelve-character line is cut to ten characters and then rejected by the
                        // length check.
                        char[] contents = new char[10]; // Limit number of chars read, in case it's a large file for some reason
                        var num = reader.Read(contents, 0, contents.Length);
                        var result = new string(contents, 0, num).Trim();

                        if (Logger.IsDebugEnabled)
                        {
                            Logger.Debug("InviteCodeFinder: read the value \"" + result + "\"");
                        }
                        return result.Length == 6 ? result : null;
                    }
                }
            }
            catch (FileNotFoundException)
            {
                // Not here
                return null;
            }
            catch (Exception e)
            {
                Logger.Error("Error searching for invite code file.", e);
                return null;
            }
        }

        /// <summary>
        /// Any exception from the delete is swallowed.
        /// </summary>
        public void DeleteFile()
        {
            try
            {
                if (!string.IsNullOrEmpty(_inviteCodePath))
                {
                    File.Delete(_inviteCodePath);
                }
            }
            catch
            {
            }
        }
    }
}

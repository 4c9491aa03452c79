/*
 * Extracts an executable embedded in this assembly to a fixed name in the user's temp folder and
 * starts it with a built command line. RegisterApplication merges the given arguments with
 * AdditionalArgs and puts "/rel:hide" first when hidden. It quotes them through CommandLineText,
 * makes sure the file exists through EnsureRelauncherUnpacked, then launches it without waiting.
 * The static DeleteTempExe and WaitAndDeleteTempExeAsync remove the same file later.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using static Logging;

namespace ZalvaTro.ContentPlayerShared
{
    /// <summary>
    /// Unpacks the relauncher tool into temp when relauncher needs to be used
    /// </summary>
    public class RelauncherUnpacker
    {
        private string _exeResourceName = "ZalvaTro.ContentPlayerShared.Resources.Relauncher.exe";

        private static string TempExePath
        {
            // Every instance and every process uses this one path, which is why extraction is
            // guarded by a named mutex.
            get { return Path.Combine(Path.GetTempPath(), "ZalvaTroRelauncher.exe"); }
        }
        
        public static void DeleteTempExe()
        {
            try
            {
                var path = TempExePath;
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged and swallowed, so callers never see an exception from
                // cleanup.
                Logger.Error("Couldn't delete temp relauncher.", ex);
            }
        }

        /// <summary>
        /// Creates a task that waits howLong and then deletes the relauncher exe from temp
        /// </summary>
        public static void WaitAndDeleteTempExeAsync(TimeSpan howLong)
        {
            // A pool thread sleeps for the whole delay and then deletes the file; this call
            // returns at once.
            ThreadPool.QueueUserWorkItem(WaitAndDeleteCore, howLong);
        }

        private static void WaitAndDeleteCore(object arg)
        {
            Thread.Sleep((TimeSpan)arg);
            DeleteTempExe();
        }

        public string ExeResourceName
        {
            get
            {
                lock (_lock)
                    return _exeResourceName;
            }
            set
            {
                lock (_lock)
                    _exeResourceName = value;
            }
        }

        private string[] _additionalArgs;
        public string[] AdditionalArgs
        {
            get
            {
                lock (_lock)
                    return _additionalArgs;
            }
            set
            {
                lock (_lock)
                    _additionalArgs = value;
            }
        }

        private readonly object _lock = new();
        private string EnsureRelauncherUnpacked()
        {
            lock (_lock)
            {
                var path = TempExePath;

                bool mutexWasCreated;
                // The session-local named mutex makes other processes in the same session wait
                // while one of them writes the file; _lock only covers threads using this object.
                using var mutex = new Mutex(false, "Local\\d222f75e-b2d0-48fc-9e3e-7ec6713e4f32", out mutexWasCreated);
                try
                {
                    // If the mutex is not obtained within five seconds, the existence check and
                    // the copy are skipped and the path is returned as is.
                    if (mutex.WaitOne(TimeSpan.FromSeconds(5), false))
                    {
                        // An existing file is reused without being compared to the embedded
                        // resource.
                        if (!File.Exists(path))
                        {
                            try
                            {
                                using (var fileStream = File.Create(path))
                                using (var embeddedExeStream = Assembly.GetExecutingAssembly().
                                    GetManifestResourceStream(_exeResourceName))
                                {
                                    var buf = new byte[4096];
                                    int bytesRead;
                                    // Copies the resource in 4096-byte blocks until Read returns
                                    // 0.
                                    while ((bytesRead = embeddedExeStream.Read(buf, 0, buf.Length)) > 0)
                                        fileStream.Write(buf, 0, bytesRead);
                                }
                            }
                            catch (IOException)
                            {
                                //Don't worry too much about multithreaded exceptions. Possibility of race condition due to File.Exists called from another thread, but that's acceptable.
                            }
                        }

                        mutex.ReleaseMutex();
                    }
                }
                finally
                {
                    mutex.Dispose();
                }

                return path;
            }
        }

        public void RegisterApplication(IEnumerable<string> commandLine, bool isHidden)
        {
            var allArgs = new List<string>(commandLine);
            lock (_lock)
            {
                if (_additionalArgs != null)
                    allArgs.AddRange(_additionalArgs);
            }
            
            // Inserted after the extra arguments are appended, so the hide switch always comes
            // first.
            if (isHidden)
                allArgs.Insert(0, "/rel:hide");

            var cmdLineText = CommandLineText(allArgs);
            var exePath = EnsureRelauncherUnpacked();

            Logger.InfoFormat("Launching relauncher exePath={0} commandLine={1}", exePath, cmdLineText);
            Process.Start(exePath, cmdLineText);
        }

        private static string CommandLineText(IEnumerable<string> arguments)
        {
            var cmdLine = new StringBuilder();
            if (arguments != null)
            {
                var sep = string.Empty;
                // Each argument is wrapped in double quotes unless it already starts with one, and
                // the results are joined by single spaces; for example, a b and "c" become "a b"
                // "c", and a null list gives an empty string.
                foreach (var arg1 in arguments)
                {
                    var arg = arg1;
                    if (!arg.StartsWith("\""))
                    {
                        arg = "\"" + arg + "\"";
                    }
                    
                    cmdLine.Append(sep + arg);
                    sep = " ";
                }
            }
            
            return cmdLine.ToString();
        }
    }
}

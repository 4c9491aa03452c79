/*
 * Loads and saves the application's proxy settings as an XML file at
 * Paths.ContentManagerSettingsPath. Reads, writes and the existence check all lock the same static
 * object, so they do not interleave between threads in this process. Each read of CurrentSettings
 * deserializes the file anew and returns a separate instance. Edits take effect only when that
 * instance is passed to WriteSettings.
 */
using ContentManager.DataModel;
using ContentManager.Util;
using System;
using System.IO;

namespace ContentManager.UI.Settings
{
    [Serializable]
    public class ContentManagerSettings
    {
        /// <summary>
        /// Both properties start null, which is also what callers get when the file is missing or
        /// cannot be read.
        /// </summary>
        public ContentManagerSettings()
        {
            ProxySettings = null;
            ProxyBypassList = null;
        }

        public virtual SftpConnectionProperties ProxySettings { get; set; }

        public virtual string[] ProxyBypassList { get; set; }

        protected static readonly object _lock = new object();
        
        public static ContentManagerSettings CurrentSettings
        {
            get
            {
                lock (_lock)
                {
                    var settings = new ContentManagerSettings();
                    // If FromFile throws, settings still holds the default instance. The error is
                    // logged and not rethrown.
                    try
                    {
                        if (File.Exists(SettingsFilePath))
                        {
                            var serializer = new ContentManager.Util.XmlSerializer<ContentManagerSettings>();
                            settings = serializer.FromFile(SettingsFilePath, null);
                        }
                    }
                    catch (Exception ex)
                    {
                        Logging.Logger.Error("Exception reading Content Experience Builder settings file.", ex);
                    }

                    return settings;
                }
            }
        }

        public static bool SettingsFileExists
        {
            get
            {
                bool result = false;
                lock (_lock)
                {
                    result = System.IO.File.Exists(SettingsFilePath);
                }
                return result;
            }
        }

        public static void WriteSettings(ContentManagerSettings settings)
        {
            lock (_lock)
            {
                // The folder is created before writing, so a first save with no existing folder
                // can succeed. Errors from ToFile are not caught here and reach the caller.
                ContentManager.Util.IO.EnsureDirectoryExists(Path.GetDirectoryName(Paths.ContentManagerSettingsPath));
                var serializer = new ContentManager.Util.XmlSerializer<ContentManagerSettings>();
                serializer.ToFile(settings, SettingsFilePath, null);
            }
        }

        private static string SettingsFilePath
        {
            get
            {
                return Paths.ContentManagerSettingsPath;
            }
        }

    }
}

/*
 * Reads and writes objects as XML through a caller-supplied XmlSerializer, with character checking
 * off in the shared reader and writer settings. File reads fall back to an optional backup and
 * restore the primary from it; they return default(T) instead of throwing when nothing could be
 * read. File writes go to a temporary file that then replaces the target, with a direct write as
 * the fallback and an optional backup copy afterwards. The string writers all funnel into
 * ToWriter.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

using static Logging;

namespace ContentManager.Util
{
    /// <summary>
    ///     Utility class for some common xml serialization methods.
    /// </summary>
    public static class XmlSerializerUtil
    {
        /// <summary>
        /// Whitespace nodes are kept, and characters outside the XML range are not rejected while
        /// reading. This one instance is shared by every read.
        /// </summary>
        static XmlReaderSettings ReaderSettings { get; } = new()
        {
            IgnoreWhitespace = false,
            CheckCharacters = false
        };

        static XmlWriterSettings DefaultWriterSettings { get; } = new()
        {
            Indent = true,
            CheckCharacters = false
        };

        public static T FromStream<T>(Stream stream, XmlSerializer serializer)
        {
            return (T)serializer.Deserialize(XmlReader.Create(stream, ReaderSettings));
        }

        public static T FromTextReader<T>(TextReader reader, XmlSerializer serializer)
        {
            return (T)serializer.Deserialize(XmlReader.Create(reader, ReaderSettings));
        }

        public static T FromString<T>(string s, XmlSerializer serializer)
        {
            using var sr = new StringReader(s);
            return FromTextReader<T>(sr, serializer);
        }

        public static T FromFile<T>(string path, XmlSerializer serializer, string backupPath = null)
        {
            // readSuccess records whether the primary or the backup produced a value. Every branch
            // below sets it before it is read.
            var result = default(T);
            bool readSuccess;
            try
            {
                // A missing primary is logged as information, not as an error, and leads on to the
                // backup attempt.
                if (File.Exists(path))
                {
                    using var input = File.OpenRead(path);
                    result = FromStream<T>(input, serializer);
                    readSuccess = true;
                }
                else
                {
                    Logger.Info("File not found at \"" + path + "\".");
                    readSuccess = false;
                }
            }
            catch (Exception ex)
            {
                var f = new FileInfo(path);
                Logger.Error($"Error reading file from \"{path}\". File last modified: {f.LastWriteTime}.", ex);
                readSuccess = false;
            }

            // The backup is tried only when the primary read failed and a backup path was given.
            if (!readSuccess && !string.IsNullOrEmpty(backupPath))
            {
                try
                {
                    var exists = File.Exists(backupPath);
                    Logger.Info(string.Format("Backup file" + (exists ? string.Empty : " not") + " found at \"{0}\". " + (exists ? "Will attempt to read from backup." : "Using default data."), backupPath));

                    if (exists)
                    {
                        using (var input = File.OpenRead(backupPath))
                        {
                            result = FromStream<T>(input, serializer);
                        }
                        readSuccess = true;
                        Logger.Info("Was able to read backup file successfully.");
                        try
                        {
                            Logger.Info("Restoring original data file at \"" + path + "\" from backup.");
                            // After a good backup read, the primary is overwritten from the
                            // backup. A failed copy is only logged, and the data read from the
                            // backup is still returned.
                            File.Copy(backupPath, path, true);
                        }
                        catch (Exception restoreEx)
                        {
                            Logger.Error($"Error copying backup file from \"{backupPath}\" to \"{path}\".", restoreEx);
                        }
                    }
                }
                catch (Exception ex)
                {
                    var f = new FileInfo(backupPath);
                    Logger.Error($"Error reading backup file from \"{backupPath}\". File last modified: {f.LastWriteTime}.", ex);
                    readSuccess = false;
                }
            }

            // Whenever neither file was read, callers get default(T), which is null for reference
            // types.
            if (!readSuccess)
            {
                result = default(T);
            }

            return result;
        }

        /// <param name="data">Object to serialize</param>
        /// <param name="stream">Destination stream</param>
        public static void ToStream<T>(T data, Stream stream, XmlSerializer serializer, XmlSerializerNamespaces namespaces)
        {
            var ws = DefaultWriterSettings;
            serializer.Serialize(XmlWriter.Create(stream, ws), data, namespaces);
        }

        /// <param name="data">Object to serialize</param>
        /// <param name="path">Destination for object</param>
        public static void ToFile<T>(T data, string path, XmlSerializer serializer, XmlSerializerNamespaces namespaces, string backupPath)
        {
            // Starts empty so the catch has a value to log and check even if the failure happens
            // before a temporary name is chosen.
            var randomFilePath = string.Empty;
            try
            {
                IO.EnsureDirectoryExists(Path.GetDirectoryName(path));

                // The temporary file sits in the same directory as path, so the later move stays
                // within that directory. If serialization fails part way, the existing file at
                // path is left as it was.
                randomFilePath = Path.Combine(Path.GetDirectoryName(path), Path.GetRandomFileName());

                // WriteThrough asks the OS to write straight through to storage instead of holding
                // the data in its cache.
                var stream = new FileStream(randomFilePath, FileMode.Create, FileAccess.Write, FileShare.None, 4096, FileOptions.WriteThrough);

                using (stream)
                    ToStream(data, stream, serializer, namespaces);

                // If the serialization completed successfully, move the 
                // randomly named temporary file to the normal path.
                IO.MoveFile(randomFilePath, path, true);
            }
            catch (Exception ex)
            {
                // If we couldn't serialize to the temporary location,
                // try just writing to the original path.

                Logger.Error($"Error saving file to temporary location \"{randomFilePath}\". Attempting to save directly to original location \"{path}\".", ex);

                // Delete the temporary file we were trying to use for the
                // serialization, if it exists.
                if (File.Exists(randomFilePath))
                {
                    try
                    {
                        File.Delete(randomFilePath);
                    }
                    catch (Exception innerEx)
                    {
                        Logger.Warn("Error deleting temporary location \"" + randomFilePath + "\".", innerEx);
                    }
                }

                using Stream stream = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None, 4096, FileOptions.WriteThrough);
                // This fallback write is not inside a try, so an error here propagates to the
                // caller and the backup step below is skipped.
                ToStream(data, stream, serializer, namespaces);
            }

            // The backup is copied from path after the write, so it matches the file just saved. A
            // failed backup is logged and not rethrown.
            if (!string.IsNullOrEmpty(backupPath))
            {
                try
                {
                    if (Logger.IsDebugEnabled)
                        Logger.Debug("Creating backup of file at \"" + backupPath + "\".");

                    IO.EnsureDirectoryExists(Path.GetDirectoryName(backupPath));
                    File.Copy(path, backupPath, true);
                }
                catch (Exception ex)
                {
                    // The original file should be okay, but create log entry for this.
                    Logger.Error("Error saving backup file to \"" + backupPath + "\". Original file should be valid, however.", ex);
                }
            }
        }

        public static string ToString<T>(T data, XmlSerializer serializer, XmlSerializerNamespaces namespaces)
        {
            // Uses the indented default settings, so the output is indented and begins with an XML
            // declaration.
            return ToStringWithSettings(data, serializer, namespaces, DefaultWriterSettings);
        }

        public static string ToStringNoIndent<T>(T data, XmlSerializer serializer, XmlSerializerNamespaces namespaces)
        {
            var ss = new XmlWriterSettings
            {
                Indent = false,
                CheckCharacters = false
            };
            return ToStringWithSettings(data, serializer, namespaces, ss);
        }

        public static string ToStringNoHeader<T>(T data, XmlSerializer serializer, XmlSerializerNamespaces namespaces)
        {
            // OmitXmlDeclaration drops the leading declaration, and Indent stays at its default of
            // false.
            var ss = new XmlWriterSettings {OmitXmlDeclaration = true, CheckCharacters = false};
            return ToStringWithSettings(data, serializer, namespaces, ss);
        }

        static string ToStringWithSettings<T>(T data, XmlSerializer serializer, XmlSerializerNamespaces namespaces, XmlWriterSettings writerSettings)
        {
            // Because the text goes to a StringWriter, a declaration, when one is written, names
            // UTF-16 as the encoding.
            using var sw = new StringWriter();
            using var writer = XmlWriter.Create(sw, writerSettings);
            ToWriter(data, writer, serializer, namespaces);
            return sw.ToString();
        }

        public static void ToWriter<T>(T data, XmlWriter writer, XmlSerializer serializer, XmlSerializerNamespaces namespaces)
        {
            var ws = writer;
            // A writer with no settings, or with character checking on, is wrapped in one built
            // from DefaultWriterSettings before serializing. A writer that already has checking
            // off is used as it is.
            if (writer.Settings == null || writer.Settings.CheckCharacters)
            {
                ws = XmlWriter.Create(writer, DefaultWriterSettings);
            }
            serializer.Serialize(ws, data, namespaces);
        }

        public static void ToTextWriter<T>(T data, TextWriter writer, XmlSerializer serializer, XmlSerializerNamespaces namespaces)
        {
            var ws = XmlWriter.Create(writer, DefaultWriterSettings);
            serializer.Serialize(ws, data, namespaces);
        }

        /// <summary>
        ///     A default set of <see cref="XmlSerializerNamespaces"/> to provide
        ///     to any serializer so that a blank namespace is added early on to
        ///     avoid namespaces being added to the root node and each child node.
        ///     See http://stackoverflow.com/questions/6757727 for example.
        ///     A cached set is not so important unless we become confident that
        ///     the namespaces are not changed externally, and the overhead is
        ///     tiny therefore we don't cache it here.
        /// </summary>
        public static XmlSerializerNamespaces DefaultNamespaces()
        {
            var ns = new XmlSerializerNamespaces();
            // Binding the empty prefix to one fixed namespace URI makes it the default namespace,
            // so it is declared on the root instead of being prefixed on each element.
            ns.Add(string.Empty, "http://dratenia.com/ContentManagerClient");
            return ns;
        }
    }
}

using System;
using System.IO;
using ContentManager.DataModel;

namespace ZalvaTro.WpfBridge
{
    /// <summary>
    /// A channel's PowerPoint database (ppt.xml): what is known of each presentation the channel
    /// plays (length, date, hash, the converted file). A missing file gives an empty database.
    /// </summary>
    public class PowerPointDatabase
    {
        public PowerPointDatabase(string databasePath, string workingDirectory, Func<PowerPointFileConverter> converterFactory)
        {
            DatabasePath = databasePath;
            WorkingDirectory = workingDirectory;
            ConverterFactory = converterFactory;
            if (File.Exists(databasePath))
            {
                using (var stream = File.OpenRead(databasePath))
                {
                    Files = (PowerPointFileInfoDatabase)new System.Xml.Serialization.XmlSerializer(typeof(PowerPointFileInfoDatabase)).Deserialize(stream);
                }
            }
        }

        public string DatabasePath { get; }

        public string WorkingDirectory { get; }

        public Func<PowerPointFileConverter> ConverterFactory { get; }

        public PowerPointFileInfoDatabase Files { get; } = new PowerPointFileInfoDatabase();
    }

    /// <summary>
    /// Converts a presentation for playback; the conversion needs PowerPoint, a host program that
    /// isn't here, so nothing is converted.
    /// </summary>
    public class PowerPointFileConverter
    {
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using ContentManager.DataModel;
using ContentManager.Util;
using Newtonsoft.Json.Linq;
using Signage.Contents;
using Signage.Regions;
using ZalvaTro.PlayerManagerLink;

namespace ZalvaTro.ContentPlayerShared.CloudPlayLog
{
    /// <summary>
    /// The cloud play log of one player profile: one JSON object a line (channel start/stop,
    /// category start, play item start/end) in daily "CloudPlaylog" files beside the profile's other
    /// logs, which the service moves to its upload folder (Roll) and sends to the cloud. Nothing is
    /// written while <see cref="Enabled"/> is false.
    /// </summary>
    public sealed class CloudPlayLogManager : IDisposable
    {
        public const string Prefix = "CloudPlaylog";
        public static readonly string DefaultExtension = ".json";

        private readonly object _lock = new object();
        private readonly string _directory;
        private readonly Dictionary<Guid, DateTime> _openItems = new Dictionary<Guid, DateTime>();
        private string _currentFilePath = string.Empty;
        private StreamWriter _writer;

        public CloudPlayLogManager(string profileName)
        {
            _directory = Paths.LocalContentPlayerProfileLogPath(profileName);
        }

        public bool Enabled { get; set; }

        /// <summary>Deletes the profile's empty cloud play log files.</summary>
        public void DeleteEmptyFiles()
        {
            lock (_lock)
            {
                foreach (var path in ErrorLog.AllFiles(Prefix, DefaultExtension, _directory))
                {
                    if (!string.Equals(path, _currentFilePath, StringComparison.OrdinalIgnoreCase) && new FileInfo(path).Length == 0)
                    {
                        File.Delete(path);
                    }
                }
            }
        }

        public void LogChannelStart(string channelId, DateTime when)
        {
            Write(new JObject { ["event"] = "ChannelStart", ["channelId"] = channelId, ["time"] = when });
        }

        public void LogChannelStop(DateTime when)
        {
            Write(new JObject { ["event"] = "ChannelStop", ["time"] = when });
        }

        public void LogCategoryStart(Content content, RegionPlayer regionPlayer, Guid transactionGuid, Guid scheduledContentId, DateTime when)
        {
            Write(new JObject
            {
                ["event"] = "CategoryStart",
                ["transaction"] = transactionGuid,
                ["scheduledContentId"] = scheduledContentId,
                ["contentId"] = content?.UniqueId,
                ["contentName"] = content?.Name,
                ["region"] = regionPlayer?.ScheduledRegion?.Region?.Name,
                ["time"] = when,
            });
        }

        public void LogPlayItem(ContentPlayer contentPlayer, Guid transactionGuid, DateTime when)
        {
            if (!Enabled)
            {
                return;
            }
            lock (_lock)
            {
                _openItems[transactionGuid] = when;
            }
            var content = contentPlayer?.Content;
            Write(new JObject
            {
                ["event"] = "PlayItemStart",
                ["transaction"] = transactionGuid,
                ["contentId"] = content?.UniqueId,
                ["contentName"] = content?.Name,
                ["time"] = when,
            });
        }

        /// <summary>
        /// Ends the item started under <paramref name="transactionGuid"/>, with how long it played;
        /// an item never started is not logged.
        /// </summary>
        public void LogPlayItemEnd(Guid transactionGuid, DateTime when, bool isPartial)
        {
            DateTime started;
            lock (_lock)
            {
                if (!_openItems.TryGetValue(transactionGuid, out started))
                {
                    return;
                }
                _openItems.Remove(transactionGuid);
            }
            Write(new JObject
            {
                ["event"] = "PlayItemEnd",
                ["transaction"] = transactionGuid,
                ["durationSeconds"] = (when - started).TotalSeconds,
                ["isPartial"] = isPartial,
                ["time"] = when,
            });
        }

        /// <summary>
        /// Moves the profile's cloud play log files (the open one too) to
        /// <paramref name="toDirectory"/>, and goes on writing in a new file.
        /// </summary>
        public void Roll(string toDirectory)
        {
            lock (_lock)
            {
                Close();
                ErrorLog.MoveFiles(Prefix, DefaultExtension, _directory, toDirectory);
            }
        }

        public void Dispose()
        {
            lock (_lock)
            {
                Close();
            }
        }

        private void Write(JObject entry)
        {
            if (!Enabled)
            {
                return;
            }
            lock (_lock)
            {
                var path = ErrorLog.FilePath(DateTime.Now, Prefix, DefaultExtension, _directory);
                if (_writer == null || !path.Equals(_currentFilePath, StringComparison.OrdinalIgnoreCase))
                {
                    Close();
                    Directory.CreateDirectory(_directory);
                    _writer = new StreamWriter(new FileStream(path, FileMode.Append, FileAccess.Write, FileShare.Read), new UTF8Encoding(false));
                    _currentFilePath = path;
                }
                _writer.WriteLine(entry.ToString(Newtonsoft.Json.Formatting.None));
                _writer.Flush();
            }
        }

        private void Close()
        {
            _writer?.Dispose();
            _writer = null;
            _currentFilePath = string.Empty;
        }
    }
}

// Stand-in for the Logz.io shipper library (not served by any registry). The real shipper posts batches of JSON
// lines to the Logz.io listener; this one never contacts it: it appends each batch to a local file instead (the
// listener URL when it is a file:// URL, else <temp>/logzio-shipper/<host>.jsonl), so what would be sent can be seen.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using Logzio.DotNet.Core.InternalLogger;

namespace Logzio.DotNet.Core.Shipping
{
    public class Shipper : IDisposable
    {
        private readonly object _lock = new object();
        private readonly List<string> _queue = new List<string>();
        private readonly ShipperOptions _options;
        private readonly Func<IInternalLogger> _internalLogger;
        private readonly Timer _timer;

        public Shipper(string listenerUrl, ShipperOptions options, Func<IInternalLogger> internalLogger)
        {
            _options = options;
            _internalLogger = internalLogger;
            TargetPath = LocalTarget(listenerUrl);
            _timer = new Timer(_ => Flush(), null, options.BufferTimeLimit, options.BufferTimeLimit);
        }

        /// <summary>The local file that receives what would be sent.</summary>
        public string TargetPath { get; }

        public void Ship(string jsonLine)
        {
            bool full;
            lock (_lock)
            {
                _queue.Add(jsonLine);
                full = _queue.Count >= _options.BufferSize;
            }
            if (full)
                Flush();
        }

        public void Flush()
        {
            List<string> batch;
            lock (_lock)
            {
                if (_queue.Count == 0)
                    return;
                batch = new List<string>(_queue);
                _queue.Clear();
            }

            var body = new StringBuilder();
            foreach (var line in batch)
                body.Append(line).Append('\n');

            for (var attempt = 1; ; attempt++)
            {
                try
                {
                    lock (_lock)
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(TargetPath));
                        File.AppendAllText(TargetPath, body.ToString(), new UTF8Encoding(false));
                    }
                    if (_options.Debug)
                        _internalLogger()?.Log(null, "Shipped {0} logs to {1} (gzip {2})", batch.Count, TargetPath, _options.Gzip);
                    return;
                }
                catch (IOException ex)
                {
                    if (attempt >= _options.RetriesMaxAttempts)
                    {
                        _internalLogger()?.Log(ex, "Failed to ship {0} logs after {1} attempts", batch.Count, attempt);
                        return;
                    }
                    Thread.Sleep(_options.RetriesInterval);
                }
            }
        }

        public void Dispose()
        {
            _timer.Dispose();
            Flush();
        }

        private static string LocalTarget(string listenerUrl)
        {
            if (Uri.TryCreate(listenerUrl, UriKind.Absolute, out var uri) && uri.IsFile)
                return uri.LocalPath;
            var name = uri?.Host ?? "listener";
            foreach (var c in Path.GetInvalidFileNameChars())
                name = name.Replace(c, '_');
            return Path.Combine(Path.GetTempPath(), "logzio-shipper", name + ".jsonl");
        }
    }
}

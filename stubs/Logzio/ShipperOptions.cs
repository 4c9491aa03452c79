// Stand-in for the Logz.io shipper library (not served by any registry): how the shipper batches and retries.
using System;

namespace Logzio.DotNet.Core.Shipping
{
    public class ShipperOptions
    {
        public bool Debug { get; set; }
        public int BufferSize { get; set; } = 100;
        public TimeSpan BufferTimeLimit { get; set; } = TimeSpan.FromSeconds(5);
        public int RetriesMaxAttempts { get; set; } = 3;
        public TimeSpan RetriesInterval { get; set; } = TimeSpan.FromSeconds(2);
        public bool Gzip { get; set; }
    }
}

using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace ZalvaTro.Download
{
    /// <summary>
    /// Wraps a stream and holds reads and writes to at most MaximumBytesPerSecond bytes per second
    /// by sleeping whenever the bytes moved since the last reset run ahead of the elapsed time.
    /// A limit of zero or less means no limit. Reads are cut to ChunkBufferSize bytes so that the
    /// limit is kept smoothly.
    /// </summary>
    public class ThrottledStream : Stream
    {
        /// <summary>
        /// The counters are reset once a second has passed, so an old burst does not let later
        /// reads run unthrottled.
        /// </summary>
        private const long ResetIntervalMilliseconds = 1000;

        private readonly Stream _baseStream;
        private readonly Stopwatch _stopwatch = Stopwatch.StartNew();
        private long _byteCount;
        private long _maximumBytesPerSecond;

        public ThrottledStream(Stream baseStream)
            : this(baseStream, 0)
        {
        }

        public ThrottledStream(Stream baseStream, long maximumBytesPerSecond)
        {
            _baseStream = baseStream ?? throw new ArgumentNullException(nameof(baseStream));
            MaximumBytesPerSecond = maximumBytesPerSecond;
        }

        public long MaximumBytesPerSecond
        {
            get { return _maximumBytesPerSecond; }
            set
            {
                if (_maximumBytesPerSecond != value)
                {
                    _maximumBytesPerSecond = value;
                    Reset();
                }
            }
        }

        /// <summary>
        /// The largest read handed to the wrapped stream: a tenth of the limit, at least 1 KB and
        /// at most 64 KB; 8 KB without a limit.
        /// </summary>
        public int ChunkBufferSize
        {
            get
            {
                if (_maximumBytesPerSecond <= 0)
                {
                    return 8 * 1024;
                }
                return (int)Math.Max(1024, Math.Min(64 * 1024, _maximumBytesPerSecond / 10));
            }
        }

        public override bool CanRead => _baseStream.CanRead;
        public override bool CanSeek => _baseStream.CanSeek;
        public override bool CanWrite => _baseStream.CanWrite;
        public override long Length => _baseStream.Length;

        public override long Position
        {
            get { return _baseStream.Position; }
            set { _baseStream.Position = value; }
        }

        public override void Flush() => _baseStream.Flush();

        public override int Read(byte[] buffer, int offset, int count)
        {
            Throttle();
            int read = _baseStream.Read(buffer, offset, Math.Min(count, ChunkBufferSize));
            _byteCount += read;
            return read;
        }

        public override async Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
        {
            await ThrottleAsync(cancellationToken).ConfigureAwait(false);
            int read = await _baseStream.ReadAsync(buffer, offset, Math.Min(count, ChunkBufferSize), cancellationToken).ConfigureAwait(false);
            _byteCount += read;
            return read;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            Throttle();
            _baseStream.Write(buffer, offset, count);
            _byteCount += count;
        }

        public override long Seek(long offset, SeekOrigin origin) => _baseStream.Seek(offset, origin);

        public override void SetLength(long value) => _baseStream.SetLength(value);

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _baseStream.Dispose();
            }
            base.Dispose(disposing);
        }

        private void Throttle()
        {
            int wait = WaitMilliseconds();
            if (wait > 0)
            {
                Thread.Sleep(wait);
            }
        }

        private async Task ThrottleAsync(CancellationToken cancellationToken)
        {
            int wait = WaitMilliseconds();
            if (wait > 0)
            {
                await Task.Delay(wait, cancellationToken).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// How long to wait so that the bytes moved so far fit the limit; resets the counters when
        /// no wait is due and a full interval has passed.
        /// </summary>
        private int WaitMilliseconds()
        {
            if (_maximumBytesPerSecond <= 0 || _byteCount <= 0)
            {
                return 0;
            }

            long elapsed = _stopwatch.ElapsedMilliseconds;
            long due = _byteCount * 1000L / _maximumBytesPerSecond;
            if (due > elapsed)
            {
                return (int)Math.Min(int.MaxValue, due - elapsed);
            }

            if (elapsed >= ResetIntervalMilliseconds)
            {
                Reset();
            }
            return 0;
        }

        private void Reset()
        {
            _byteCount = 0;
            _stopwatch.Restart();
        }
    }
}

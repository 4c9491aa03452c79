using System.Diagnostics;

namespace ZALVATRO.DeviceManagement;

/// <summary>
/// Where a download stands, passed to the progress callback of <see cref="DownloadOperation"/>.
/// </summary>
internal class DownloadOperationProgress
{
    public DownloadOperationProgress(long currByteCount, long? totalByteCount, TimeSpan elapsed)
    {
        CurrByteCount = currByteCount;
        TotalByteCount = totalByteCount;
        Elapsed = elapsed;
    }

    public long CurrByteCount { get; }

    public long? TotalByteCount { get; }

    public TimeSpan Elapsed { get; }

    /// <summary>
    /// Only a known, non-zero length and some bytes already read give a percentage and a rate.
    /// </summary>
    public bool CanComputeRate => TotalByteCount > 0 && CurrByteCount > 0 && Elapsed > TimeSpan.Zero;

    public int PercentComplete => CanComputeRate ? (int)(CurrByteCount * 100 / TotalByteCount!.Value) : 0;

    public TimeSpan TimeRemaining => CanComputeRate
        ? TimeSpan.FromTicks((long)(Elapsed.Ticks * (double)(TotalByteCount!.Value - CurrByteCount) / CurrByteCount))
        : TimeSpan.Zero;
}

internal static class DownloadOperation
{
    private const int BufferSize = 81920;

    /// <summary>
    /// Copies source to destination, calling back at most once per reportInterval while it runs.
    /// </summary>
    public static async Task Execute(
        Stream source,
        Stream destination,
        long? contentLength,
        TimeSpan reportInterval,
        Action<DownloadOperationProgress> callback,
        CancellationToken cancelToken)
    {
        var stopwatch = Stopwatch.StartNew();
        var lastReport = TimeSpan.Zero;
        var buffer = new byte[BufferSize];
        long total = 0;
        int count;
        while ((count = await source.ReadAsync(buffer, 0, buffer.Length, cancelToken).ConfigureAwait(false)) > 0)
        {
            await destination.WriteAsync(buffer, 0, count, cancelToken).ConfigureAwait(false);
            total += count;

            var elapsed = stopwatch.Elapsed;
            if (elapsed - lastReport >= reportInterval)
            {
                lastReport = elapsed;
                callback?.Invoke(new DownloadOperationProgress(total, contentLength, elapsed));
            }
        }
    }
}

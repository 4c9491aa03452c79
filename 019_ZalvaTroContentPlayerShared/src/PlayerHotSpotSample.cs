using System;

namespace ZalvaTro.ContentPlayerShared
{
    /// <summary>
    /// One touch the sampler collected: when it came and where, in the container's coordinates.
    /// </summary>
    public class PlayerHotSpotSample
    {
        public DateTime TimeStamp { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
    }

    /// <summary>
    /// How the collected touches match a configured sequence: not at all, as its first spots, or all of them.
    /// </summary>
    public enum HotSpotMatchResult
    {
        None,
        Partial,
        Exact
    }
}

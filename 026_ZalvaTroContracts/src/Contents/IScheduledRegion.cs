namespace ZalvaTro.Contracts.Contents
{
    /// <summary>
    /// A region of a scheduled template, as the players' plug-ins see it.
    /// </summary>
    public interface IScheduledRegion : IScheduledAny
    {
    }
}

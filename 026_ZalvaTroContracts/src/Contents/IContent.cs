namespace ZalvaTro.Contracts.Contents
{
    /// <summary>
    /// Content as plug-ins see it: opaque, shown only through ToString.
    /// </summary>
    public interface IContent
    {
    }
}

namespace ContentManager.DataModel
{
    /// <summary>
    /// Marks content that only exists inside another content (e.g. the detail list of an event list),
    /// so it is not listed as standalone content.
    /// </summary>
    public interface ISubContent
    {
    }
}

namespace ZALVATRO.WpfPlayerPreview
{
    /// <summary>
    /// Base type for all HSP container API requests.
    /// </summary>
    public abstract class HspContainerRequest
    {
        /// <summary>
        /// Protected so only derived request types can be constructed.
        /// </summary>
        protected HspContainerRequest()
        { }
    }
}

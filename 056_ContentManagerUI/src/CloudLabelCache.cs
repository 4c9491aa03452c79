using ZALVATRO.ContentManagerShared.Conditions;

namespace ContentManager.UI
{
    /// <summary>
    /// Holds the cloud labels last retrieved for the open company, so condition editors can offer
    /// them without asking the cloud again.
    /// </summary>
    public class CloudLabelCache : ICloudLabelCache
    {
        private readonly object _lock = new object();
        private IDictionary<string, IEnumerable<string>> _cloudLabels = new Dictionary<string, IEnumerable<string>>();

        public IDictionary<string, IEnumerable<string>> GetCloudLabels()
        {
            lock (_lock)
            {
                return new Dictionary<string, IEnumerable<string>>(_cloudLabels);
            }
        }

        public void UpdateCloudLabels(IDictionary<string, IEnumerable<string>> cloudLabels)
        {
            lock (_lock)
            {
                _cloudLabels = cloudLabels == null
                    ? new Dictionary<string, IEnumerable<string>>()
                    : new Dictionary<string, IEnumerable<string>>(cloudLabels);
            }
        }
    }
}

/*
 * Holds the MIME type and file extension used to choose a strategy.
 */
namespace ZalvaTro.Download.Cache
{
    public class StrategyDetails
    {
        public StrategyDetails()
        {
        }

        public string MimeType { get; set; }
        public string Extension { get; set; }
    }
}

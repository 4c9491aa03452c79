/*
 * Holds the request details that AuthLoggerUtils writes into each audit line.
 */
namespace ZalvaTro.WebServicesShared
{
    public class RequestAttribute
    {
        public string IdentityName { get; set; }
        public string Url { get; set; }
        public string HostName { get; set; }
        public string IpAddress { get; set; }
    }
}

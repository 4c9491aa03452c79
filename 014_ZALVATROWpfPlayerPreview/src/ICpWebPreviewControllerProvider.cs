using System.Net.Http;

namespace ZALVATRO.WpfPlayerPreview
{
    /// <summary>
    /// What the CP.Web preview needs from the authoring program: where to keep its files, the web player and cloud
    /// addresses, the signed-in user's token and company, and the HTTP client to reach the web player with.
    /// </summary>
    public interface ICpWebPreviewControllerProvider
    {
        string PreviewDir { get; }

        string CloudBaseUrl { get; }

        string CpWebUrl { get; }

        string Client { get; }

        HttpClient HttpClient { get; }

        IEnumerable<string> CloudHosts { get; }

        string AccessToken { get; }

        string CloudCompanyId { get; }
    }
}

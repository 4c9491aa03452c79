using System.Threading.Tasks;

namespace ZALVATRO.OpenIdConnect.WebView
{
    /// <summary>
    /// Runs one sign-in or sign-out page in a browser window and reports how it ended.
    /// </summary>
    public interface IWebView
    {
        Task<InvokeResult> InvokeAsync(InvokeOptions options);
    }
}

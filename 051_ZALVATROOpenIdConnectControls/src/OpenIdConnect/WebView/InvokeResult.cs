namespace ZALVATRO.OpenIdConnect.WebView
{
    public enum InvokeResultType
    {
        Success,
        Canceled,
        HiddenFailed,
        Error
    }

    /// <summary>
    /// How a web view run ended. Response holds the final URL (or posted form data) on success.
    /// </summary>
    public class InvokeResult
    {
        public InvokeResultType ResultType { get; set; }
        public string Response { get; set; }
        public string Error { get; set; }
    }
}

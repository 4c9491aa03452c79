using System.ComponentModel;

namespace ZALVATRO.OpenIdConnect.WebView
{
    /// <summary>
    /// A hidden login did not finish in time. Setting Cancel ends it with Result; otherwise the
    /// window is shown.
    /// </summary>
    public class HiddenModeFailedEventArgs : CancelEventArgs
    {
        public HiddenModeFailedEventArgs(InvokeResult result)
        {
            Result = result;
        }

        public InvokeResult Result { get; }
    }
}

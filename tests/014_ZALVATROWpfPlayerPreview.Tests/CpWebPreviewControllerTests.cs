using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using ContentManager.DataModel.Security;
using Xunit;

namespace ZALVATRO.WpfPlayerPreview.Tests
{
    /// <summary>
    /// The Content Player for Web preview, which pushes each refreshed sign-in token to its page.
    /// </summary>
    public class CpWebPreviewControllerTests
    {
        private class Provider : ICpWebPreviewControllerProvider
        {
            public string PreviewDir => null;
            public string CloudBaseUrl => null;
            public string CpWebUrl => null;
            public string Client => null;
            public HttpClient HttpClient => null;
            public IEnumerable<string> CloudHosts => null;
            public string AccessToken => null;
            public string CloudCompanyId => null;
        }

        /// <summary>Runs what is posted at once and keeps what it throws, as an async void handler's failure is posted.</summary>
        private class RecordingContext : SynchronizationContext
        {
            public readonly List<Exception> Thrown = new List<Exception>();

            public override void Post(SendOrPostCallback d, object state)
            {
                try { d(state); }
                catch (Exception e) { Thrown.Add(e); }
            }
        }

        [Fact]
        public void A_token_refreshed_before_the_preview_is_shown_fails_nothing()
        {
            var previous = SynchronizationContext.Current;
            var context = new RecordingContext();
            SynchronizationContext.SetSynchronizationContext(context);
            OidcContext.Create(new OidcUser("token", new (string, string)[0]));
            var controller = new CpWebPreviewController(new Provider(), false);
            try
            {
                OidcContext.Instance.UpdateAccessToken("refreshed");

                Assert.Empty(context.Thrown);
            }
            finally
            {
                controller.Dispose();
                OidcContext.Destroy();
                SynchronizationContext.SetSynchronizationContext(previous);
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Windows.Forms;
using IdentityModel;
using Xunit;
using ZalvaTro.Base;
using ZALVATRO.OpenIdConnect;
using ZALVATRO.OpenIdConnect.WebView;
using ZALVATRO.OpenIdConnectControls;
using ZALVATRO.OpenIdConnectControls.WinForms;
using WebView = ZALVATRO.OpenIdConnectControls.WebView;

public class OpenIdConnectTests
{
    const string RedirectUri = "urn:ietf:wg:oauth:2.0:oob";

    [Fact]
    public async Task Login_SendsPkceAuthorizeRequest_AndRedeemsTheCode()
    {
        using var idp = new StandInIdp();
        var browser = new FakeBrowser();
        var window = new FakeWindow();
        var retriever = new FakeRetriever();
        browser.OnNavigate = url => browser.Go(RedirectUri + "?code=c1&state=" + Query(url)["state"]);
        var client = new OidcClient(Options(idp, window, browser, retriever));

        var result = await OnUi(() => client.LoginAsync("", false, new Dictionary<string, string> { ["login_hint"] = "ann" }));

        Assert.True(result.Success, result.Error);
        var query = Query(result.AuthorizeUrl);
        Assert.StartsWith(idp.Url + "/authorize?", result.AuthorizeUrl);
        Assert.Equal(new[] { "cid", "code", "openid offline_access", RedirectUri, "ann", "S256" },
            new[] { query["client_id"], query["response_type"], query["scope"], query["redirect_uri"], query["login_hint"], query["code_challenge_method"] });
        Assert.Equal(("c1", RedirectUri), (retriever.Code, retriever.RedirectUrl));
        Assert.Equal(query["code_challenge"], Base64Url.Encode(SHA256.Create().ComputeHash(Encoding.ASCII.GetBytes(retriever.Verifier))));
        Assert.Equal(("user-1", "at"), (result.User.FindFirst("sub").Value, result.AccessToken));
        Assert.InRange(result.AccessTokenExpiration, DateTime.Now.AddMinutes(59), DateTime.Now.AddMinutes(61));
        Assert.True(window.Shown && window.WaitDisposed());
    }

    [Theory]
    [InlineData("error=access_denied&state={0}", "access_denied")]
    [InlineData("code=c1&state=forged", "invalid_state")]
    [InlineData("code=bad&state={0}", "bad code")]
    [InlineData(null, "Canceled")]
    public async Task Login_ReportsFailures(string? response, string expected)
    {
        using var idp = new StandInIdp();
        var browser = new FakeBrowser();
        var window = new FakeWindow();
        browser.OnNavigate = url =>
        {
            if (response == null) window.Dispose();
            else browser.Go(RedirectUri + "?" + string.Format(response, Query(url)["state"]));
        };
        var client = new OidcClient(Options(idp, window, browser, new FakeRetriever()));

        var result = await OnUi(() => client.LoginAsync("", false, null));

        Assert.False(result.Success);
        Assert.Equal(expected, result.Canceled ? "Canceled" : result.Error);
    }

    [Theory]
    [InlineData(0, true, null)]
    [InlineData(404, false, "404")]
    public async Task Logout_OpensEndSessionHidden_AndEndsOnFirstPageOrHttpError(int status, bool success, string? error)
    {
        using var idp = new StandInIdp();
        var browser = new FakeBrowser();
        var window = new FakeWindow();
        browser.OnNavigate = url =>
        {
            if (browser.Fail(url, status).Cancel) return;
            browser.DocumentComplete?.Invoke(browser, new DocumentCompleteEventArgs(url));
        };
        var client = new OidcClient(Options(idp, window, browser, new FakeRetriever()));

        var result = await OnUi(() => client.LogoutAsync("idt", false));

        Assert.Equal(success, result.Success);
        Assert.Equal(error, result.Error);
        Assert.StartsWith(idp.Url + "/logout?id_token_hint=idt", browser.Url);
        Assert.False(window.Shown);
    }

    [Fact]
    public async Task LoginOperation_FormPost_ReturnsPostedBody_AndCancelsOnlyTheUrnNavigation()
    {
        var browser = new FakeBrowser();
        var webView = new WebView(() => new FakeWindow(), () => browser);
        var options = new InvokeOptions("https://idp/authorize", OperationType.Login) { ResponseMode = ResponseMode.FormPost };
        BeforeNavigateEventArgs page = null, end = null;
        browser.OnNavigate = url =>
        {
            page = browser.Go("https://idp/login");
            browser.DocumentComplete?.Invoke(browser, new DocumentCompleteEventArgs("https://idp/login"));
            end = browser.Go("URN:done", Encoding.UTF8.GetBytes("code=c&state=s"));
        };

        var result = await OnUi(() => webView.InvokeAsync(options));

        Assert.Equal(InvokeResultType.Success, result.ResultType);
        Assert.Equal("code=c&state=s", result.Response);
        Assert.False(page.Cancel);
        Assert.True(end.Cancel);
        Assert.Equal(1, browser.Removals);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public async Task HiddenLogin_Timeout_EndsAsHiddenFailedWhenCanceled_ElseShowsWindow(bool cancel)
    {
        var browser = new FakeBrowser();
        var window = new FakeWindow();
        var webView = new WebView(() => window, () => browser);
        webView.HiddenModeFailed += (s, e) => e.Cancel = cancel;
        var options = new InvokeOptions("https://idp/authorize", OperationType.Login) { InitialDisplayMode = DisplayMode.Hidden, InvisibleModeTimeout = TimeSpan.Zero };

        var task = OnUi(() => webView.InvokeAsync(options));
        if (!cancel)
        {
            Assert.True(window.ShownEvent.Wait(5000));
            browser.Go(RedirectUri + "?code=c");
        }
        var result = await task;

        Assert.Equal(cancel ? InvokeResultType.HiddenFailed : InvokeResultType.Success, result.ResultType);
        Assert.True(window.WaitDisposed());
        Assert.Equal(cancel, browser.Stopped);
    }

    [Fact]
    public async Task Refresh_TakesExpiryFromAccessTokenWhenRetrieverGivesNone()
    {
        var exp = DateTimeOffset.UtcNow.AddMinutes(20).ToUnixTimeSeconds();
        var client = new OidcClient(new OidcClientOptions("http://127.0.0.1:1", "cid", null, "openid", RedirectUri, null,
            new FakeRetriever { RefreshedToken = Jwt("{\"exp\":" + exp + "}") }));

        var result = await client.ExchangeRefreshTokenAsync(null, "rt", "aud");

        Assert.True(result.Success);
        Assert.Equal(DateTimeOffset.FromUnixTimeSeconds(exp).LocalDateTime, result.AccessTokenExpiration);
    }

    [Fact]
    public void WinFormsWindow_EscapeClosesAndDisposesTheForm()
    {
        var window = new WinFormsWindow();
        var disposed = false;
        window.Disposed += (s, e) => disposed = true;
        window.Form.CloseOnEscape = true;
        window.Show();

        var msg = new Message();
        var handled = typeof(ExtendedForm).GetMethod("ProcessCmdKey", BindingFlags.Instance | BindingFlags.NonPublic)
            .Invoke(window.Form, new object[] { msg, Keys.Escape });
        for (var i = 0; i < 50 && !disposed; i++) { Application.DoEvents(); Thread.Sleep(10); }

        Assert.True((bool)handled);
        Assert.True(disposed);
    }

    // ---- fixtures ----

    static OidcClientOptions Options(StandInIdp idp, FakeWindow window, FakeBrowser browser, FakeRetriever retriever) =>
        new OidcClientOptions(idp.Url, "cid", null, "openid offline_access", RedirectUri, new WebView(() => window, () => browser), retriever);

    static System.Collections.Specialized.NameValueCollection Query(string url) => HttpUtility.ParseQueryString(new Uri(url).Query);

    static string Jwt(string payload) => Base64Url.Encode(Encoding.UTF8.GetBytes("{\"alg\":\"none\"}")) + "." + Base64Url.Encode(Encoding.UTF8.GetBytes(payload)) + ".";

    // Operations capture the current context as their UI context, as on a WinForms UI thread.
    static Task<T> OnUi<T>(Func<Task<T>> body) =>
        Task.Factory.StartNew(() => { SynchronizationContext.SetSynchronizationContext(new UiContext()); return body(); }).Unwrap();

    class UiContext : SynchronizationContext
    {
        public override void Post(SendOrPostCallback d, object state) =>
            ThreadPool.QueueUserWorkItem(_ => { SetSynchronizationContext(this); d(state); });
    }

    class FakeRetriever : IOidcTokenRetriever
    {
        public string Code, RedirectUrl, Verifier, RefreshedToken;
        public Task<TokenRetrievalResponse> RedeemCodeAsync(string code, string redirectUrl, string codeVerifier, string scope, CancellationToken cancelToken = default)
        {
            (Code, RedirectUrl, Verifier) = (code, redirectUrl, codeVerifier);
            return Task.FromResult(code == "bad" ? new TokenRetrievalResponse(new Exception("bad code"))
                : new TokenRetrievalResponse(Jwt("{\"sub\":\"user-1\"}"), "at", 3600));
        }
        public Task<TokenRetrievalResponse> ExchangeRefreshTokenAsync(IAccessTokenContainer container, string refreshToken, CancellationToken cancelToken = default) =>
            Task.FromResult(new TokenRetrievalResponse(RefreshedToken));
    }

    class FakeWindow : IWindow
    {
        public bool Shown;
        public readonly ManualResetEventSlim ShownEvent = new ManualResetEventSlim(), DisposedEvent = new ManualResetEventSlim();
        public event EventHandler Closed;
        public event EventHandler Disposed;
        public void Show() { Shown = true; ShownEvent.Set(); }
        public void Hide() { }  public void AddBrowser(IWebBrowser browser) { }
        public void Close() => Closed?.Invoke(this, EventArgs.Empty);
        public void Dispose() { DisposedEvent.Set(); Disposed?.Invoke(this, EventArgs.Empty); }
        public bool WaitDisposed() => DisposedEvent.Wait(5000);
    }

    class FakeBrowser : IWebBrowser
    {
        public string Url; public bool Stopped; public int Removals;
        public Action<string> OnNavigate;
        public event EventHandler<BeforeNavigateEventArgs> BeforeNavigate;
        public event EventHandler<NavigateErrorEventArgs> NavigateError;
        public EventHandler<DocumentCompleteEventArgs> DocumentComplete;
        event EventHandler<DocumentCompleteEventArgs> IWebBrowser.DocumentComplete { add => DocumentComplete += value; remove => DocumentComplete -= value; }
        public void Show() { }  public void Hide() { }  public void Dispose() { }
        public Task NavigateAsync(string uri) { Url = uri; OnNavigate?.Invoke(uri); return Task.CompletedTask; }
        public void Stop() => Stopped = true;
        public void AddItemsToRemove(IEnumerable<Tuple<string, IEnumerable<string>>> itemsToRemove) { }
        public void RemoveUnwantedItems() => Removals++;
        public BeforeNavigateEventArgs Go(string url, byte[] postData = null) => Raise(BeforeNavigate, new BeforeNavigateEventArgs(url, null, postData, null));
        public NavigateErrorEventArgs Fail(string url, int status) => Raise(NavigateError, new NavigateErrorEventArgs(url, null, status));
        T Raise<T>(EventHandler<T> handler, T e) { handler?.Invoke(this, e); return e; }
    }

    // Stand-in identity provider: only the discovery document and its key set are fetched.
    class StandInIdp : IDisposable
    {
        readonly HttpListener _listener = new HttpListener();
        public readonly string Url;
        public StandInIdp()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0); probe.Start();
            Url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            _listener.Prefixes.Add(Url + "/");
            _listener.Start();
            Task.Run(Serve);
        }
        async Task Serve()
        {
            while (_listener.IsListening)
            {
                var ctx = await _listener.GetContextAsync();
                var body = ctx.Request.Url.AbsolutePath == "/jwks" ? "{\"keys\":[]}"
                    : $"{{\"issuer\":\"{Url}\",\"authorization_endpoint\":\"{Url}/authorize\",\"token_endpoint\":\"{Url}/token\",\"end_session_endpoint\":\"{Url}/logout\",\"jwks_uri\":\"{Url}/jwks\"}}";
                var bytes = Encoding.UTF8.GetBytes(body);
                ctx.Response.ContentType = "application/json";
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                ctx.Response.Close();
            }
        }
        public void Dispose() => _listener.Close();
    }
}

using System;
using System.Collections.Specialized;
using System.IO;
using System.Threading;
using CefSharp;
using Xunit;
using ZalvaTro.PlayerViewChrome;

// Only what runs without WPF's runtime and without a browser engine: the extra request headers, the local file
// resource handler and the engine's start and shut-down. The Chrome components and ImageCapturer need WPF.
public class ChromeResourceRequestHandlerTests
{
    private sealed class FakeRequest : IRequest
    {
        public string Url { get; set; } = "http://127.0.0.1/";
        public NameValueCollection Headers { get; set; } = new NameValueCollection();
    }

    private static NameValueCollection Run(string additionalHeaders, bool isRedirect, NameValueCollection headers)
    {
        IResourceRequestHandler handler = new ChromeResourceRequestHandler(true, additionalHeaders, isRedirect);
        var request = new FakeRequest { Headers = headers };
        Assert.Equal(CefReturnValue.Continue, handler.OnBeforeResourceLoad(null, null, null, request, null));
        return request.Headers;
    }

    [Fact]
    public void AddsEachNameValueLineTrimmed_AndSkipsLinesWithoutAColon()
    {
        var headers = Run(" X-Player : 7 " + Environment.NewLine + "broken" + Environment.NewLine + "X-Other: 1",
            isRedirect: false, new NameValueCollection { ["Accept"] = "*/*", ["X-Player"] = "old" });

        Assert.Equal("7", headers["X-Player"]);
        Assert.Equal("*/*", headers["Accept"]);
        Assert.Equal("1", headers["X-Other"]);
        Assert.Equal(3, headers.Count);
    }

    [Fact]
    public void KeepsColonsInTheValue()
    {
        var headers = Run("X-Origin: http://host:8080/", isRedirect: false, new NameValueCollection());

        Assert.Equal("http://host:8080/", headers["X-Origin"]);
    }

    [Fact]
    public void OnRedirect_RemovesTheAdditionalHeaders()
    {
        var headers = Run("X-Player: 7", isRedirect: true, new NameValueCollection { ["X-Player"] = "7", ["Accept"] = "*/*" });

        Assert.Null(headers["X-Player"]);
        Assert.Equal("*/*", headers["Accept"]);
    }
}

public class LocalResourceHandlerTests
{
    private sealed class FakeRequest : IRequest
    {
        public string Url { get; set; }
        public NameValueCollection Headers { get; set; } = new NameValueCollection();
    }

    private sealed class FakeCallback : ICallback
    {
        public readonly ManualResetEventSlim Done = new ManualResetEventSlim();
        public bool? Continued;
        public void Continue() { Continued = true; Done.Set(); }
        public void Cancel() { Continued = false; Done.Set(); }
        public void Dispose() { }
    }

    private static (LocalResourceHandler, FakeCallback) Process(string path)
    {
        var handler = new LocalResourceHandler();
        var callback = new FakeCallback();
        Assert.Equal(CefReturnValue.ContinueAsync, handler.ProcessRequestAsync(new FakeRequest { Url = new Uri(path).AbsoluteUri }, callback));
        Assert.True(callback.Done.Wait(TimeSpan.FromSeconds(10)));
        return (handler, callback);
    }

    [Fact]
    public void ServesAnExistingFileAsHtml()
    {
        var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".html");
        File.WriteAllText(path, "<p>hi</p>");
        try
        {
            var (handler, callback) = Process(path);

            Assert.True(callback.Continued);
            Assert.Equal(200, handler.StatusCode);
            Assert.Equal("text/html", handler.MimeType);
            Assert.Equal(9, handler.ResponseLength);
            Assert.Equal("<p>hi</p>", new StreamReader(handler.Stream).ReadToEnd());
        }
        finally
        {
            File.Delete(path);
        }
    }

    [Fact]
    public void CancelsWhenTheFileIsMissing()
    {
        var (handler, callback) = Process(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".html"));

        Assert.False(callback.Continued);
        Assert.Null(handler.Stream);
    }
}

public class ChromeLifecycleTests
{
    [Fact]
    public void StartInitializesTheEngineOnce_AndShutDownStopsIt()
    {
        ChromeLifecycle.Start();
        ChromeLifecycle.Start();
        Assert.True(ChromeLifecycle.HasStarted);

        ChromeLifecycle.ShutDown();
        Assert.False(ChromeLifecycle.HasStarted);
        ChromeLifecycle.ShutDown();
    }
}

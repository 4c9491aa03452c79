using System.Drawing;
using System.Windows.Media.Imaging;
using CefSharp;
using CefSharp.DevTools.Page;
using CefSharp.OffScreen;
using ZalvaTro.UtilWpf;
using static Logging;

namespace ZalvaTro.PlayerViewChrome;

/// <summary>
/// ImageCapturer provides a single <c>Run</c> method which enables a caller to produce a screenshot for
/// a specified HTML document. Internally, it uses the Chromium out-of-screen API to manage a headless
/// web browser instance.
/// </summary>
public static class ImageCapturer
{
    private const string BeforeLoadStringDummyUrl = "about:blank";
    private const string LoadStringDummyUrl = "http://localhost/";

    private const int MagicalFrameRateThatSeemsToWork = 10;
    private const int MagicalDelayThatSeemsToWork = 100;

    /// <summary>
    /// <c>Run</c> produces an image by loading the HTML content specified in <paramref name="documentText" />
    /// into a headless Chromium browser instance and then producing an RGBA bitmap of the specified size.
    /// </summary>
    /// <param name="documentText">HTML content to be loaded and traversed by the headless browser.</param>
    /// <param name="width">Width of output image as well as of the headless browser's viewport size.</param>
    /// <param name="height">
    /// Height of output image as well as of the headless browser's viewport size.
    /// </param>
    /// <returns>
    /// A <see cref="BitmapSource" /> instance containing rendered output of the specified HTML content at the
    /// specified viewport size.
    /// </returns>
    public static async Task<BitmapSource?> RunAsync(string documentText, int width, int height)
    {
        // Cef initializes only on the first call, but every call marks ChromeLifecycle for
        // shutdown.
        ChromeLifecycle.Start();

        var browserSettings = new BrowserSettings(false)
        {
            WindowlessFrameRate = MagicalFrameRateThatSeemsToWork
        };

        // Automatic browser creation is off, so WhenBrowserInitialized has to call CreateBrowser.
        // Size sets both the viewport and the output bitmap size.
        var browser = new ChromiumWebBrowser(string.Empty, browserSettings, null, false, null, true)
        {
            Size = new Size(width, height)
        };

        try
        {
            // Completes only when a frame for LoadStringDummyUrl finishes loading; there is no
            // timeout here.
            await LoadStringAsync(browser, documentText);

            using var screenshotBitmap = await TryToGetScreenshot(browser);

            // Null when both capture attempts returned no data.
            return screenshotBitmap == null ? null : Presentation.GdiBitmapToWpf(screenshotBitmap);
        }
        finally
        {
            // The headless browser is disposed on every path, including a failed load or capture.
            browser?.Dispose();
        }
    }

    private static async Task<Bitmap?> TryToGetScreenshot(ChromiumWebBrowser browser)
    {
        // even this didn't really help: adding small delay before getting screenshot
        await Task.Delay(MagicalDelayThatSeemsToWork);

        // At most two attempts, each preceded by the delay, so a null result comes after roughly
        // 200ms.
        var screenShotByteArray = await browser.CaptureScreenshotAsync();
        if (screenShotByteArray == null)
        {
            Logger.Warn($"{nameof(ImageCapturer)}: failed to get screenshot on first attempt. Trying again in {MagicalDelayThatSeemsToWork}ms.");

            await Task.Delay(MagicalDelayThatSeemsToWork);
            screenShotByteArray = await browser.CaptureScreenshotAsync();

            if (screenShotByteArray == null)
            {
                Logger.Error($"{nameof(ImageCapturer)}: failed to get screenshot on second attempt. Giving up.");
            }
        }

        if (screenShotByteArray == null)
        {
            return null;
        }

        using var stream = new MemoryStream(screenShotByteArray);
        using var streamBitmap = new Bitmap(stream);
        // A GDI+ bitmap built from a stream needs that stream kept open, so it is copied; the copy
        // lets the stream and the first bitmap be disposed here.
        return new Bitmap(streamBitmap);
    }

    private static Task LoadStringAsync(ChromiumWebBrowser browser, string documentText)
    {
        // The handler is attached before anything loads, so the load end for the dummy URL cannot
        // be missed.
        var tcs = CreateFrameLoadedTaskCompletionSource(browser, urlToMatch: LoadStringDummyUrl);

        WhenBrowserInitialized(
            browser,
            () =>
            {
                // The about:blank load also raises FrameLoadEnd, but only LoadStringDummyUrl
                // completes the task.
                browser.Load(BeforeLoadStringDummyUrl);
                browser.LoadHtml(documentText, LoadStringDummyUrl);
            });

        return tcs.Task;
    }

    private static TaskCompletionSource<object?> CreateFrameLoadedTaskCompletionSource(IChromiumWebBrowserBase browser, string? urlToMatch)
    {
        var tcs = new TaskCompletionSource<object?>();

        browser.FrameLoadEnd += FrameLoadedHandler;
        return tcs;

        // Local methods [https://docs.microsoft.com/en-us/dotnet/csharp/language-reference/operators/lambdas-statement-lambdas]:
        void FrameLoadedHandler(object? o, FrameLoadEndEventArgs args)
        {
            // A null or empty urlToMatch completes on the first frame load of any URL. The match
            // ignores case.
            if (string.IsNullOrEmpty(urlToMatch) || urlToMatch.Equals(args.Url, StringComparison.OrdinalIgnoreCase))
            {
                // Patch a CefSharp behavior: assume they'll fix this at some point.
                // Disable scrollbars in the headless browser after the document has loaded.
                args.Browser.MainFrame.ExecuteJavaScriptAsync("document.body.style.overflow = 'hidden'", BeforeLoadStringDummyUrl);

                // Detaching and using TrySetResult keep later frame loads from completing the task
                // again.
                browser.FrameLoadEnd -= FrameLoadedHandler;
                tcs.TrySetResult(null);
            }
        }
    }

    private static void WhenBrowserInitialized(ChromiumWebBrowser browser, Action action)
    {
        // When the browser is already initialized, the action runs synchronously and CreateBrowser
        // is not called again.
        if (browser.IsBrowserInitialized)
        {
            action();
            return;
        }

        // Subscribing before CreateBrowser ensures the initialization event cannot fire
        // unobserved.
        browser.BrowserInitialized += BrowserInitialized;
        browser.CreateBrowser();

        // Local methods [https://docs.microsoft.com/en-us/dotnet/csharp/language-reference/operators/lambdas-statement-lambdas]:
        void BrowserInitialized(object? o, EventArgs eventArgs)
        {
            // Event handlers fire every time: only take action the first time the browser is reported as initialized.
            if (browser.IsBrowserInitialized)
            {
                browser.BrowserInitialized -= BrowserInitialized;
                action();
            }
        }
    }
}

using System.Drawing;
using System.Windows.Forms;

using ContentManager;
using ContentManager.DataModel;
using ContentManager.UI.ViewModels.Preview;
using ContentManager.Util;

using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;

using ZALVATRO.CmCpWebShared;

namespace ZALVATRO.WpfPlayerPreview
{
    /// <summary>
    /// Manages the preview container that holds the Edge browser control that's required to display the web content.
    /// </summary>
    internal class CpWebPlayerViewContainer : IPlayerViewContainer, IDisposable
    {
        private readonly bool _clearCacheUponStartup;
        private readonly CpWebPreviewController _controller;

        private readonly Panel _panel;
        private readonly WebView2 _browser;

        private readonly string _edgeDataPath;

        private bool _isActualSize;
        private decimal _zoom = 1m;
        private Task? _initTask;
        private bool _isDisposed;

        private const string PreviewHtmlFileName = "CPWEBPreview.html";

        #region Dispose

        /// <summary>
        /// Frees resources when this object is cleaned up by the garbage-collector.
        /// </summary>
        ~CpWebPlayerViewContainer()
        {
            Dispose(disposing: false);
        }

        /// <summary>
        /// Frees managed resources when the instance of this object is explicitly disposed.
        /// </summary>
        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
        
        /// <summary>
        /// Frees managed resources when the instance of this object is explicitly disposed.
        /// </summary>
        /// <param name="disposing"><see langword="true" /> if disposing, or <see langword="false" /> if not disposing.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Makes repeated Dispose calls harmless; the finalizer and an explicit Dispose can
            // both reach this point.
            if (_isDisposed)
            {
                return;
            }
            _isDisposed = true;

            if (disposing)
            {
                // Stop our browser first
                StopAndForget();

                // The panel and browser are managed controls, so they are touched only on the
                // explicit dispose path and never from the finalizer.
                _panel.Dispose();
                _browser.Dispose();
            }
        }

        #endregion

        /// <summary>
        /// Creates an instance of this object.
        /// </summary>
        /// <param name="panel">The container panel.</param>
        /// <param name="controller">The preview controller.</param>
        /// <param name="clearCacheUponStartup"><see langword="true" /> to clear Edge's browser cache upon startup, or
        /// <see langword="false" /> to retain it.</param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="controller"/> is <see langword="null" />.<br />- or -<br />
        /// <paramref name="panel"/> is <see langword="null" />.</exception>
        public CpWebPlayerViewContainer(Panel panel, CpWebPreviewController controller, bool clearCacheUponStartup)
        {
            _controller = controller ?? throw new ArgumentNullException(nameof(controller));
            _panel = panel ?? throw new ArgumentNullException(nameof(panel));
            _browser = new WebView2
            {
                Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                Margin = new Padding(0),
                Name = "_previewBrowser",
                Size = panel.ClientSize,
                TabIndex = 0
            };
            panel.Controls.Add(_browser);
            // Fixed per-user WebView2 data folder, so cache and local storage carry over between
            // previews unless the cache is cleared at startup.
            _edgeDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ZALVATRO", "EdgeCMD");
            _clearCacheUponStartup = clearCacheUponStartup;
        }

        /// <summary>
        /// Gets or sets whether the web control should display content at the same size as the sign or be sized to fit the control. Default is
        /// <see langword="false" />.
        /// </summary>
        public bool IsActualSize
        {
            get => _isActualSize;
            set
            {
                if (_isActualSize != value)
                {
                    _isActualSize = value;
                    OnIsActualSizeChanged();
                }
            }
        }

        /// <summary>
        /// Waits for browser setup, since the sign size comes from script in the loaded page.
        /// Requires Start to have run; otherwise _initTask is null.
        /// </summary>
        protected virtual async Task OnIsActualSizeChanged()
        {
            await _initTask!;

            if (IsActualSize)
            {
                string dimensionsJson = await _browser.ExecuteScriptAsync("getSignSize();");
                var dimensions = System.Text.Json.JsonSerializer.Deserialize<Dimensions>(dimensionsJson, _controller.SerializerOptions)!;
                int width = dimensions.Width;
                int height = dimensions.Height;
                // A zero width means the page has no sign size yet, so the current layout is left
                // as it is.
                if (width > 0)
                {
                    // Without top and bottom anchors the fixed size survives panel resizes. The
                    // browser is centred vertically only when it is shorter than the panel, for
                    // example (600 - 400) / 2 = 100 from the top.
                    _browser.Anchor = AnchorStyles.Left | AnchorStyles.Right;
                    _browser.ClientSize = new Size(width, height);
                    if (_browser.Size.Height < _panel.ClientSize.Height)
                    {
                        _browser.Top = (_panel.ClientSize.Height - _browser.Size.Height) / 2;
                    }
                }
            }
            else
            {
                // Back to fit-to-panel: fill the client area and anchor on all sides so it follows
                // resizes.
                _browser.ClientSize = _panel.ClientSize;
                _browser.Top = 0;
                _browser.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            }
        }

        /// <summary>
        /// Gets or sets the zoom-factor to scale output by.
        /// </summary>
        public decimal Zoom
        {
            get => _zoom;
            set
            {
                if (_zoom != value)
                {
                    _zoom = value;
                    OnZoomChanged();
                }
            }
        }

        /// <summary>
        /// Gets the details of the regions in the HTML that was sent.
        /// </summary>
        /// <returns>The regions.</returns>
        internal async Task<IEnumerable<IPreviewControllerRegionPlayer>> GetRegions()
        {
            await _initTask!;

            // ExecuteScriptAsync returns the script result as JSON, so it is deserialised straight
            // into region objects.
            string regionJson = await _browser.ExecuteScriptAsync("getCurrentRegions();");
            return System.Text.Json.JsonSerializer.Deserialize<List<CpWebRegion>>(regionJson, _controller.SerializerOptions)!;
        }

        /// <summary>
        /// Advances content in the specified preview region.
        /// </summary>
        /// <param name="controllerRegion">The preview controller region.</param>
        /// <param name="canWrap"><see langword="true" /> if previewing in a loop, or <see langword="false" /> if not.</param>
        internal async Task Advance(IPreviewControllerRegionPlayer controllerRegion, bool canWrap)
        {
            await _initTask!;

            // We will first log this attempted advance:
            Logging.Logger.Debug("Attempting to advance content" + (string.IsNullOrEmpty(controllerRegion.Name) ? string.Empty : $" in region \"{controllerRegion.Name}\"") + ".");

            // Now call our JavaScript method to advance:
            await _browser.ExecuteScriptAsync($"advance({System.Text.Json.JsonSerializer.Serialize(controllerRegion.Name)},{System.Text.Json.JsonSerializer.Serialize(canWrap)});");
        }

        /// <summary>
        /// Sends the specified barcode as an <c>LogicalReaderId</c> to the player web application.
        /// </summary>
        /// <param name="readerId">The logical reader ID.</param>
        internal async Task SendReaderId(string readerId)
        {
            await _initTask!;

            // JSON serialisation quotes and escapes the reader ID so that any text forms a valid
            // script argument.
            await _browser.ExecuteScriptAsync("sendReaderId(" + System.Text.Json.JsonSerializer.Serialize(readerId) + ");");
        }

        /// <summary>
        /// Sends the specified Cloud access token to the player web application.
        /// </summary>
        /// <param name="cloudAccessToken">The Cloud access token.</param>
        internal async Task SendAccessToken(string? cloudAccessToken)
        {
            await _initTask!;

            // A null token serialises to the JavaScript literal null.
            await _browser.ExecuteScriptAsync("sendAccessToken(" + System.Text.Json.JsonSerializer.Serialize(cloudAccessToken) + ");");
        }

        /// <summary>
        /// Applies the controller's zoom-factor to the browser.
        /// </summary>
        protected virtual async Task OnZoomChanged()
        {
            await _initTask!;

            // Reads the controller's zoom, not this container's own field.
            _browser.ZoomFactor = (double)_controller.Zoom;
        }

        /// <summary>
        /// Starts the specified Cloud model data on the CPWeb application in a webview.
        /// </summary>
        /// <param name="cpWebUrl">The URL of a running, upgraded and compatible CPWeb player application.</param>
        public void Start(string cpWebUrl)
        {
            #region Get our preview HTML template as a string

            // The template is an embedded resource named relative to this type's namespace. If it
            // is missing or blank, an exception is thrown below.
            Stream? stream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(GetType(), PreviewHtmlFileName);
            string html = string.Empty;
            if (stream != null)
            {
                using var reader = new StreamReader(stream);
                html = reader.ReadToEnd();
            }

            #endregion Get our preview HTML template as a string

            if (!string.IsNullOrWhiteSpace(html))
            {
                // First normalize our CPWEB URL if necessary
                int queryMarker = cpWebUrl.IndexOf('?');
                if (queryMarker >= 0)
                {
                    cpWebUrl = cpWebUrl.Substring(0, queryMarker);
                }

                // CPWeb URL:
                string cleanCpWebUrl = cpWebUrl + (cpWebUrl.EndsWith('/') ? string.Empty : '/') + "api/deployments";

                // Next replace various patterns in our preview HTML with real data:

                html = html.Replace("%CLEARCACHE%", _clearCacheUponStartup.ToString().ToLowerInvariant());
                html = html.Replace("%CPWEBURL%", cleanCpWebUrl);
                html = html.Replace("%CSRFTOKEN%", CpWebPreviewController.CsrfToken);

                string accessToken = _controller.AccessToken;
                // Values are HTML-encoded because they are substituted into HTML markup; a null
                // value becomes an empty string.
                html = html.Replace("%ACCESSTOKEN%", accessToken == null ? string.Empty : System.Web.HttpUtility.HtmlEncode(accessToken));
                string deviceId = _controller.CloudDeviceId;
                html = html.Replace("%DEVICEID%", deviceId == null ? string.Empty : System.Web.HttpUtility.HtmlEncode(deviceId));
                string companyId = _controller.CloudCompanyId;
                html = html.Replace("%COMPANYID%", companyId == null ? string.Empty : System.Web.HttpUtility.HtmlEncode(companyId));

                string logLevel = Logging.RootLevel.ToString().ToUpperInvariant();
                html = html.Replace("%LOGLEVEL%", System.Web.HttpUtility.HtmlEncode(logLevel));
                html = html.Replace("%DEPLOYMENTSTORAGE%", "InMemory");
                string playerClientName = _controller.Client;
                if (string.IsNullOrWhiteSpace(playerClientName))
                {
                    // If there is no client name, the company ID is used, and then "PREVIEW" if
                    // that is also null.
                    playerClientName = companyId ?? "PREVIEW";
                }
                html = html.Replace("%CLIENT%", System.Web.HttpUtility.HtmlEncode(playerClientName));
                html = html.Replace("%VERSION%", System.Web.HttpUtility.HtmlEncode(Security.ApplicationVersion));
                html = html.Replace("%LOCALTIME%", System.Web.HttpUtility.HtmlEncode(TimeSource.Current.Now.ToString("yyyy-MM-ddTHH:mm:ss")));
                // The whitelist is serialised as a JSON array, then HTML-encoded for embedding.
                html = html.Replace("%WHITELIST%", System.Web.HttpUtility.HtmlEncode(System.Text.Json.JsonSerializer.Serialize(_controller.CloudUrlWhitelist)));
                html = html.Replace("%BASEURL%", System.Web.HttpUtility.HtmlEncode(_controller.CloudBaseUrl));

                html = html.Replace("%DEPLOYMENT%", System.Web.HttpUtility.HtmlEncode(_controller.GetDeploymentData()));

                // The preview HTML is written to a file on the local disk, since the browser has difficulty reaching
                // newer JavaScript API features (including the fetch API) otherwise:
                string htmlFilePath = Path.Combine(_controller.PreviewDir, "Preview.html");
                // FileMode.Create overwrites the previous Preview.html on each start.
                using (var writer = new StreamWriter(htmlFilePath, append: false, encoding: System.Text.Encoding.UTF8))
                {
                    writer.Write(html);
                }

                // Browser setup runs in the background. Every script-calling member awaits this
                // task before touching the browser.
                _initTask = InitializeBrowserAsync(htmlFilePath);
            }
            else
            {
                throw new Exception("Unexpected problem generating HTML for Content Player for Web preview.");
            }
        }

        private async Task InitializeBrowserAsync(string htmlFilePath)
        {
            // Force autoplay in all circumstances (otherwise CPWeb will block played
            // any audio and video ads that contain audio tracks)
            var options = new CoreWebView2EnvironmentOptions("--autoplay-policy=no-user-gesture-required");
            // The environment uses the shared data folder above. The option lets media with audio
            // play without a user click.
            CoreWebView2Environment environment = await CoreWebView2Environment.CreateAsync(null, _edgeDataPath, options);

            // Setup failures are only logged, so the calls after the catch still run even if the
            // core failed to initialise.
            try
            {
                // Prewarm our browser before we interact with it:
                await _browser.EnsureCoreWebView2Async(environment);
                // Exposes the bridge to page script under this name. It must be registered before
                // the page loads so the page can call back.
                _browser.CoreWebView2.AddHostObjectToScript("Altadex", new CpWebPreviewObjectForScripting(_controller));

                if (_clearCacheUponStartup)
                {
                    // Clears the profile only when requested, before navigating to the preview
                    // page.
                    await _browser.CoreWebView2.Profile.ClearBrowsingDataAsync();
                }
            }
            catch (Exception ex)
            {
                Logging.Logger.Warn("Error initializing browser for Content Player for Web preview.", ex);
            }

            // Appends a product token to the default user agent, with spaces removed from the
            // product name.
            _browser.CoreWebView2.Settings.UserAgent = $"{_browser.CoreWebView2.Settings.UserAgent} {Paths.ProductName.Replace(" ", string.Empty)}/{"6.5.0.15584"}";
            _browser.Source = new Uri(htmlFilePath);
        }

        /// <summary>
        /// <see cref="StopAsync"/> but avoids the runtime error given if <see langword="await" /> is not used to wait
        /// for the function to complete.
        /// </summary>
        private async Task StopAndForget()
        {
            try
            {
                await StopAsync().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Logging.Logger.Error("Error stopping Content Player for Web preview.", ex);
            }
        }

        /// <summary>
        /// Stops the control by hiding its panel.
        /// </summary>
        public void Stop()
        {
            _panel.Hide();
        }

        /// <summary>
        /// The returned task is never started, so it never completes.
        /// </summary>
        private async Task StopAsync()
        {
            await new Task(() => {
                Stop();
            });
        }

        /// <summary>
        /// Abstraction of the standard 'Device.Update()' type function.
        /// Doesn't need to do or call anything in this case but still needs to exist.
        /// </summary>
        public void Update()
        {
        }

        /// <summary>
        /// Shape of the JSON returned by the page's getSignSize() call.
        /// </summary>
        private class Dimensions
        {
            /// <summary>
            /// Gets or sets the sign width.
            /// </summary>
            public int Width { get; set; }
            /// <summary>
            /// Gets or sets the sign height.
            /// </summary>
            public int Height { get; set; }
            public override string ToString() => Width + "x" + Height;
        }

        private class CpWebRegion : IPreviewControllerRegionPlayer
        {
            public string? Name { get; set; }
        }
    }
}

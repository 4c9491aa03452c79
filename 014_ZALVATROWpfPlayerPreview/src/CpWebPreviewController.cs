using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Forms.Integration;

using ContentManager.DataModel;
using ContentManager.DataModel.Security;
using ContentManager.UI.ViewModels.Preview;
using ContentManager.Util;

using ZalvaTro.Download.Context;

using ZALVATRO.CmCpWebShared;

using Panel = System.Windows.Forms.Panel;

namespace ZALVATRO.WpfPlayerPreview
{
    /// <summary>
    /// Implements the <see cref="IPreviewController"/> using Content Player for Web.
    /// </summary>
    internal class CpWebPreviewController : BasePreviewController
    {
        private CancellationTokenSource? _cancelTokenSource;
        private IDataLookupHelper? _dataHelper;
        private readonly ICpWebPreviewControllerProvider _provider;
        private CpWebPlayerViewContainer? _playerViewContainer;
        /// <summary>
        /// Case-insensitive matching lets camelCase JSON from the web player bind to the PascalCase
        /// properties.
        /// </summary>
        internal System.Text.Json.JsonSerializerOptions SerializerOptions { get; } = new() { PropertyNameCaseInsensitive = true };

        // This is the minimum version of Content Player for Web that we support for preview:
        private const int MinimumSupportedMajorVersion = 6;
        private const int MinimumSupportedMinorVersion = 5;

        private IPreviewStateController PreviewStateController { get; set; }

        public CpWebPreviewController(ICpWebPreviewControllerProvider provider, bool clearCacheUponStartup)
        {
            _provider = provider ?? throw new ArgumentNullException(nameof(provider));
            ClearCacheUponStartup = clearCacheUponStartup;
            OidcContext? oidcContext = OidcContext.Instance;
            if (oidcContext != null)
            {
                // The access token is pushed to the page every time it refreshes. The handler is
                // removed again in DisposeManaged.
                oidcContext.AccessTokenUpdated += OidcContext_AccessTokenUpdated;
                return;
            }

            // Guid.Parse throws if a company ID is present but not a GUID.
            if (!string.IsNullOrWhiteSpace(provider.CloudCompanyId) && Guid.Parse(provider.CloudCompanyId) != Guid.Empty)
            {
                Logging.Logger.Warn($"{nameof(CpWebPreviewController)}: OidcContext is null, but it's a Cloud database, so Cloud access token will be unavailable for preview.");
            }
        }

        public override bool IsInitialized { get; set; }

        /// <summary>
        /// <see langword="false" />.
        /// </summary>
        public override bool NeedsLabelsInitially => false;

        /// <summary>
        /// Starts playback.
        /// </summary>
        /// <remarks>Only valid if <see cref="IsInitialized"/> is <see langword="true" />.</remarks>
        public override void Start()
        {
            _playerViewContainer!.Start(_provider.CpWebUrl);
        }

        public override void UpdatePreviewPanel()
        {
        }

        /// <summary>
        /// Send the barcode input to the content player
        /// </summary>
        /// <param name="barcode"></param>
        public override async void SendBarcode(string barcode)
        {
            // async void: an exception here has no caller to receive it.
            await _playerViewContainer!.SendReaderId(barcode);
        }

        /// <summary>
        /// Shows the next stream. Valid only if <see cref="IPreviewController.RegionPlayers"/> returns regions.
        /// </summary>
        /// <param name="controllerRegion">The controller region to advance through.</param>
        /// <param name="canWrap"><see langword="true" /> if we can wrap around to the first stream in the playlist if we're at the last, or 
        /// <langword="false" /> if not.</param>
        /// <remarks>Only valid if <see cref="IsInitialized"/> is <see langword="true" />.</remarks>
        public override async Task Advance(IPreviewControllerRegionPlayer controllerRegion, bool canWrap)
        {
            await _playerViewContainer!.Advance(controllerRegion, canWrap);
        }

        /// <summary>
        /// Returns a collection of regions in this preview.
        /// </summary>
        /// <returns>The collection of regions.</returns>
        public override async Task<IEnumerable<IPreviewControllerRegionPlayer>> RegionPlayers()
        {
            return await _playerViewContainer!.GetRegions();
        }

        /// <inheritdoc />
        protected override void OnIsActualSizeChanged()
        {
            _playerViewContainer!.IsActualSize = IsActualSize;
        }

        #region Implementation

        internal void FatalError(string message)
        {
            _ = System.Windows.Forms.MessageBox.Show(message, "Error While Previewing",
                System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);

            PreviewStateController.StopPreview();
        }

        /// <summary>
        /// Reports an error to this object.
        /// </summary>
        /// <param name="message">The message to report.</param>
        internal void ReportError(string message)
        {
            OnErrorReported(FieldEventArgs.Create(message));
        }

        /// <summary>
        /// Event handlers must return void; exceptions here escape to the synchronisation context.
        /// </summary>
        private async void OidcContext_AccessTokenUpdated(object? sender, EventArgs e)
        {
            await SendAccessToken().ConfigureAwait(false);
        }

        private async Task SendAccessToken()
        {
            OidcContext? context = OidcContext.Instance;
            if (context == null)
            {
                Logging.Logger.Error($"{nameof(CpWebPreviewController)}.{nameof(SendAccessToken)}: OidcContext is null. Access token unavailable.");
                return;
            }

            CpWebPlayerViewContainer? container = _playerViewContainer;
            if (container == null)
            {
                return;
            }

            await container.SendAccessToken(context.AccessToken);
        }

        protected override void OnInitialize(object previewContainer, int previewControlPanelHeight, IPreviewStateController stateController,
            Playlist playlist, PlayerContext context, string cloudDeviceId, Guid persistentVarsId)
        {
            PreviewStateController = stateController;

            // Runs before the server check, so the preview folder exists even if initialisation
            // stops there.
            InitializePreviewDirectory(context);

            // On failure FatalError has already shown a message and stopped the preview, and
            // IsInitialized stays false.
            if (!IsPreviewServerAvailable())
            {
                // Already reported error to user.
                return;
            }

            _playerViewContainer = InitializeForms(previewContainer, previewControlPanelHeight, ClearCacheUponStartup);
            // The cache clear applies once, to this container only; later containers keep the
            // cache.
            ClearCacheUponStartup = false;
            CloudDeviceId = cloudDeviceId;

            base.OnInitialize(previewContainer, previewControlPanelHeight, stateController, playlist, context, cloudDeviceId, persistentVarsId);

            IsInitialized = true;
        }

        /// <summary>
        /// Checks, from settings, whether Content Player for Web is available as a preview server and complains
        /// using <see cref="FatalError"/> and returns <see langword="false"/> if it isn't.
        /// </summary>
        private bool IsPreviewServerAvailable()
        {
            if (string.IsNullOrWhiteSpace(_provider.CpWebUrl))
            {
                FatalError("Unable to preview using Content Player for Web. Please ensure that the settings contain a valid URL for the Content Player for Web application.");
                return false;
            }

            bool isSupported = false;
            try
            {
                // Cancels any version check still running from an earlier initialisation before
                // starting a new one.
                _cancelTokenSource?.Cancel();
                _cancelTokenSource = new CancellationTokenSource();
                // Blocks the calling thread until the HTTP call finishes; ConfigureAwait(false)
                // inside keeps this from waiting on the UI context.
                string? version = GetCpWebVersionAsync(_cancelTokenSource.Token).Result.Version;
                if (!string.IsNullOrWhiteSpace(version))
                {
                    // The version needs at least "major.minor." followed by something, for example
                    // "6.5.0". A version such as "6.5" has no second dot and counts as
                    // unsupported.
                    int firstPoint = version.IndexOf('.');
                    if (firstPoint > 0)
                    {
                        int nextPoint = version.IndexOf('.', firstPoint + 1);
                        if (nextPoint > (firstPoint + 1) && int.TryParse(version.AsSpan(0, firstPoint), out int majorVersion) &&
                            int.TryParse(version.AsSpan(firstPoint + 1, nextPoint - firstPoint - 1), out int minorVersion))
                        {
                            // Example: 6.4 fails, 6.5 passes, and 7.0 passes because of its major
                            // version.
                            isSupported = majorVersion > MinimumSupportedMajorVersion || (majorVersion == MinimumSupportedMajorVersion && minorVersion >= MinimumSupportedMinorVersion);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.Logger.Error("Unable to connect ot Content Player for Web for previewing.", ex);
                FatalError($"Unable to preview using Content Player for Web at  \"{_provider.CpWebUrl}\". Please check your network connection or the Content Player for Web URL.");
                return false;
            }

            if (!isSupported)
            {
                FatalError($"Unable to preview using Content Player for Web at  \"{_provider.CpWebUrl}\", " +
                    $"since it's too old. Please upgrade Content Player for Web to at least version {MinimumSupportedMajorVersion}.{MinimumSupportedMinorVersion}.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gets the version details from a CPWeb player web application.
        /// </summary>
        /// <param name="cancelToken">A cancellation token that can be used to cancel the asynchronous operation.</param>
        /// <returns>A task that represents the asynchronous operation.</returns>
        private async Task<WebApplicationVersion> GetCpWebVersionAsync(CancellationToken cancelToken)
        {
            // An already-cancelled token returns an empty version object, which then counts as
            // unsupported.
            if (cancelToken.IsCancellationRequested)
            {
                return new WebApplicationVersion();
            }

            string url = _provider.CpWebUrl;
            int queryDivider = url.IndexOf('?');
            if (queryDivider >= 0)
            {
                url = url.Substring(0, queryDivider);
            }

            // Build our version URL
            string versionUrl = url + (url.EndsWith('/') ? string.Empty : "/") + "api/about";
            var request = new System.Net.Http.HttpRequestMessage
            {
                RequestUri = new Uri(versionUrl),
                Method = System.Net.Http.HttpMethod.Get
            };
            // The status code is not checked; a non-JSON error body makes deserialisation throw,
            // which the caller reports as a connection failure.
            var response = await _provider.HttpClient.SendAsync(request, cancelToken).ConfigureAwait(false);
            string jsonReponse = await response.Content.ReadAsStringAsync(cancelToken).ConfigureAwait(false);
            return System.Text.Json.JsonSerializer.Deserialize<WebApplicationVersion>(jsonReponse, SerializerOptions)!;
        }

        protected override void Dispose(bool disposing)
        {
            // Dispose of unmanaged resources.
            if (disposing)
            {
                // Dispose of managed resources.
                DisposeManaged();
            }
        }

        protected override ValueTask DisposeAsyncCore()
        {
            DisposeManaged();

            return base.DisposeAsyncCore();
        }

        private void DisposeManaged()
        {
            // Stops the container before disposing it, then clears the field so a second dispose
            // does nothing.
            if (_playerViewContainer != null)
            {
                _playerViewContainer.Stop();
                _playerViewContainer.Dispose();
                _playerViewContainer = null;
            }

            if (_cancelTokenSource != null)
            {
                _cancelTokenSource.Dispose();
                _cancelTokenSource = null;
            }

            // Matches the subscription made in the constructor, so the context no longer holds a
            // reference to this controller.
            OidcContext? oidcContext = OidcContext.Instance;
            if (oidcContext != null)
            {
                oidcContext.AccessTokenUpdated -= OidcContext_AccessTokenUpdated;
            }
        }

        /// <summary>
        /// Initializes the forms components
        /// </summary>
        /// <param name="host">The form's host container.</param>
        /// <param name="previewControlPanelHeight"></param>
        /// <param name="clearCacheUponStartup"></param>
        /// <returns>The new editor instance.</returns>
        private CpWebPlayerViewContainer InitializeForms(object host, int previewControlPanelHeight, bool clearCacheUponStartup)
        {
            // WebView2 will not work in Windows Forms player as is, so need to nest it in a panel and nest the panel in WindowsFormsHost instead
            var panel = new Panel
            {
                Anchor = AnchorStyles.Top | AnchorStyles.Right | AnchorStyles.Bottom | AnchorStyles.Left,
                BackColor = System.Drawing.ColorTranslator.FromHtml("#778089"),
                Location = new System.Drawing.Point(0, previewControlPanelHeight),
                Margin = new Padding(0),
                Name = "_previewPanel",
                TabIndex = 0,
                AutoScroll = true
            };

            // Check if it's a WPF host
            if (host is DockPanel wpfHost)
            {
                // The WPF host's size is in device-independent units, truncated to ints. The
                // control-panel height is subtracted so the panel sits below it.
                panel.Size = new System.Drawing.Size((int)wpfHost.ActualWidth, (int)wpfHost.ActualHeight)
                    - new System.Drawing.Size(0, previewControlPanelHeight);
                // The WinForms panel has to be wrapped in a WindowsFormsHost before it can sit in
                // a WPF DockPanel.
                var elementHost = new WindowsFormsHost()
                {
                    Child = panel
                };
                wpfHost.Children.Add(elementHost);
            }
            else
            {
                // See if it's a Windows Forms host
                if (host is Panel windowsFormHost)
                {
                    panel.Size = windowsFormHost.ClientSize - new System.Drawing.Size(0, previewControlPanelHeight);
                    windowsFormHost.Controls.Add(panel);
                }
                else
                {
                    // Only a WPF DockPanel or a WinForms Panel can host the preview.
                    throw new ArgumentException($"Unsupported parameter {nameof(host)} of type {host.GetType()}.");
                }
            }

            var playerviewContainer = new CpWebPlayerViewContainer(panel, this, clearCacheUponStartup);

            return playerviewContainer;
        }

        private void InitializePreviewDirectory(PlayerContext context)
        {
            IO.EnsureDirectoryExists(_provider.PreviewDir);

            _dataHelper = context.DataHelper;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets the security token used by the player web application to protect against CSRF attacks.
        /// </summary>
        internal static string CsrfToken => Security.GetCsrfToken();

        /// <summary>
        /// Gets the Cloud access token, or <see langword="null" /> if the player is RDBMS-based.
        /// </summary>
        internal string? AccessToken => _provider.AccessToken;

        /// <summary>
        /// Gets the player platform name.
        /// </summary>
        internal string? Client => _provider.Client;

        /// <summary>
        /// Gets the Cloud device ID, or <see langword="null" /> of the player is RDBMS-based.
        /// </summary>
        internal string? CloudDeviceId { get; private set; }

        /// <summary>
        /// Gets the Cloud company ID, or <see langword="null" /> if the player is RDBMS-based.
        /// </summary>
        internal string? CloudCompanyId => _provider.CloudCompanyId;

        /// <summary>
        /// Gets the directory where the content player for web preview is saved.
        /// </summary>
        internal string PreviewDir => _provider.PreviewDir;

        /// <summary>
        /// Gets the base URL the player web application should use to send and receive data from the Cloud server.
        /// </summary>
        internal string CloudBaseUrl => _provider.CloudBaseUrl;

        /// <summary>
        /// Gets the whitelist of Cloud URLs that the player web application should consider safe.
        /// </summary>
        internal List<string> CloudUrlWhitelist
        {
            get
            {
                // Returns a new copy each time, so callers cannot change the provider's list.
                var hosts = new List<string>();
                hosts.AddRange(_provider.CloudHosts);
                return hosts;
            }
        }

        /// <summary>
        /// Gets the deployment data serialized as XML.
        /// </summary>
        /// <returns>The deployment data XML.</returns>
        internal string GetDeploymentData()
        {
            // Assumes the context's data helper is a DeploymentData; any other type fails the
            // cast.
            return new XmlSerializer<DeploymentData>().ToString((DeploymentData)_dataHelper!);
        }

        /// <summary>
        /// Gets or sets whether to clear cache and local storage upon startup. Subsequently set to <see langword="false" /> once
        /// the preview has been initialized.
        /// </summary>
        internal bool ClearCacheUponStartup { get; set; }

        #endregion
    }
}

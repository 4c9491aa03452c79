/*
 * Drives an HSP-based preview: it prepares the HSP data directory, embeds the HSP process in a
 * WinForms panel and talks to it over named pipes through HspContainerService. The host pipe name
 * is random per controller and is handed to HSP at Start so HSP can call back. When HSP reports
 * its initialization, the controller pushes the access token and cloud labels, and afterwards it
 * forwards token, cloud label and time changes as they happen. Region players and content
 * advancing are answered by requests to HSP. OnInitialize must run before Start, and disposal
 * unsubscribes handlers, asks HSP to exit and then tears down the service and the view.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows.Forms;
using ContentManager.DataModel;
using ContentManager.DataModel.Security;
using ContentManager.UI.ViewModels.Preview;
using ContentManager.Util;
using ZalvaTro.Download.Context;

namespace ZALVATRO.WpfPlayerPreview.Hsp;

internal class HspPreviewController : BasePreviewController
{
    private HspPlayerViewContainer _playerViewContainer;
    private readonly string _hspExePath;
    /// <summary>
    /// Path.GetRandomFileName gives a random short name, so each controller listens on its own pipe
    /// and two previews do not collide.
    /// </summary>
    private readonly string _hostPipeName = $"CXBServer{Path.GetRandomFileName()}";
    private readonly IHspPreviewControllerProvider _provider;
    private readonly HspContainerService _hspContainerService;
    /// <summary>
    /// Set in OnInitialize and null before then, which SendCloudLabels checks for.
    /// </summary>
    private PlayerContext _playerContext;

    public override bool IsInitialized { get; set; }
    public override bool NeedsLabelsInitially => true;

    public HspPreviewController(string hspExePath, IHspPreviewControllerProvider provider)
    {
        ArgumentException.ThrowIfNullOrEmpty(hspExePath, nameof(hspExePath));

        _hspExePath = hspExePath;
        _provider = provider ?? throw new ArgumentNullException(nameof(provider));
        _hspContainerService = new(_hostPipeName);
        // Subscribed in the constructor, before the listener starts in OnInitialize, so the Init
        // request from HSP finds a handler.
        _hspContainerService.RequestReceived += HspContainerService_RequestReceived;

        OidcContext oidcContext = OidcContext.Instance;
        if (oidcContext is not null)
        {
            // Token refreshes can arrive before HSP has initialized; SendAccessToken then gets
            // InvalidOperationException from the service and reports it as an error.
            oidcContext.AccessTokenUpdated += OidcContext_AccessTokenUpdated;
        }
        else
        {
            Logging.Logger.Error($"{nameof(HspPreviewController)}: OidcContext is null. Access token unavailable.");
        }
    }

    protected override void OnInitialize(object previewContainer, int previewControlPanelHeight,
        IPreviewStateController stateController, Playlist playlist,
        PlayerContext context, string cloudDeviceId, Guid persistentVarsId)
    {
        // Writes the data directory first, so it is complete before Start launches HSP against it.
        InitializePreviewDirectory(context, persistentVarsId);

        if (previewContainer is Panel panelContainer)
        {
            _playerViewContainer = InitializeForms(panelContainer, previewControlPanelHeight);
        }
        else
        {
            throw new ArgumentException(
                $"{nameof(previewContainer)} must be of type {typeof(Panel).FullName}.",
                nameof(previewContainer));
        }

        // Starts listening on the host pipe so HSP can connect once Start launches it.
        _hspContainerService.Initialize();
        _playerContext = context;
        base.OnInitialize(previewContainer, previewControlPanelHeight, stateController, playlist, context,
            cloudDeviceId, persistentVarsId);
        IsInitialized = true;
    }

    private void InitializePreviewDirectory(IPlayerContext context, Guid persistentVarsId)
    {
        IO.EnsureDirectoryExists(_provider.HspDataDir);

        // Copy new deployment data to HSP data directory. HSP will use this to initialize persistent variable context,
        // pool locations, etc.
        XmlSerializer<DeploymentData> deploymentSerializer = new();
        deploymentSerializer.ToFile((DeploymentData)context.DataHelper, Path.Combine(_provider.HspDataDir, "NewDeployment.xml"));

        // SystemConfig.xml specifies cloud information to the cloud download client. Read the values from the
        // existing file if it exists and write our version to the data directory. Note that we are modifying
        // theis here because HSP does not use CMS, and HSP copies this configuration file to its data directory
        // when it starts, unless it already exists there.
        WriteSystemConfig();
        
        WriteHostSettings(persistentVarsId);
    }
    
    private void WriteSystemConfig()
    {
        string destinationPath = Path.Combine(_provider.HspDataDir, "SystemConfig.xml");

        // The constructor reads any existing SystemConfig.xml before File.CreateText below
        // truncates it; swapping the two steps would parse an empty file and fall back to the
        // embedded default, losing the existing settings.
        HspSystemConfig config = new HspSystemConfig(destinationPath)
        {
            CloudBaseUrl = _provider.CloudBaseUrl,
            CloudHosts = _provider.CloudHosts
        };
        
        using TextWriter stream = File.CreateText(destinationPath);
        config.Save(stream);
    }

    private void WriteHostSettings(Guid persistentVarsId)
    {
        string path = Path.Combine(_provider.HspDataDir, "PreviewHostSettings.json");
        using Stream jsonStream = File.Create(path);

        // Overwrites PreviewHostSettings.json with the persistent variable id, the path of
        // persistent_variables.xml in the CXB cache directory and the current serialized time.
        JsonSerializer.Serialize(jsonStream, new
        {
            persistentVarsId,
            persistentVarsPath = Path.Combine(_provider.CxbCacheDir, "persistent_variables.xml"),
            ticks = TimeSource.Current.Serialize(),
        });
    }

    /// <summary>
    /// Adds a panel that fills the container below the preview control bar. With an 800x600 client
    /// area and a 40-pixel bar, it is placed at (0,40) with size 800x560, and its four anchors keep
    /// it stretched on resize.
    /// </summary>
    private static HspPlayerViewContainer InitializeForms(Control previewContainer, int previewControlPanelHeight)
    {
        Panel previewPanel = new();
        previewPanel.Anchor =
            AnchorStyles.Top |
            AnchorStyles.Left |
            AnchorStyles.Right |
            AnchorStyles.Bottom;
        previewPanel.BackColor = System.Drawing.ColorTranslator.FromHtml("#778089");
        previewPanel.Location = new Point(0, previewControlPanelHeight);
        previewPanel.Margin = new Padding(0);
        previewPanel.Name = "_previewPanel";
        previewPanel.Size = previewContainer.ClientSize
                            - new Size(0, previewControlPanelHeight);
        previewPanel.TabIndex = 0;
        
        previewContainer.Controls.Add(previewPanel);
        return new HspPlayerViewContainer(previewPanel);
    }

    /// <summary>
    /// An error from HSP is forwarded as an error report. An initialization triggers the first
    /// token and cloud label push, now that the HSP pipe name is known.
    /// </summary>
    private async void HspContainerService_RequestReceived(object sender, HspContainerRequest request)
    {
        if (request is HspError error)
        {
            OnErrorReported(FieldEventArgs.Create(error.Message));
        }
        else if (request is HspInitialization)
        {
            await SendAccessToken().ConfigureAwait(false);

            await SendCloudLabels().ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Asks HSP for its play info and wraps each region name; a null or empty name makes
    /// HspPreviewControllerRegionPlayer throw.
    /// </summary>
    public override async Task<IEnumerable<IPreviewControllerRegionPlayer>> RegionPlayers()
    {
        return (await GetPlayInfo().ConfigureAwait(false)).Regions
            .Select(regionName => new HspPreviewControllerRegionPlayer(regionName))
            .ToList();
    }
    
    private async Task<GetPlayInfoResponse> GetPlayInfo()
    {
        return await _hspContainerService.RequestPlayInfo().ConfigureAwait(false);
    }

    /// <summary>
    /// canWrap is not sent; HSP receives only the region name.
    /// </summary>
    public override async Task Advance(IPreviewControllerRegionPlayer controllerRegion, bool canWrap)
    {
        await _hspContainerService.RequestAdvanceContent(controllerRegion.Name).ConfigureAwait(false);
    }

    private async void OidcContext_AccessTokenUpdated(object sender, EventArgs e)
    {
        await SendAccessToken().ConfigureAwait(false);
    }
    
    /// <summary>
    /// Failures are split: a reply with Success false is only logged, while exceptions, including
    /// the one thrown before HSP initializes, become error reports.
    /// </summary>
    private async Task SendAccessToken()
    {
        OidcContext oidcContext = OidcContext.Instance;
        if (oidcContext is null)
        {
            Logging.Logger.Error($"{nameof(HspPreviewController)}.{nameof(SendAccessToken)}: "
                + $"OidcContext is null. Access token unavailable.");
            return;
        }
        
        try
        {
            HspResponse response
                = await _hspContainerService.RequestTokenUpdate(oidcContext.AccessToken).ConfigureAwait(false);
            if (!response.Success)
            {
                Logging.Logger.Error($"{nameof(HspPreviewController)}: {nameof(_hspContainerService.RequestTokenUpdate)} failed: {response.Message}");    
            }
        }
        catch (Exception e)
        {
            OnErrorReported(FieldEventArgs.Create($"Error updating access token: {e.Message}"));
        }
    }
    
    private async void PlayerContext_CloudLabelsChanged(object sender, EventArgs e)
    {
        await SendCloudLabels().ConfigureAwait(false);
    }

    /// <summary>
    /// Sends the whole current label dictionary rather than only changes, so each push brings HSP
    /// fully up to date.
    /// </summary>
    private async Task SendCloudLabels()
    {
        if (_playerContext is null)
        {
            Logging.Logger.Error($"{nameof(HspPreviewController)}.{nameof(SendCloudLabels)}: "
                + $"_playerContext is null. Cloud labels unavailable.");
            return;
        }
        
        try
        {
            HspResponse response
                = await _hspContainerService.RequestCloudLabelUpdate(_playerContext.CloudLabels).ConfigureAwait(false);
            if (!response.Success)
            {
                Logging.Logger.Error($"{nameof(HspPreviewController)}: {nameof(_hspContainerService.RequestCloudLabelUpdate)} failed: {response.Message}");    
            }
        }
        catch (Exception e)
        {
            OnErrorReported(FieldEventArgs.Create($"Error sending cloud labels: {e.Message}"));
        }
    }

    private async void TimeSource_Changed(object sender, EventArgs e)
    {
        await SendTimeSource().ConfigureAwait(false);
    }

    private async Task SendTimeSource()
    {
        try
        {
            HspResponse response
                = await _hspContainerService.RequestTimeSourceUpdate(TimeSource.Current).ConfigureAwait(false);
            if (!response.Success)
            {
                Logging.Logger.Error($"{nameof(HspPreviewController)}: {nameof(_hspContainerService.RequestTimeSourceUpdate)} failed: {response.Message}");
            }
        }
        catch (Exception e)
        {
            OnErrorReported(FieldEventArgs.Create($"Error updating Effective Local Time: "
                + $"{e.Message}"));
        }
    }

    public override void UpdatePreviewPanel()
    {
    }

    /// <summary>
    /// Needs OnInitialize first, since it uses _playerViewContainer and _playerContext; label and
    /// time subscriptions begin only here, once HSP is launched.
    /// </summary>
    public override void Start()
    {
        _playerViewContainer.Start(_hspExePath, _provider.HspDataDir, _hostPipeName, _provider.CxbCacheDir);
        _playerContext.CloudLabelsChanged += PlayerContext_CloudLabelsChanged;
        TimeSource.Current.Changed += TimeSource_Changed;
    }

    public override void SendBarcode(string barcode)
    {
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            DisposeManaged();
        }

        base.Dispose(disposing);
    }

    protected override async ValueTask DisposeAsyncCore()
    {
        await DisposeManaged().ConfigureAwait(false);
        await base.DisposeAsyncCore().ConfigureAwait(false);
    }

    /// <summary>
    /// Unsubscribes first so no handler sends new requests during teardown, then asks HSP to exit
    /// while the service and pipe still exist. Exit failures are only logged, and the service is
    /// disposed afterwards.
    /// </summary>
    private async Task DisposeManaged()
    {
        TimeSource.Current.Changed -= TimeSource_Changed;

        if (_playerContext is not null)
        {
            _playerContext.CloudLabelsChanged -= PlayerContext_CloudLabelsChanged;
        }
        
        OidcContext oidcContext = OidcContext.Instance;
        if (oidcContext is not null)
        {
            oidcContext.AccessTokenUpdated -= OidcContext_AccessTokenUpdated;
        }
        
        _hspContainerService.RequestReceived -= HspContainerService_RequestReceived;
        
        try
        {
            HspResponse response
                = await _hspContainerService.RequestExit().ConfigureAwait(false);
            if (!response.Success)
            {
                Logging.Logger.Error($"{nameof(HspPreviewController)}: {nameof(_hspContainerService.RequestExit)} failed: {response.Message}");
            }
        }
        catch (Exception e)
        {
            Logging.Logger.Info($"Error stopping HSP preview.", e);
        }
        
        _hspContainerService.Dispose();

        // Disposing the view container stops the embedded process and disposes the panel; nulling
        // the field makes a repeat disposal skip it.
        if (_playerViewContainer is not null)
        {
            await _playerViewContainer.DisposeAsync();
            _playerViewContainer = null;
        }
    }
}

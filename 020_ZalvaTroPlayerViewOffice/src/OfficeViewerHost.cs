/*
 * Hosts an Office document viewer control for a player and reports when the player's document has
 * opened and when the viewer window activates. Start creates the control on first use, or
 * re-attaches its event handlers, then queues the document open through the player's BeginInvoke.
 * The DocumentOpened and WindowActivate handlers turn the control's events into this host's
 * DocumentOpened and Activated events. Stop detaches the handlers and closes the document, and
 * Dispose releases the control. The visibility and bounds properties decide whether the control
 * sits at PluginBounds or is parked off-screen.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using static Logging;
using ZalvaTro.PlayerViewCommon;
using Signage.Contents;
using Signage.Office;

namespace ZalvaTro.PlayerViewOffice;

public class OfficeViewerHost : PluginHost
{
    // -- services

    private readonly MicrosoftOfficePlayer _player;

    // -- fields

    protected AxEDOfficeLib.AxEDOffice _plugin;

    /// <summary>
    /// Set just before Open and cleared by the first DocumentOpened that follows, so only one
    /// opened event per Open call is forwarded.
    /// </summary>
    private bool _waitingForDocumentOpen;

    /// <summary>
    /// When false, the control keeps its size but sits at negative coordinates equal to that size.
    /// </summary>
    private bool _isOfficeViewerVisible;
    private bool _isDisposed;
    /// <summary>
    /// Stays empty until a caller sets PluginBounds, and while it is empty CheckOfficeViewerBounds
    /// moves nothing.
    /// </summary>
    private Rectangle _pluginBounds = Rectangle.Empty;

    public OfficeViewerHost(MicrosoftOfficePlayer player)
    {
        this._player = player ?? throw new ArgumentNullException("player");
    }

    // -- public properties

    public Control Plugin
    {
        get { return this._plugin; }
    }

    public bool IsOfficeViewerVisible
    {
        get { return this._isOfficeViewerVisible; }
        set
        {
            this._isOfficeViewerVisible = value;
            this.CheckOfficeViewerBounds();
        }
    }

    public Rectangle PluginBounds
    {
        get { return this._pluginBounds; }
        set
        {
            this._pluginBounds = value;
            this.CheckOfficeViewerBounds();
        }
    }

    // -- private functions

    private void CheckOfficeViewerBounds()
    {
        if (this._isDisposed)
            return;
        // For example, hidden with bounds (10, 20, 800, 600) gives size 800x600 at (-800, -600),
        // so the control ends exactly at the parent's top-left corner, out of view.
        if (this._plugin != null)
            if (this._isOfficeViewerVisible)
            {
                // Empty bounds while visible leave the control wherever it already is.
                if (!this._pluginBounds.IsEmpty)
                    this._plugin.Bounds = this._pluginBounds;
            }
            else
            {
                Size size = this._pluginBounds.Size;
                if (!size.IsEmpty)
                {
                    this._plugin.Size = size;
                    this._plugin.Location = new Point(-size.Width, -size.Height);
                }
            }
    }

    // -- public functions

    public void Start(StartingEventArgs e)
    {
        // If creating the control throws, the operation is cancelled and no open is queued.
        if (this._plugin == null)
            try
            {
                this.CreatePlugin();
            }
            catch (Exception ex)
            {
                e.Operation.Cancel("Unable to initialize Office Viewer.", ex);
                return;
            }
        else
        {
            // Handlers detached by Stop are attached again, without doubling them.
            this._plugin.DocumentOpened -= OfficeViewer_OnDocumentOpened;
            this._plugin.WindowActivate -= OfficeViewer_OnWindowActivate;
            this._plugin.DocumentOpened += OfficeViewer_OnDocumentOpened;
            this._plugin.WindowActivate += OfficeViewer_OnWindowActivate;
        }

        // The open runs later through the player's BeginInvoke, called from a background task, so
        // Start returns before the document is opened.
        System.Threading.Tasks.Task.Factory.StartNew(() => { this._player.BeginInvoke(new Action(OpenOfficeViewer)); });
    }

    public virtual void Stop()
    {
        if (this._isDisposed || this._plugin == null)
            return;

        // Handlers come off first so events raised after stopping are not handled here; Start
        // attaches them again.
        this._plugin.DocumentOpened -= OfficeViewer_OnDocumentOpened;
        this._plugin.WindowActivate -= OfficeViewer_OnWindowActivate;

        try
        {
            this._plugin.CloseDoc(false);
        }
        catch (Exception ex)
        {
            // A failed close is logged and swallowed so Stop does not throw.
            Logger.Warn("Error closing OfficeViewer. Ignoring.", ex);
        }
    }

    public virtual Image Snapshot()
    {
        return null;
    }

    // -- private functions

    private void CreatePlugin()
    {
        if (this._plugin != null)
            return;

        this._plugin = new AxEDOfficeLib.AxEDOffice();
        // Properties are set between BeginInit and EndInit, with the base hooks called just inside
        // each end.
        this._plugin.BeginInit();
        OnAfterBeginInit(EventArgs.Empty);

        this._plugin.Anchor = AnchorStyles.Top | AnchorStyles.Left;
        this._plugin.Dock = DockStyle.None;
        this._plugin.Enabled = true;
        this._plugin.Name = "_officeViewer";
        this._plugin.Size = new System.Drawing.Size(790, 589);
        // The control starts parked off-screen at the negative of its own size.
        this._plugin.Location = new Point(-this._plugin.Width, -this._plugin.Height);
        this._plugin.Visible = true;
        // PluginBounds is still empty here, so the setter's check changes nothing and the
        // off-screen position stays.
        this.IsOfficeViewerVisible = false;

        this._plugin.DocumentOpened += OfficeViewer_OnDocumentOpened;
        this._plugin.WindowActivate += OfficeViewer_OnWindowActivate;

        OnBeforeEndInit(EventArgs.Empty);
        this._plugin.EndInit();

        this._plugin.BorderStyle = 0;
        this._plugin.ShowMenubar(false);
        this._plugin.ShowRibbonTitlebar(false);
        this._plugin.Toolbars = false;

        this._plugin.LicenseName = "YOUR_LICENSE_NAME";
        this._plugin.LicenseCode = "YOUR_LICENSE_CODE";
    }

    private void OpenOfficeViewer()
    {
        if (this._isDisposed || this._plugin == null)
            return;

        // Open the document.
        this._waitingForDocumentOpen = true;
        // The flag is already set, so a DocumentOpened raised during Open itself is still
        // forwarded.
        try
        {
            this._plugin.Open(this._player.DocumentPath);
        }
        catch (Exception ex)
        {
            // Unable to open the document. Report an error and stop trying.
            this._player.InvokeUnableToPlay(ex);
        }
    }

    private void OfficeViewer_OnDocumentOpened(object sender, EventArgs e)
    {
        if (this._isDisposed)
            return;

        // Opened events with no pending Open, such as a repeat for the same document, are dropped.
        if (!this._waitingForDocumentOpen)
            return;
        this._waitingForDocumentOpen = false;

        this.OnDocumentOpened(new DocumentEventArgs(this._plugin.ActiveDocument(), this._plugin.GetDocumentFullName()));
    }

    // -- public events

    public event EventHandler<DocumentEventArgs> DocumentOpened;

    protected virtual void OnDocumentOpened(DocumentEventArgs e)
    {
        this.DocumentOpened?.Invoke(this, e);
    }

    private void OfficeViewer_OnWindowActivate(object sender, EventArgs e)
    {
        if (this._isDisposed)
            return;

        // Set before raising Activated so handlers already see true; nothing here clears it.
        this.IsActivated = true;
        this.OnActivated(EventArgs.Empty);
    }

    public bool IsActivated { get; private set; }

    public event EventHandler Activated;

    protected virtual void OnActivated(EventArgs e)
    {
        this.Activated?.Invoke(this, e);
    }

    public class DocumentEventArgs : EventArgs
    {
        public DocumentEventArgs(object document, string path)
        {
            this.Document = document;
            this.Path = path;
        }

        /// <summary>
        /// Holds the control's active document as an untyped object.
        /// </summary>
        public object Document;
        public string Path;
    }

    protected override void Dispose(bool disposing)
    {
        if (this._isDisposed)
            return;

        var plugin = this._plugin;
        // The field is cleared before disposing, so methods that check it for null return early if
        // called during disposal; a failing Dispose is only logged.
        this._plugin = null;
        if (plugin != null)
            try
            {
                plugin.Dispose();
            }
            catch (Exception ex)
            {
                Logger.Warn("Error disposing OfficeViewer. Ignoring.", ex);
            }

        // Once set, the handlers, the bounds check, Stop and the open all return at once.
        _isDisposed = true;
        base.Dispose(disposing);
    }
}

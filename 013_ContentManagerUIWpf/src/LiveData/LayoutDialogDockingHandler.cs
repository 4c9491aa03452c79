/*
 * Moves two panels of a layout editor window between docked grid columns and floating owned
 * windows, and can also hide both panels at once. Key gestures on the owner and on each floating
 * window, and ChangePanelDockingMessage traffic received on the docking target's messenger id, all
 * lead to ShowAll, ShowLeft or ShowRight. Each change is announced on the docking source's id.
 * When a floating window closes, its handler re-docks the panel and records the window's bounds,
 * which ReadSettings and WriteSettings carry to and from user settings. Cleanup drops the strong
 * messenger registration and closes any floating window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using ContentManager.UI.Shared.Settings;
using ContentManager.UI.ViewModels.LiveData;
using ContentManager.UI.ViewModels.LiveData.Messages;
using ContentManager.UI.Wpf.PropertyPanel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using ZalvaTro.Base;

namespace ContentManager.UI.Wpf.LiveData;

internal class LayoutDialogDockingHandler
{
    /// <summary>
    /// Width given to a floating panel window and its cap: the docked column width plus room for a
    /// vertical scroll bar.
    /// </summary>
    public static readonly double PanelWidth = PropertyPanel.PropertyPanel.PropertyPanelWidthAndScroll + SystemParameters.VerticalScrollBarWidth;

    private readonly DockingWindow      _owningWindow;
    private readonly Grid               _mainGrid;
    private readonly DockingCanvas      _canvas;
    private readonly UIElement          _propertyPanel;
                     /// <summary>
                     /// Null while the property panel is docked; set only while that panel floats
                     /// in its own window.
                     /// </summary>
                     Window?             _propertyWindow;
    private readonly UIElement          _sidebar;
                     /// <summary>
                     /// Null while the sidebar is docked; set only while it floats.
                     /// </summary>
                     Window?             _sidebarWindow;
    private readonly ViewMenuButtonViewModel _dockingSource;
    
    /// <summary>
    /// Last known bounds of each floating window; Rect.Empty means none is recorded, so a new
    /// window is placed against the canvas instead.
    /// </summary>
    private Rect _propertyWindowRect = Rect.Empty;
    private Rect _sidebarWindowRect = Rect.Empty;

    /// <summary>
    /// True while both panels are hidden together by ShowAll.
    /// </summary>
    private bool    _allDetached;
    /// <summary>
    /// Set while ShowAll closes the floating windows, so their Closed handlers put the panels back
    /// in the grid but leave the columns at zero width.
    /// </summary>
    private bool    _preventDockOnClose;

    /// <summary>
    /// Win32 window style index and the maximize and minimize box style bits, used by
    /// Window_SourceInitialized to remove those buttons.
    /// </summary>
    private const int   GwlStyle        = -16;
    private const int   WsMaximizeBox   = 65536;   // max
    private const int   WsMinimizeBox   = 131072;  // min

    [System.Runtime.InteropServices.DllImport("user32.dll")]
    static extern int GetWindowLong(IntPtr hWnd, int nIndex);

    [System.Runtime.InteropServices.DllImport("user32.dll")]
    static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

    public LayoutDialogDockingHandler(DockingWindow owningWindow, Grid mainGrid, DockingCanvas canvas,
                                      UIElement propertyPanel, UIElement sidebar,
                                      LayoutSettings dockingTarget, ViewMenuButtonViewModel dockingSource)
    {
        _owningWindow = owningWindow ?? throw new ArgumentNullException(nameof(owningWindow));
        _mainGrid = mainGrid ?? throw new ArgumentNullException(nameof(mainGrid));
        _canvas = canvas ?? throw new ArgumentNullException(nameof(canvas));
        _propertyPanel = propertyPanel ?? throw new ArgumentNullException(nameof(propertyPanel));
        _sidebar = sidebar ?? throw new ArgumentNullException(nameof(sidebar));
        _dockingSource = dockingSource ?? throw new ArgumentNullException(nameof(dockingSource));

        // The strong-reference messenger keeps this handler alive until Cleanup unregisters it.
        // Requests arrive on the target id, while notifications go out on the source id.
        Messenger.Register<LayoutDialogDockingHandler, ChangePanelDockingMessage, Guid>(
            this, dockingTarget.MessengerId, (r, m) => r.HandleChangePanelDockingMessage(m));

        ShowAllCommand = new RelayCommand(ShowAllFromKey);
        ShowRightCommand = new RelayCommand(ShowRight);
        ShowLeftCommand = new RelayCommand(ShowLeft);

        SetBindings(owningWindow);

        // Both panel columns start docked at the standard panel width.
        ResetColumnWidth(first: true);
        ResetColumnWidth(first: false);
    }

    public void ReadSettings(LayoutUserSettings? settings)
    {
        if (settings is null) return;

        // Left maps to the sidebar and Right to the property panel; stored bounds with a
        // non-positive size become Rect.Empty.
        _sidebarWindowRect = Convert(settings.LeftPanelBounds);
        _propertyWindowRect = Convert(settings.RightPanelBounds);
    }

    public void WriteSettings(LayoutUserSettings settings)
    {
        if (settings is null) throw new ArgumentNullException(nameof(settings));

        // Bounds are captured only when a floating window closes, so a panel that is still
        // floating contributes the bounds from its last close.
        settings.LeftPanelBounds = Convert(_sidebarWindowRect);
        settings.RightPanelBounds = Convert(_propertyWindowRect);
    }

    public void Cleanup()
    {
        Messenger.UnregisterAll(this);
        // Closing the windows runs their Closed handlers, which re-dock the panels and record
        // their bounds; if the owner reports IsClosing, the handlers send no message.
        _sidebarWindow?.Close();
        _propertyWindow?.Close();
    }
        
    private static StrongReferenceMessenger Messenger => StrongReferenceMessenger.Default;

    #region Commands
    private ICommand ShowAllCommand { get; }
    /// <summary>
    /// Keyboard entry point: it ends text editing on the canvas and flips the hidden state before
    /// applying it.
    /// </summary>
    private void ShowAllFromKey() { _canvas.IsEditingText = false; _allDetached = !_allDetached; ShowAll(); }
    /// <summary>
    /// Applies _allDetached. Hiding collapses both columns and closes the floating windows. Showing
    /// restores only the columns whose panel is not floating, so a floating window stays open.
    /// </summary>
    private void ShowAll()
    {
        if (_allDetached)
        {
            // Close raises Closed while this flag is still true, so the re-docked panels keep
            // zero-width columns.
            _preventDockOnClose = true;

            ClearColumnWidth(first: true);
            _sidebarWindow?.Close();

            ClearColumnWidth(first: false);
            _propertyWindow?.Close();

            _preventDockOnClose = false;
        }
        else
        {
            if (_sidebarWindow is null) ResetColumnWidth(first: true);
            if (_propertyWindow is null) ResetColumnWidth(first: false);
        }

        // The new state is announced in both branches.
        Messenger.Send(new ChangePanelDockingMessage(PanelType.All, _allDetached), _dockingSource.MessengerId);
    }

    private ICommand ShowRightCommand { get; }
    /// <summary>
    /// Toggles the property panel between docked and floating; the message is sent first and
    /// carries true when the panel is about to float.
    /// </summary>
    private void ShowRight()
    {
        _canvas.IsEditingText = false;

        Messenger.Send(new ChangePanelDockingMessage(PanelType.Right, _propertyWindow is null), _dockingSource.MessengerId);

        if (_propertyWindow is null)
        {
            // A WPF element can have only one parent, so the panel leaves the grid before it
            // becomes the window's content.
            _mainGrid.Children.Remove(_propertyPanel);

            ClearColumnWidth(first: false);
            // Forces layout so the canvas, widened by the collapsed column, reports its new size
            // before the window is placed against it.
            _canvas.UpdateLayout();

            // Top-right corner of the canvas on screen, used to align the window's right edge with
            // it; for example, a corner at X 1500 with a PanelWidth of 300 gives Left 1200.
            var p = _canvas.PointToScreen(new Point(_canvas.ActualWidth, 0));

            _propertyWindow = new Window
            {
                Content = _propertyPanel,
                Height = _canvas.ActualHeight,
                Left = p.X - PanelWidth,
                MaxWidth = PanelWidth,
                Owner = _owningWindow,
                ResizeMode = ResizeMode.CanResize,
                ShowInTaskbar = false,
                Title = "Style Panel",
                Top = p.Y,
                Width = PanelWidth,
                WindowStartupLocation = WindowStartupLocation.Manual
            };

            // Bounds from an earlier float or from settings override the default placement.
            if (!_propertyWindowRect.IsEmpty)
            {
                _propertyWindow.Height = _propertyWindowRect.Height;
                _propertyWindow.Left = _propertyWindowRect.Left;
                _propertyWindow.Top = _propertyWindowRect.Top;
                _propertyWindow.Width = _propertyWindowRect.Width;
            }

            // Attached before Show, so the style change runs once the native window exists.
            _propertyWindow.SourceInitialized += Window_SourceInitialized;
            _propertyWindow.Closed += PropertyWindow_Closed;

            // Gives the floating window the same shortcuts, so they still work while it has focus.
            SetBindings(_propertyWindow);
            _propertyWindow.Show();
            _propertyWindow.Focus();

            // If both sides are now shown, this clears the hidden-all state.
            CheckShowAll();
        }
        else
        {
            // Closing re-docks the panel through PropertyWindow_Closed.
            _propertyWindow.Close();
        }
    }

    private ICommand ShowLeftCommand { get; }
    /// <summary>
    /// Mirror of ShowRight for the sidebar; its window is placed at the canvas's top-left corner.
    /// </summary>
    private void ShowLeft()
    {
        _canvas.IsEditingText = false;
        Messenger.Send(new ChangePanelDockingMessage(PanelType.Left, _sidebarWindow is null), _dockingSource.MessengerId);

        if (_sidebarWindow is null)
        {
            _mainGrid.Children.Remove(_sidebar);

            ClearColumnWidth(first: true);
            _canvas.UpdateLayout();

            var p = _canvas.PointToScreen(new Point(0, 0));

            _sidebarWindow = new Window
            {
                Content = _sidebar,
                Height = _canvas.ActualHeight,
                Left = p.X,
                MaxWidth = PanelWidth,
                Owner = _owningWindow,
                ResizeMode = ResizeMode.CanResize,
                ShowInTaskbar = false,
                Title = "Data Panel",
                Top = p.Y,
                Width = PanelWidth,
                WindowStartupLocation = WindowStartupLocation.Manual
            };

            if (!_sidebarWindowRect.IsEmpty)
            {
                _sidebarWindow.Height = _sidebarWindowRect.Height;
                _sidebarWindow.Left = _sidebarWindowRect.Left;
                _sidebarWindow.Top = _sidebarWindowRect.Top;
                _sidebarWindow.Width = _sidebarWindowRect.Width;
            }

            _sidebarWindow.SourceInitialized += Window_SourceInitialized;
            _sidebarWindow.Closed += SidebarWindow_Closed;

            SetBindings(_sidebarWindow);
            _sidebarWindow.Show();
            _sidebarWindow.Focus();

            CheckShowAll();
        }
        else
        {
            _sidebarWindow.Close();
        }
    }
    #endregion

    /// <summary>
    /// Runs once per window, after its native handle exists: it unsubscribes itself and clears the
    /// maximize and minimize box bits from the window style, so only resizing remains.
    /// </summary>
    private static void Window_SourceInitialized(object? sender, EventArgs e)
    {
        var window = (Window)sender!;
        window.SourceInitialized -= Window_SourceInitialized;

        var windowHandle = new WindowInteropHelper(window).Handle;
        var nStyle = GetWindowLong(windowHandle, GwlStyle);
        SetWindowLong(windowHandle, GwlStyle, nStyle & ~WsMaximizeBox & ~WsMinimizeBox);
    }

    /// <summary>
    /// Left and Right requests toggle their panel whatever their Detached value is; an All request
    /// adopts its flag and then applies it.
    /// </summary>
    private void HandleChangePanelDockingMessage(ChangePanelDockingMessage message)
    {
        switch (message.Type)
        {
            case PanelType.All:
                _allDetached = message.Detached;
                ShowAll();
                break;
            case PanelType.Left:
                ShowLeft();
                break;
            case PanelType.Right:
                ShowRight();
                break;
        }
    }

    /// <summary>
    /// Re-docks the property panel. It records the window's last bounds, detaches the content so
    /// the grid can take it back, and restores the column unless ShowAll is hiding everything.
    /// </summary>
    private void PropertyWindow_Closed(object? sender, EventArgs e)
    {
        _owningWindow.Focus();
        _propertyWindow!.Closed -= PropertyWindow_Closed;

        // Actual sizes are used so that any resizing by the user is kept.
        _propertyWindowRect = new Rect(_propertyWindow.Left, _propertyWindow.Top, _propertyWindow.ActualWidth, _propertyWindow.ActualHeight);
        _propertyWindow.Content = null;
        _propertyWindow = null;

        _mainGrid.Children.Add(_propertyPanel);
        if (!_preventDockOnClose)
        {
            ResetColumnWidth(first: false);
            CheckShowAll();
        }

        // No notification is sent while the owning window is closing.
        if (!_owningWindow.IsClosing)
            Messenger.Send(new ChangePanelDockingMessage(PanelType.Right, false), _dockingSource.MessengerId);
    }

    /// <summary>
    /// Same steps as PropertyWindow_Closed, for the sidebar and the first column.
    /// </summary>
    private void SidebarWindow_Closed(object? sender, EventArgs e)
    {
        _owningWindow.Focus();
        _sidebarWindow!.Closed -= SidebarWindow_Closed;

        _sidebarWindowRect = new Rect(_sidebarWindow.Left, _sidebarWindow.Top, _sidebarWindow.ActualWidth, _sidebarWindow.ActualHeight);
        _sidebarWindow.Content = null;
        _sidebarWindow = null;

        _mainGrid.Children.Add(_sidebar);
        if (!_preventDockOnClose)
        {
            ResetColumnWidth(first: true);
            CheckShowAll();
        }

        if (!_owningWindow.IsClosing)
            Messenger.Send(new ChangePanelDockingMessage(PanelType.Left, false), _dockingSource.MessengerId);
    }

    /// <summary>
    /// A side counts as shown if its panel floats or its column has a width above zero. Once both
    /// sides are shown, the hidden-all state is cleared and announced; for example, a floating
    /// sidebar plus a full-width last column ends the hidden state.
    /// </summary>
    private void CheckShowAll()
    {
        if ((_sidebarWindow is not null || _mainGrid.ColumnDefinitions[0].Width.Value > 0)
          && (_propertyWindow is not null || _mainGrid.ColumnDefinitions[_mainGrid.ColumnDefinitions.Count - 1].Width.Value > 0))
        {
            _allDetached = false;
            Messenger.Send(new ChangePanelDockingMessage(PanelType.All, _allDetached), _dockingSource.MessengerId);
        }
    }

    /// <summary>
    /// Ctrl+P toggles hiding both panels; Ctrl with the closing bracket key toggles the property
    /// panel, and Ctrl with the opening bracket key toggles the sidebar.
    /// </summary>
    private void SetBindings(Window window)
    {
        window.InputBindings.Add(new KeyBinding(ShowAllCommand, new KeyGesture(Key.P, ModifierKeys.Control)));
        window.InputBindings.Add(new KeyBinding(ShowRightCommand, new KeyGesture(Key.OemCloseBrackets, ModifierKeys.Control)));
        window.InputBindings.Add(new KeyBinding(ShowLeftCommand, new KeyGesture(Key.OemOpenBrackets, ModifierKeys.Control)));
    }

    /// <summary>
    /// first selects column 0 (sidebar); otherwise the last column (property panel) is used.
    /// MinWidth is set to the same value as Width, so zero fully collapses the column and a nonzero
    /// width cannot be dragged smaller.
    /// </summary>
    private void SetColumnWidth(bool first, double width)
    {
        var index = first ? 0 : _mainGrid.ColumnDefinitions.Count - 1;
        _mainGrid.ColumnDefinitions[index].Width = new GridLength(width);
        _mainGrid.ColumnDefinitions[index].MinWidth = width;
    }

    private void ClearColumnWidth(bool first) => SetColumnWidth(first, 0);
    private void ResetColumnWidth(bool first) => SetColumnWidth(first, PropertyPanel.PropertyPanel.PropertyPanelWidthAndScroll);

    /// <summary>
    /// Rect.Empty becomes the default RectangleD, which the reverse Convert maps back to
    /// Rect.Empty.
    /// </summary>
    private static RectangleD Convert(Rect rect)
    {
        return rect.IsEmpty ? default : new RectangleD(rect.X, rect.Y, rect.Width, rect.Height);
    }

    private static Rect Convert(RectangleD rect)
    {
        // Any non-positive width or height yields Rect.Empty; for example, RectangleD(100, 50, 0,
        // 300) becomes empty.
        return rect is { Width: > 0, Height: > 0 } ? new Rect(rect.X, rect.Y, rect.Width, rect.Height) : Rect.Empty;
    }
}

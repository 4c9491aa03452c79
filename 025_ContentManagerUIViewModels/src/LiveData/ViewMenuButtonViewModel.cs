/*
 * Holds the view-menu state of the layout editor (panel docking, rulers, guide lines, snapping and
 * line colors) and turns each change into a message on the settings' messenger channel.
 * ReadSettings and WriteSettings copy this state from and to LayoutUserSettings, and reading also
 * resends both colors. Docking messages flow both ways. Setters send them. Incoming ones set the
 * same properties while sending is switched off, so the change is not echoed back.
 */
using CommunityToolkit.Mvvm.Input;
using ContentManager.UI.Shared.Settings;
using ContentManager.UI.ViewModels.LiveData.Messages;
using ContentManager.UI.ViewModels.Messages;
using ZalvaTro.UtilWpf.ViewModels;
using System;
using System.Linq;

namespace ContentManager.UI.ViewModels.LiveData;

public class ViewMenuButtonViewModel : MvvmViewModelBase
{
    private readonly LayoutSettings _settings;

    public bool HasEditableCanvas
    {
        get;
        init;
    } = true;

    /// <summary>
    /// Cleared only while an incoming docking message is applied.
    /// </summary>
    private bool _sendDockMessage = true;
    /// <summary>
    /// Defaults: every panel shown and docked, rulers, guide lines and snapping on, guide lines
    /// unlocked.
    /// </summary>
    private bool _detachRightPanel = false;
    private bool _detachLeftPanel = false;
    private bool _showAllPanels = true;
    private bool _showRulers = true;
    private bool _showGuideLines = true;
    private bool _lockGuideLines = false;
    private bool _autoSnap = true;
    private string _guideLineColor = "Cyan";
    private string _bandLineColor = "Magenta";

    public ViewMenuButtonViewModel(LayoutSettings settings)
    {
        _settings = settings;

        ShowRulersCommand = new RelayCommand(ShowRulersInternal);
        ShowGuideLinesCommand = new RelayCommand(ShowGuideLinesInternal);
        ClearGuideLinesCommand = new RelayCommand(ClearGuideLines);
        ChangeGuideLineColorCommand = new RelayCommand(ChangeGuideLineColor);
        ChangeBandLineColorCommand = new RelayCommand(ChangeBandLineColor);

        // Keeps the menu's toggles in step when docking changes elsewhere.
        Messenger.Register<ViewMenuButtonViewModel, ChangePanelDockingMessage, Guid>(this, MessengerId, (r, m) => { r.HandleChangePanelDockingMessage(m); });
    }

    public void ReadSettings(LayoutUserSettings settings)
    {
        // A null settings object leaves the state untouched, unlike WriteSettings, which throws.
        if (settings is null)
        {
            return;
        }

        // Each assignment sends its own message when the value changes, so loading settings also
        // broadcasts every changed value.
        ShowAllPanels = settings.ShowAllPanels;
        DetachLeftPanel = settings.DetachLeftPanel;
        DetachRightPanel = settings.DetachRightPanel;
        ShowRulers = settings.ShowRulers;
        ShowGuideLines = settings.ShowGuideLines;
        AutoSnap = settings.AutoSnap;
        LockGuideLines = settings.LockGuideLines;
        GuideLineColor = settings.GuideLineColor;
        BandLineColor = settings.BandLineColor;

        // Both colors are sent even if unchanged, with Bypass set, and whatever Text the receivers
        // leave is copied back.
        ChangeGuideLineColor(true);
        ChangeBandLineColor(true);
    }

    public void WriteSettings(LayoutUserSettings settings)
    {
        if (settings is null)
        {
            throw new ArgumentNullException(nameof(settings));
        }

        settings.ShowAllPanels = ShowAllPanels;
        settings.DetachLeftPanel = DetachLeftPanel;
        settings.DetachRightPanel = DetachRightPanel;
        settings.ShowRulers = ShowRulers;
        settings.ShowGuideLines = ShowGuideLines;
        settings.AutoSnap = AutoSnap;
        settings.LockGuideLines = LockGuideLines;
        settings.GuideLineColor = GuideLineColor;
        settings.BandLineColor = BandLineColor;
    }

    public override void Cleanup()
    {
        Messenger.UnregisterAll(this);
        base.Cleanup();
    }

    public bool ShowAllPanels
    {
        get { return _showAllPanels; }
        set
        {
            // The message carries the inverse: hiding all panels (false) sends PanelType.All with
            // Detached true, and the handler inverts it back.
            if (SetProperty(ref _showAllPanels, value))
            {
                SendDockMessage(PanelType.All, !_showAllPanels);
            }
        }
    }

    public bool DetachRightPanel
    {
        get { return _detachRightPanel; }
        set
        {
            if (SetProperty(ref _detachRightPanel, value))
            {
                SendDockMessage(PanelType.Right, _detachRightPanel);
            }
        }
    }

    public bool DetachLeftPanel
    {
        get { return _detachLeftPanel; }
        set
        {
            if (SetProperty(ref _detachLeftPanel, value))
            {
                SendDockMessage(PanelType.Left, _detachLeftPanel);
            }
        }
    }

    public bool ShowRulers
    {
        get { return _showRulers; }
        set
        {
            if (SetProperty(ref _showRulers, value))
            {
                // Sent only when SetProperty reports a change, carrying the new value.
                Messenger.Send(new ChangeViewSettingMessage(ViewSetting.Rulers, value), _settings.MessengerId);
            }
        }
    }

    public IRelayCommand ShowRulersCommand
    {
        get;
    }

    private void ShowRulersInternal()
    {
        ShowRulers = !ShowRulers;
    }

    public bool ShowGuideLines
    {
        get { return _showGuideLines; }
        set
        {
            if (SetProperty(ref _showGuideLines, value))
            {
                Messenger.Send(new ChangeViewSettingMessage(ViewSetting.GuideLines, value), _settings.MessengerId);
            }
        }
    }

    public IRelayCommand ShowGuideLinesCommand
    {
        get;
    }

    private void ShowGuideLinesInternal()
    {
        // The command toggles guide lines only while rulers are shown; otherwise it does nothing.
        if (ShowRulers)
        {
            ShowGuideLines = !ShowGuideLines;
        }
    }

    public bool LockGuideLines
    {
        get { return _lockGuideLines; }
        set
        {
            if (SetProperty(ref _lockGuideLines, value))
            {
                Messenger.Send(new ChangeViewSettingMessage(ViewSetting.LockGuideLines, value), _settings.MessengerId);
            }
        }
    }

    public bool AutoSnap
    {
        get { return _autoSnap; }
        set
        {
            if (SetProperty(ref _autoSnap, value))
            {
                Messenger.Send(new ChangeViewSettingMessage(ViewSetting.AutoSnap, value), _settings.MessengerId);
            }
        }
    }

    public string GuideLineColor
    {
        get { return _guideLineColor; }
        // Setting a color sends no message; only the Change methods below send one.
        set { SetProperty(ref _guideLineColor, value); }
    }

    public string BandLineColor
    {
        get { return _bandLineColor; }
        set { SetProperty(ref _bandLineColor, value); }
    }

    public IRelayCommand ClearGuideLinesCommand
    {
        get;
    }

    private void ClearGuideLines()
    {
        // The flag is always true; the setting kind alone asks for the clearing.
        Messenger.Send(new ChangeViewSettingMessage(ViewSetting.ClearGuideLines, true), _settings.MessengerId);
    }

    public IRelayCommand ChangeGuideLineColorCommand
    {
        get;
    }

    private void ChangeGuideLineColor()
    {
        ChangeGuideLineColor(false);
    }

    private void ChangeGuideLineColor(bool bypass)
    {
        // The current color goes out as Text. A receiver may replace Text, and the value read back
        // after Send, even null, becomes the new color. If nothing changes Text, a Cyan color
        // stays Cyan.
        var message = new ChangeViewSettingMessage(ViewSetting.GuideLineColor, GuideLineColor)
        {
            Bypass = bypass
        };

        Messenger.Send(message, _settings.MessengerId);

        GuideLineColor = message.Text;
    }

    public IRelayCommand ChangeBandLineColorCommand
    {
        get;
    }

    private void ChangeBandLineColor()
    {
        ChangeBandLineColor(false);
    }

    private void ChangeBandLineColor(bool bypass)
    {
        // Same round trip as the guide-line color, applied to the band line color.
        var message = new ChangeViewSettingMessage(ViewSetting.BandLineColor, BandLineColor)
        {
            Bypass = bypass
        };

        Messenger.Send(message, _settings.MessengerId);

        BandLineColor = message.Text;
    }

    private void SendDockMessage(PanelType type, bool detached)
    {
        // Skipped while an incoming docking message is being applied, so that message is not sent
        // straight back.
        if (_sendDockMessage)
        {
            Messenger.Send(new ChangePanelDockingMessage(type, detached), _settings.MessengerId);
        }
    }

    private void HandleChangePanelDockingMessage(ChangePanelDockingMessage message)
    {
        // The finally block turns sending back on even if a setter throws, so later user changes
        // still send messages.
        _sendDockMessage = false;

        try
        {
            switch (message.Type)
            {
                // Inverts Detached to match how ShowAllPanels sends it.
                case PanelType.All:
                    ShowAllPanels = !message.Detached;
                    break;

                case PanelType.Left:
                    DetachLeftPanel = message.Detached;
                    break;

                case PanelType.Right:
                    DetachRightPanel = message.Detached;
                    break;
            }
        }
        finally
        {
            _sendDockMessage = true;
        }
    }
}

/*
 * Shows a player machine's live settings in a WinForms panel and turns the operator's edits into
 * player commands. On load it starts an asynchronous status fetch. Each reply comes through
 * StatusReceived, is moved to the UI thread, and fills the controls while
 * _updatingFromSignageStatus keeps the change flags from being set. Later edits set one _changed
 * flag per group of settings. OwnerAccepted turns the flagged groups into one ordered batch, sent
 * only when exactly one Windows player answered. The power, reboot, update-check and license
 * buttons send their command at once, and the status retriever is disposed on accept, cancel or
 * Dispose.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ContentManager.DataModel;
using ContentManager.UI.Commands;
using ContentManager.UI.Controls;
using ContentManager.UI.PlayerStatus;
using ContentManager.UI.Utilities;
using ContentManager.UI.ViewModels;
using ContentManager.Util;
using ZALVATRO.ContentManagerShared.NetworkMonitor;
// The status retriever is 056's own (029's NetworkMonitor holds another of the same name).
using PlayerStatusEventArgs = ContentManager.UI.PlayerStatus.PlayerStatusEventArgs;
using PlayerStatusRetriever = ContentManager.UI.PlayerStatus.PlayerStatusRetriever;
using static Logging;
using Signage;

namespace ContentManager.UI
{
  public class PlayerControlControl : EntityPropertiesControl
  {
    /// <summary>
    /// The machine whose status is fetched and to which every command is addressed; it also
    /// decides, through IsRs232Enabled, whether the display and volume controls are enabled.
    /// </summary>
    private Machine _machine;
    /// <summary>
    /// Starts at 1024x768 and is replaced by the width and height from a Windows player's reply;
    /// here it only feeds screenSizeLabel.
    /// </summary>
    private Size _screenSize = new Size(1024, 768);
    /// <summary>
    /// Counts status replies that carried data, so a second reply can mark the deployment as shared
    /// by several players.
    /// </summary>
    private int _deviceCount;
    /// <summary>
    /// While true, control events fired by code that fills in values leave the _changed flags
    /// alone, so only operator edits are sent back.
    /// </summary>
    private bool _updatingFromSignageStatus;
    private bool _changedVolume;
    private bool _changedDisplayPower;
    private bool _changedMonitorInput;
    private bool _changedReboot;
    private bool _changedCheckForUpdates;
    private bool _changedTickerMetrics;
    private bool _changedHotSpots;
    private bool _changedAccessCode;
    /// <summary>
    /// Set only by a single Windows player's reply; OwnerAccepted sends the batched edits only
    /// while it is true.
    /// </summary>
    private bool _haveControl;
    /// <summary>
    /// Local working copy of the player's hot spots, loaded from the reply and edited through the
    /// menu; the whole list is sent as one command when hot spots changed.
    /// </summary>
    private readonly List<PlayerHotSpotSequence> _hotSpots = new List<PlayerHotSpotSequence>();
    private PlayerStatusRetriever _statusRetriever;
    private bool _isDisplayOn;

    // ***************************************************************
    private PlayerControlControl()
    {
      InitializeComponent();
    }

    /// <summary>
    /// The suppression flag stays raised for the whole setup, because setting SelectedIndex and
    /// calling the Update helpers raise change events that must not mark settings as edited before
    /// any status arrives.
    /// </summary>
    public PlayerControlControl(Machine mac)
    {
      InitializeComponent();

      _updatingFromSignageStatus = true;
      _machine = mac;

      //
      // Fill the combo boxes
      //
      GeneratePossibleTimes();

      //
      // Populate the ticker controls
      //
      InitializeTickerControls();

      // Passing false gives the button its "Power On Display" wording until a reply reports the
      // real power state.
      UpdateDisplayPowerStatus(false);
      UpdateAutoDisplayPowerControls();
      UpdateAutoPlayerRebootControls();
      UpdateCheckForUpdatesControls();
      _updatingFromSignageStatus = false;
    }

    // ***************************************************************
    private void InitializeTickerControls()
    {
      // With the range 50 to 1000, LargeChange and TickFrequency come to (1000 - 50) / 10 = 95.
      tickerSpeedTrackBar.SetRange(50, 1000);
      tickerSpeedTrackBar.LargeChange = (tickerSpeedTrackBar.Maximum - tickerSpeedTrackBar.Minimum) / 10;
      tickerSpeedTrackBar.TickFrequency = tickerSpeedTrackBar.LargeChange;
      tickerSpeedTrackBar.Value = ControlMetrics.Instance.TickerSpeed;
    }

    // ***************************************************************
    protected override void OnLoad(EventArgs e)
    {
      base.OnLoad(e);
      // Fetching is started from OnLoad rather than the constructor, so the handle normally exists
      // by the time replies arrive and have to be marshalled with BeginInvoke.
      PrepopulateInitialPlayerStatusAsync(_machine);
    }

    // ***************************************************************
    private void GeneratePossibleTimes()
    {
      // Today at midnight in local time, so the list covers a single local day.
      var startTime = DateTime.Today;  //  Locale time zone ( i.e. 12:00:00am today )
      var endTime = startTime.AddDays(1);     //  i.e. 12:00:00am tomorrow

      cboDisplayPowerOffEnd.Items.Clear();
      cboDisplayPowerOffStart.Items.Clear();

      // Steps of 30 minutes from midnight to just before the next midnight give 48 entries,
      // indexed 0 to 47, in both combo boxes.
      for ( var time = startTime; time < endTime; time += TimeSpan.FromMinutes( 30 ) )
      {
        cboDisplayPowerOffEnd.Items.Add(time);
        cboDisplayPowerOffStart.Items.Add(time);
      }
      
      // Index 14 is 14 x 30 minutes, which is 7:00 in the morning; index 44 is 44 x 30 minutes,
      // which is 22:00.
      cboDisplayPowerOffEnd.SelectedIndex = 14; //  7:00 (7:00 AM) when time of day is formatted "h:mm tt"
      cboDisplayPowerOffStart.SelectedIndex = 44; //  22:00 (10:00 PM) when time of day is formatted "h:mm tt"
    }

    // ***************************************************************
    private void PrepopulateInitialPlayerStatusAsync(Machine mac)
    {
      // The panel and license button stay disabled until a reply shows that this control may act
      // on the player.
      controlPanel.Enabled = buttonRenew.Enabled = false;
      isPlayerRunningLabel.Visible = true;
      isPlayerRunningLabel.Text = "Retrieving status...";

      _statusRetriever = new PlayerStatusRetriever();
      _statusRetriever.StatusReceived += statusRetriever_StatusReceived;
      _statusRetriever.StatusError += statusRetriever_StatusError;
      _statusRetriever.FetchStatusDataAsync(StatusDataItems.Status, mac);
      _deviceCount = 0;
    }

    // ***************************************************************
    private void SetInitialTimeIfNotNull( DateTime initialDate, ComboBox combo )
    {
      // DateTime.MinValue stands for a time the reply did not supply, and the combo box then keeps
      // its default selection.
      if ( initialDate != DateTime.MinValue )
      {
        var timeFormat = combo.FormatString; //  Ex: "h:mm tt"
        // Formats with the combo box's own FormatString, so with "h:mm tt" a 22:00 value becomes
        // "10:00 PM" in a US English culture and matches the listed entries.
        var timeString = initialDate.ToString( timeFormat );        
        combo.Text = timeString;
      }
    }

    // ***************************************************************
    private void SetAutoAdjustOnPowerOn(bool autoAdjustOnPowerOn, CheckBox powerOnAutoAdjustCheckBox)
    {
      powerOnAutoAdjustCheckBox.Checked = autoAdjustOnPowerOn;
    }

    // ***************************************************************
    private void UpdateDisplayPowerStatus(bool value)
    {
      _isDisplayOn = value;
      // The caption names the action the button will take, so a display reported as on gives
      // "Power &Off Display".
      string buttonTextPart = _isDisplayOn ? "&Off" : "&On";
      buttonPower.Text = "Power " + buttonTextPart + " Display";
    }

    // ***************************************************************
    private void ProcessCommand(PlayerCommand command)
    {
      ProcessCommands(new[ ] { command });
    }

    // ***************************************************************
    private void ProcessCommands(IList<PlayerCommand> commands)
    {
      try
      {
        // An empty batch, such as an accept with no edits, sends nothing and opens no dialog.
        if (commands.Count > 0)
        {
          DeployCommandDialog.SendAsync(commands, _machine, this.FindForm(), MainFormControllerHost.HostedController.LayerFactory);
        }
      }
      catch (Exception ex)
      {
        // Only exceptions thrown while the send is being started land here; they are logged and
        // shown, and none is passed on to the caller.
        Logger.Error("Unexpected exception while sending command to player.", ex);
        MessageBox.Show("There was an error sending a command to the player:\n\n" + ex.Message,
                        "Player Command Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
      }
    }

    // ***************************************************************
    private void ProcessVolumeChanges(List<PlayerCommand> commands)
    {
      if (_changedVolume)
      {
        commands.Add(new PlayerCommandSetVolume(trackVolume.Value));
      }
    }

    // ***************************************************************
    private void ProcessMonitorInputChanges(List<PlayerCommand> commands)
    {
      if (_changedMonitorInput)
      {
        // A video input of Unknown yields no command, even when the selection was changed.
        var input = (MonitorVideoInput) monitorVideoInputComboBox.SelectedValue;
        var inputName = MonitorVideoInputInfo.NameFromInput(input);
        if (input != MonitorVideoInput.Unknown)
        {
          commands.Add(new PlayerCommandSetMonitorInput {VideoInput = inputName});
        }
      }
    }

    // ***************************************************************
    private void ProcessTickerChanges(List<PlayerCommand> commands)
    {
      if (_changedTickerMetrics)
      {
        commands.Add(new PlayerCommandSetTickerMetrics {Speed = tickerSpeedTrackBar.Value});
      }
    }

    // ***************************************************************
    private void ProcessHotSpotChanges(List<PlayerCommand> commands)
    {
      if (_changedHotSpots)
      {
        var command = new PlayerCommandGeneral("SetHotSpots");
        // The full list goes in one command, so deletions are sent by leaving the entry out, not
        // as a separate command.
        command.SetAttributeData("HotSpots", _hotSpots.ToArray());
        commands.Add(command);
      }
    }

    // ***************************************************************
    private void ProcessAccessCodeChanges(List<PlayerCommand> commands)
    {
      if (_changedAccessCode)
      {
        // The text is sent exactly as typed.
        commands.Add(new PlayerCommandSetAccessCode(configurationAccessCodeTextBox.Text));
      }
    }

    // ***************************************************************
    private void ProcessRebootChanges(List<PlayerCommand> commands)
    {
      if (_changedReboot)
      {
        // Enabling sends two commands, the enable and then the time; disabling sends one command
        // with no time.
        if (chkAutoPlayerReboot.Checked)
        {
          // Only the date's time of day is meant here; text that is not a time is reported and
          // neither command is queued.
          DateTime rebootTime;
          if (DateTime.TryParse(txtAutoPlayerReboot.Text, out rebootTime))
          {
            commands.Add(new PlayerCommandEnableAutoReboot());
            commands.Add(new PlayerCommandSetAutoRebootTime(rebootTime));
          }
          else
          {
            MessageBox.Show("The reboot time \"" + txtAutoPlayerReboot.Text + "\" is invalid and was not sent to the player.",
                            "Player Command Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
          }
        }
        else
        {
          commands.Add(new PlayerCommandDisableAutoReboot());
        }
      }
    }

    // ***************************************************************
    private void ProcessCheckForUpdatesChanges(List<PlayerCommand> commands)
    {
      if (_changedCheckForUpdates)
      {
        // Follows the reboot pattern: a time that does not parse is reported in a message box, and
        // no command at all is queued for this group.
        if (checkForUpdatesCheckBox.Checked)
        {
          DateTime checkForUpdatesTime;
          if (DateTime.TryParse(checkForUpdatesTextBox.Text, out checkForUpdatesTime))
          {
            commands.Add(new PlayerCommandEnableCheckForUpdate());
            commands.Add(new PlayerCommandSetCheckForUpdateTime(checkForUpdatesTime));
          }
          else
          {
            MessageBox.Show("The update check time \"" + checkForUpdatesTextBox.Text + "\" is invalid and was not sent to the player.",
                            "Player Command Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
          }
        }
        else
        {
          commands.Add(new PlayerCommandDisableCheckForUpdate());
        }
      }
    }

    // ***************************************************************
    private void ProcessDisplayPowerChanges(List<PlayerCommand> commands)
    {
      if (_changedDisplayPower)
      {
        // The checkbox, both times and the auto-adjust box share one flag, so any of them changing
        // sends the whole display-power group again.
        if (chkAutoDisplayPower.Checked == false)
        {
          commands.Add(new PlayerCommandDisableAutoDisplayPower());
        }
        else
        {
          commands.Add(new PlayerCommandEnableAutoDisplayPower());

          DateTime offTime;
          if (DateTime.TryParse(cboDisplayPowerOffStart.Text, out offTime) == false)
          {
            // The exception leaves OwnerAccepted before ProcessCommands runs, so none of the
            // commands gathered for this accept is sent.
            throw new InvalidOperationException("The time value \"" + cboDisplayPowerOffStart.Text + "\" is invalid.");
          }

          DateTime onTime;
          if (DateTime.TryParse(cboDisplayPowerOffEnd.Text, out onTime) == false)
          {
            throw new InvalidOperationException("The time value \"" + cboDisplayPowerOffEnd.Text + "\" is invalid.");
          }

          //
          // We want the off time first so that off / on has the right semantics.
          //
          commands.Add(new PlayerCommandSetDisplayOffStart(offTime));
          // The auto-adjust flag travels with the power-on time, not as a command of its own.
          commands.Add(new PlayerCommandSetDisplayOffEnd(onTime, _powerOnAutoAdjustCheckBox.Checked));
        }
      }
    }

    // ***************************************************************
    private void UpdateAutoDisplayPowerControls()
    {
      // The time fields and auto-adjust box are usable only when auto power is both checked and
      // enabled, so they follow chkAutoDisplayPower even when another handler disabled it.
      _powerOnAutoAdjustCheckBox.Enabled = cboDisplayPowerOffStart.Enabled = cboDisplayPowerOffEnd.Enabled = lblDisplayOffEnd.Enabled =
        chkAutoDisplayPower.Checked && chkAutoDisplayPower.Enabled;
    }

    // ***************************************************************
    private void chkAutoDisplayPower_CheckedChanged(object sender, EventArgs e)
    {
      if (!_updatingFromSignageStatus)
      {
        _changedDisplayPower = true;
      }

      // Runs even while the flag is raised, so the enabled state of the time fields keeps up with
      // values loaded from a reply.
      UpdateAutoDisplayPowerControls();
    }

    // ***************************************************************
    private void UpdateAutoPlayerRebootControls()
    {
      txtAutoPlayerReboot.Enabled = chkAutoPlayerReboot.Checked;
    }

    // ***************************************************************
    private void chkAutoPlayerReboot_CheckedChanged(object sender, EventArgs e)
    {
      if (!_updatingFromSignageStatus)
      {
        _changedReboot = true;
      }

      UpdateAutoPlayerRebootControls();
    }

    // ***************************************************************
    private void buttonPower_Click(object sender, EventArgs e)
    {
      bool turningDisplayOff;

      // Only powering off asks for confirmation; when the display is off, the On command goes out
      // without a prompt.
      if (_isDisplayOn)
      {
        turningDisplayOff =
          MessageBox.Show(this, "Are you sure you want to power off this display now?",
                          "Warning", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) ==
          DialogResult.Yes;
      }
      else
      {
        turningDisplayOff = true;
      }

      if (turningDisplayOff)
      {
        PlayerCommand command;

        if (_isDisplayOn)
        {
          command = new PlayerCommandDisplayOff();
        }
        else
        {
          command = new PlayerCommandDisplayOn();
        }

        // Sent at once, not held for OwnerAccepted; the caption flips right after the send starts,
        // without waiting for the player to confirm.
        ProcessCommand(command);
        UpdateDisplayPowerStatus(!_isDisplayOn);
      }
    }

    // ***************************************************************
    private void buttonReboot_Click(object sender, EventArgs e)
    {
      // Rebooting skips the batch and goes out as soon as OK is chosen.
      if (MessageBox.Show(this, "Are you sure you want to reboot this player now?",
                          "Warning", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) ==
        DialogResult.OK)
      {
        PlayerCommandReboot command = new PlayerCommandReboot();
        ProcessCommand(command);
      }
    }

    // ***************************************************************
    private void buttonCheckForUpdate_Click(object sender, EventArgs e)
    {
      PlayerCommandCheckForUpdate command = new PlayerCommandCheckForUpdate();
      ProcessCommand(command);
    }

    // ***************************************************************
    public override void OwnerAccepted()
    {
      base.OwnerAccepted();

      // The groups are queued in a fixed order: volume, input, ticker, hot spots, access code,
      // display power, reboot, then update check; each adds commands only when its flag is set.
      if (_haveControl)
      {
        var commands = new List<PlayerCommand>();

        ProcessVolumeChanges(commands);
        ProcessMonitorInputChanges(commands);
        ProcessTickerChanges(commands);
        ProcessHotSpotChanges(commands);
        ProcessAccessCodeChanges(commands);
        ProcessDisplayPowerChanges(commands);
        ProcessRebootChanges(commands);
        ProcessCheckForUpdatesChanges(commands);

        ProcessCommands(commands);
      }

      // Disposing here, and again in OwnerCanceled, stops further status callbacks once the owner
      // has closed; the null check and reset let Dispose later skip it.
      if (_statusRetriever != null)
      {
        _statusRetriever.Dispose();
        _statusRetriever = null;
      }
    }

    // ***************************************************************
    public override void OwnerCanceled()
    {
      base.OwnerCanceled();
      if (_statusRetriever != null)
      {
        _statusRetriever.Dispose();
        _statusRetriever = null;
      }

    }

    // ***************************************************************
    private void spinVolume_ValueChanged( object sender, EventArgs e )
    {
      if (!_updatingFromSignageStatus)
      {
        _changedVolume = true;
      }

      // The spinner and track bar mirror each other; Scroll is raised only by the user moving the
      // bar, so setting trackVolume.Value here does not bounce back.
      trackVolume.Value = (int) spinVolume.Value;
    }

    // ***************************************************************
    private void trackVolume_Scroll( object sender, EventArgs e )
    {
      if (!_updatingFromSignageStatus)
      {
        _changedVolume = true;
      }

      spinVolume.Value = trackVolume.Value;
    }

    // ***************************************************************
    private void MonitorVideoInputComboBox_Changed(object sender, EventArgs e)
    {
      if (!_updatingFromSignageStatus)
      {
        _changedMonitorInput = true;
      }
    }

    // ***************************************************************
    private void cboDisplayPowerOffStart_SelectedIndexChanged(object sender, EventArgs e)
    {
      if (!_updatingFromSignageStatus)
      {
        _changedDisplayPower = true;
      }
    }

    // ***************************************************************
    private void cboDisplayPowerOffEnd_SelectedIndexChanged(object sender, EventArgs e)
    {
      if (!_updatingFromSignageStatus)
      {
        _changedDisplayPower = true;
      }
    }

    // ***************************************************************
    private void txtAutoPlayerReboot_TextChanged(object sender, EventArgs e)
    {
      if (!_updatingFromSignageStatus)
      {
        _changedReboot = true;
      }
    }

    // ***************************************************************
    private void statusRetriever_StatusReceived(object sender, PlayerStatusEventArgs e)
    {
      // Replies can arrive after the control has closed or before its handle exists, and
      // BeginInvoke would then fail, so these replies are dropped.
      if (Disposing || IsDisposed || !IsHandleCreated)
      {
        return;
      }
      if (InvokeRequired)
      {
        // Re-runs this handler on the UI thread with the same arguments, since the controls below
        // may only be touched there.
        BeginInvoke(new Action<object, PlayerStatusEventArgs>(statusRetriever_StatusReceived), new[] { sender, e });
        return;
      }
      if (e.StatusData == null)
      {
        return;
      }

      // Counted before any check of the player type, so a second reply from any player takes
      // control away, even if the first reply granted it.
      ++_deviceCount;

      string reasonWhyNoControl;
      PlayerStatusData statusData = new PlayerStatusData(e.StatusData);

      // From the second reply on, the panel is disabled and the label reports that several
      // players share the deployment, and no fields are refreshed from that reply.
      if (_deviceCount > 1)
      {
        _haveControl = false;
        reasonWhyNoControl = "More than one physical player is using this deployment.";
      }
      else if (StatusUtils.IsWindowsPlayer(statusData) )
      {
        _haveControl = true;
        // Raised so the values loaded below, which raise ValueChanged, TextChanged and
        // CheckedChanged, do not count as edits.
        _updatingFromSignageStatus = true;

        tickerSpeedTrackBar.Value = statusData.TickerSpeed;
        configurationAccessCodeTextBox.Text = statusData.AccessCode;
        _screenSize = new Size(statusData.ScreenWidth, statusData.ScreenHeight);
        screenSizeLabel.Text = "Screen size: " + _screenSize.Width + "x" + _screenSize.Height;
        _hotSpots.Clear();
        _hotSpots.AddRange(statusData.HotSpots);

        var volume = statusData.Volume;
        // A negative volume is left out, so the controls keep their current value instead of
        // getting an out-of-range one.
        if (volume >= 0)
        {
          trackVolume.Value = volume;
          spinVolume.Value = volume;
        }
        // The serial number field is revealed only when the reply has one; otherwise it stays
        // hidden as set in InitializeComponent.
        if (string.IsNullOrEmpty(statusData.MonitorSerialNumber) == false)
        {
          monitorSerialNumberTextBox.Text = statusData.MonitorSerialNumber;
          monitorSerialNumberTextBox.Visible = true;
          monitorSerialNumberTextBox.Enabled = true;
          monitorSerialNumberLabel.Visible = true;
        }
        monitorVideoInputComboBox.Items.Clear();
        // The list is rebuilt from MonitorVideoInputInfo.All on each reply, shows each entry's
        // Name and returns its Input through SelectedValue, which ProcessMonitorInputChanges casts
        // back to MonitorVideoInput.
        monitorVideoInputComboBox.DataSource = new BindingSource(MonitorVideoInputInfo.All(), null);
        monitorVideoInputComboBox.DisplayMember = "Name";
        monitorVideoInputComboBox.ValueMember = "Input";
        monitorVideoInputComboBox.SelectedValue = MonitorVideoInputInfo.InputFromName(statusData.MonitorVideoInput);
        monitorVideoInputComboBox.Enabled = true;

        UpdateDisplayPowerStatus(statusData.IsDisplayPoweredOn);
        chkAutoDisplayPower.Checked = statusData.IsDisplayPowerManaged;
        SetInitialTimeIfNotNull(statusData.DisplayPowerOffTime, cboDisplayPowerOffStart);
        SetInitialTimeIfNotNull(statusData.DisplayPowerOnTime, cboDisplayPowerOffEnd);

        SetAutoAdjustOnPowerOn(statusData.IsDisplayAdjustedOnPowerOn, _powerOnAutoAdjustCheckBox);

        chkAutoPlayerReboot.Checked = statusData.WantReboot;
        // Only the time of day of the reboot and update-check times is shown; ProcessRebootChanges
        // and ProcessCheckForUpdatesChanges parse that text back when sending.
        txtAutoPlayerReboot.Text = TimeUtil.FriendlyTimeOfDay( statusData.RebootTime.TimeOfDay );

        checkForUpdatesCheckBox.Checked = statusData.WantCheckForSoftwareUpdate;
        checkForUpdatesTextBox.Text = TimeUtil.FriendlyTimeOfDay( statusData.CheckForSoftwareUpdateTime.TimeOfDay );

        // When the machine reports RS-232 as disabled, the display, volume and input controls are
        // all disabled, even though other settings can still be edited.
        bool controlsVisible = _machine.IsRs232Enabled();
        
        buttonPower.Enabled =
          volumeGroupBox.Enabled =
            chkAutoDisplayPower.Enabled =
              lblDisplayOffEnd.Enabled =
                cboDisplayPowerOffEnd.Enabled =
                  cboDisplayPowerOffStart.Enabled =
                      _powerOnAutoAdjustCheckBox.Enabled =
                        monitorVideoInputComboBox.Enabled =
                          controlsVisible;

        // A missing IsRunning value counts as not running, so the caution label is shown for both
        // null and false.
        if ( !statusData.IsRunning.HasValue || !statusData.IsRunning.Value )
          reasonWhyNoControl = @"The selected player is not running.";
        else //  IsRunning has value and running, no reason to show
          reasonWhyNoControl = String.Empty;

        _updatingFromSignageStatus = false;
      }
      else
      {
        _haveControl = false;
        reasonWhyNoControl = @"Control is only supported for Windows players.";
      }
      // Reached for every reply with data, so the last reply decides the state of the panel and
      // license button.
      controlPanel.Enabled =
        buttonRenew.Enabled = _haveControl;
      isPlayerRunningLabel.Visible = !String.IsNullOrEmpty(reasonWhyNoControl);
      isPlayerRunningLabel.Text = reasonWhyNoControl;
      // The caution color is set even when the label is hidden, so it is already in place for the
      // next message.
      isPlayerRunningLabel.BackColor = UiUtil.CautionColor;
    }

    // ***************************************************************
    private void statusRetriever_StatusError(object sender, MachineStatusDataRequestErrorEventArgs e)
    {
      // Unlike the success path, this handler has no disposal check before marshalling to the UI
      // thread.
      if (InvokeRequired)
      {
        BeginInvoke(new Action<object, MachineStatusDataRequestErrorEventArgs>(statusRetriever_StatusError),
                    new[] { sender, e });
        return;
      }
      // The panel and license button stay disabled as PrepopulateInitialPlayerStatusAsync left
      // them, so only the label changes.
      _haveControl = false;
      var reasonWhyNoControl = "Unable to retrieve status data.";
      isPlayerRunningLabel.Visible = true;
      isPlayerRunningLabel.Text = reasonWhyNoControl;
    }

    // ***************************************************************
    private void checkForUpdatesCheckBox_CheckedChanged(object sender, EventArgs e)
    {
      if (!_updatingFromSignageStatus)
      {
        _changedCheckForUpdates = true;
      }

      // Runs even while loading a reply, so the time box's enabled state keeps up with values
      // loaded from the player.
      UpdateCheckForUpdatesControls();
    }

    // ***************************************************************
    private void UpdateCheckForUpdatesControls()
    {
      checkForUpdatesTextBox.Enabled = checkForUpdatesCheckBox.Checked;
    }

    // ***************************************************************
    private void checkForUpdatesTextBox_TextChanged(object sender, EventArgs e)
    {
      if (!_updatingFromSignageStatus)
      {
        _changedCheckForUpdates = true;
      }
    }

    // ***************************************************************
    private void tickerSpeedTrackBar_ValueChanged(object sender, EventArgs e)
    {
      if (!_updatingFromSignageStatus)
      {
        _changedTickerMetrics = true;
      }
    }

    // ***************************************************************
    private void accessCodeTextBox_TextChanged(object sender, EventArgs e)
    {
      if (!_updatingFromSignageStatus)
      {
        _changedAccessCode = true;
      }
    }

    private void accessCodeTextBox_KeyPress(object sender, KeyPressEventArgs e)
    {
      // Each typed character is passed to DialogHelper.IntegerOnlyTextBoxKeyPress, which handles
      // the event.
      DialogHelper.IntegerOnlyTextBoxKeyPress(sender, e);
    }

    // ***************************************************************
    private void buttonRenew_Click(object sender, EventArgs e)
    {
      // The renewal command is sent at once with the key entered in the dialog, apart from the
      // accept batch.
      using (var dialog = new Opening.LegacyLicenseKeyDialog())
      {
        if (DialogResult.OK == dialog.ShowDialog(this))
        {
          ProcessCommand(new PlayerCommandRenewLicense(dialog.ViewModel.LicenseKey));
        }
      }
    }

    private void _powerOnAutoAdjustCheckBox_CheckedChanged(object sender, EventArgs e)
    {
      if (!_updatingFromSignageStatus)
      {
        _changedDisplayPower = true;
      }
    }

    /// <summary>
    /// Shared by both display-power combo boxes: typed text that parses is rewritten as a short
    /// time, e.g. "22:00" becomes "10:00 PM" in a US English culture, while text that does not
    /// parse is replaced by the current time.
    /// </summary>
    private void TimeComboBox_Leave(object sender, EventArgs e)
    {
      ComboBox combo = (ComboBox)sender;
      DateTime time;
      if (DateTime.TryParse(combo.Text, out time))
      {
        combo.Text = time.ToShortTimeString();
      }
      else
      {
        combo.Text = DateTime.Now.ToShortTimeString();
      }
    }

    /// <summary>
    /// Typing a time raises TextChanged rather than SelectedIndexChanged, so this handler is what
    /// marks free-typed times as changed.
    /// </summary>
    private void TimeComboBox_TextChanged(object sender, EventArgs e)
    {
      if (!_updatingFromSignageStatus)
      {
        _changedDisplayPower = true;
      }
    }

    private void hotSpotsButton_Click(object sender, EventArgs e)
    {
      // Opens the menu just below the button, aligned with its left edge.
      hotSpotsMenuStrip.Show(hotSpotsButton, 0, hotSpotsButton.Height);
    }

    private void hotSpotsMenuStrip_Opening(object sender, CancelEventArgs e)
    {
      // Rebuilt every time the menu opens, so it always lists the current contents of _hotSpots.
      hotSpotsMenuStrip.Items.Clear();

      foreach (var hotSpot in _hotSpots)
      {
        var item = new ToolStripMenuItem(hotSpot.ToString(), null, hotSpotsMenuItem_Click);
        item.Tag = hotSpot;
        hotSpotsMenuStrip.Items.Add(item);
      }

      {
        // The last entry has a null Tag, which hotSpotsMenuItem_Click reads as a request to add a
        // new hot spot.
        var item = new ToolStripMenuItem("Ne&w Hot Spot...", null, hotSpotsMenuItem_Click);
        item.Tag = null;
        hotSpotsMenuStrip.Items.Add(item);
      }
      e.Cancel = false;
    }

    void hotSpotsMenuItem_Click(object sender, EventArgs e)
    {
      ToolStripItem item = (ToolStripItem) sender;
      // The menu item's Tag holds the hot spot to edit, or null for a new one; deleting is offered
      // only for an existing entry.
      bool isAdd = item.Tag == null;
      using (var form = new HotSpotSequenceForm {IsAccessCodeSetByButton = false, CanDelete = !isAdd})
      {
        IEnumerable<PlayerHotSpotSequence> otherHotSpots = _hotSpots;
        PlayerHotSpotSequence existingHotSpot;
        if (isAdd)
        {
          existingHotSpot = null;
        }
        else
        {
          existingHotSpot = (PlayerHotSpotSequence) item.Tag;
          form.SelectedHotSpot = existingHotSpot;
          // The edited entry is removed from the list passed as OtherHotSpots. Except also drops
          // duplicate entries from that list.
          otherHotSpots = otherHotSpots.Except(Enumerable.Repeat(existingHotSpot, 1));
        }
        form.OtherHotSpots = otherHotSpots;
        form.ShowDialog();
        if (form.DialogResult == DialogResult.OK)
        {
          var newHotSpot = form.SelectedHotSpot;
          if (isAdd)
          {
            _hotSpots.Add(newHotSpot);
          }
          else if (form.WantsDelete)
          {
            _hotSpots.Remove(existingHotSpot);
          }
          else
          {
            // Replacing the entry at its old index keeps the list order, so an edit does not move
            // the hot spot to the end.
            var index = _hotSpots.IndexOf(existingHotSpot);
            if (index >= 0)
            {
              _hotSpots[index] = newHotSpot;
            }
          }
          // Set for add, edit and delete alike, but only when the dialog returns OK.
          _changedHotSpots = true;
        }
      }
    }

    #region Dispose
    // **************************************************
    protected override void Dispose(bool disposing)
    {
      // The retriever may already have been disposed and cleared by OwnerAccepted or
      // OwnerCanceled; the null check keeps it from being disposed twice.
      if (disposing)
      {
        if (components != null)
        {
          components.Dispose();
        }
        if (_statusRetriever != null)
        {
          _statusRetriever.Dispose();
          _statusRetriever = null;
        }
      }

      base.Dispose(disposing);
    }

    #endregion

    #region Designer code

    /// <summary>
    /// Controls created and laid out by InitializeComponent; the handlers above hold their values
    /// between a status reply and OwnerAccepted.
    /// </summary>
    private Button buttonRenew;
    private Label isPlayerRunningLabel;
    private Button buttonReboot;
    private GroupBox volumeGroupBox;

    private GroupBox dailyScheduleGroupBox;
    private CheckBox _powerOnAutoAdjustCheckBox;
    private TextBox txtAutoPlayerReboot;
    private CheckBox checkForUpdatesCheckBox;
    private TextBox checkForUpdatesTextBox;
    private CheckBox chkAutoPlayerReboot;
    private ComboBox cboDisplayPowerOffStart;
    private ComboBox cboDisplayPowerOffEnd;
    private Label lblDisplayOffEnd;
    private CheckBox chkAutoDisplayPower;
    private IContainer components;
    private Button buttonCheckForUpdateNow;
    private GroupBox playerConfigurationGroupBox;
    private Label screenSizeLabel;
    private TextBox configurationAccessCodeTextBox;
    private Label configurationAccessCodeLabel;
    private Label speedLabel;
    private TrackBar tickerSpeedTrackBar;
    /// <summary>
    /// Holds every player control except the license button and the status label, so disabling it
    /// blocks all edits at once while those two stay outside.
    /// </summary>
    private Panel controlPanel;
    private Button buttonPower;
    private Label monitorSerialNumberLabel;
    private TextBox monitorSerialNumberTextBox;
    private Label monitorVideoInputLabel;
    private ComboBox monitorVideoInputComboBox;
    private TrackBar trackVolume;
    private NumericUpDown spinVolume;
    private Button hotSpotsButton;
    private ContextMenuStrip hotSpotsMenuStrip;

    // ***************************************************************
    private void InitializeComponent()
    {
      components = new System.ComponentModel.Container();
      buttonRenew = new Button();
      isPlayerRunningLabel = new Label();
      buttonReboot = new Button();
      volumeGroupBox = new GroupBox();
      monitorSerialNumberLabel = new Label();
      monitorSerialNumberTextBox = new TextBox();
      monitorVideoInputLabel = new Label();
      monitorVideoInputComboBox = new ComboBox();
      trackVolume = new TrackBar();
      spinVolume = new NumericUpDown();
      dailyScheduleGroupBox = new GroupBox();
      _powerOnAutoAdjustCheckBox = new CheckBox();
      txtAutoPlayerReboot = new TextBox();
      checkForUpdatesCheckBox = new CheckBox();
      checkForUpdatesTextBox = new TextBox();
      chkAutoPlayerReboot = new CheckBox();
      cboDisplayPowerOffStart = new ComboBox();
      cboDisplayPowerOffEnd = new ComboBox();
      lblDisplayOffEnd = new Label();
      chkAutoDisplayPower = new CheckBox();
      buttonCheckForUpdateNow = new Button();
      playerConfigurationGroupBox = new GroupBox();
      hotSpotsButton = new Button();
      screenSizeLabel = new Label();
      configurationAccessCodeTextBox = new TextBox();
      configurationAccessCodeLabel = new Label();
      speedLabel = new Label();
      tickerSpeedTrackBar = new TrackBar();
      controlPanel = new Panel();
      buttonPower = new Button();
      hotSpotsMenuStrip = new ContextMenuStrip(components);
      volumeGroupBox.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize) (trackVolume)).BeginInit();
      ((System.ComponentModel.ISupportInitialize) (spinVolume)).BeginInit();
      dailyScheduleGroupBox.SuspendLayout();
      playerConfigurationGroupBox.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize) (tickerSpeedTrackBar)).BeginInit();
      controlPanel.SuspendLayout();
      SuspendLayout();
      // 
      // buttonRenew
      // 
      buttonRenew.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
      buttonRenew.Location = new System.Drawing.Point(327, 539);
      buttonRenew.Name = "buttonRenew";
      buttonRenew.Size = new System.Drawing.Size(132, 23);
      buttonRenew.TabIndex = 8;
      buttonRenew.Text = "Renew Player &License";
      buttonRenew.UseVisualStyleBackColor = true;
      buttonRenew.Click += buttonRenew_Click;
      // 
      // isPlayerRunningLabel
      // 
      isPlayerRunningLabel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
      isPlayerRunningLabel.Location = new System.Drawing.Point(0, 539);
      isPlayerRunningLabel.Margin = new Padding(2, 0, 2, 0);
      isPlayerRunningLabel.Name = "isPlayerRunningLabel";
      isPlayerRunningLabel.Size = new System.Drawing.Size(322, 23);
      isPlayerRunningLabel.TabIndex = 6;
      isPlayerRunningLabel.Text = "Why No Control";
      isPlayerRunningLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
      // 
      // buttonReboot
      // 
      buttonReboot.Location = new System.Drawing.Point(154, 3);
      buttonReboot.Name = "buttonReboot";
      buttonReboot.Size = new System.Drawing.Size(145, 23);
      buttonReboot.TabIndex = 1;
      buttonReboot.Text = "&Reboot Player Now";
      buttonReboot.UseVisualStyleBackColor = true;
      buttonReboot.Click += buttonReboot_Click;
      // 
      // volumeGroupBox
      // 
      volumeGroupBox.Controls.Add(monitorSerialNumberLabel);
      volumeGroupBox.Controls.Add(monitorSerialNumberTextBox);
      volumeGroupBox.Controls.Add(monitorVideoInputLabel);
      volumeGroupBox.Controls.Add(monitorVideoInputComboBox);
      volumeGroupBox.Controls.Add(trackVolume);
      volumeGroupBox.Controls.Add(spinVolume);
      volumeGroupBox.Enabled = false;
      volumeGroupBox.Location = new System.Drawing.Point(3, 32);
      volumeGroupBox.Name = "volumeGroupBox";
      volumeGroupBox.Size = new System.Drawing.Size(456, 135);
      volumeGroupBox.TabIndex = 10;
      volumeGroupBox.TabStop = false;
      volumeGroupBox.Text = "Volume";
      // 
      // monitorSerialNumberLabel
      // 
      monitorSerialNumberLabel.AutoSize = true;
      monitorSerialNumberLabel.Location = new System.Drawing.Point(5, 110);
      monitorSerialNumberLabel.Name = "monitorSerialNumberLabel";
      monitorSerialNumberLabel.Size = new System.Drawing.Size(107, 13);
      monitorSerialNumberLabel.TabIndex = 7;
      monitorSerialNumberLabel.Text = "Monitor serial number";
      monitorSerialNumberLabel.Visible = false;
      // 
      // monitorSerialNumberTextBox
      // 
      monitorSerialNumberTextBox.Enabled = false;
      monitorSerialNumberTextBox.Location = new System.Drawing.Point(153, 107);
      monitorSerialNumberTextBox.Name = "monitorSerialNumberTextBox";
      monitorSerialNumberTextBox.ReadOnly = true;
      monitorSerialNumberTextBox.Size = new System.Drawing.Size(294, 20);
      monitorSerialNumberTextBox.TabIndex = 8;
      monitorSerialNumberTextBox.TabStop = false;
      monitorSerialNumberTextBox.Visible = false;
      // 
      // monitorVideoInputLabel
      // 
      monitorVideoInputLabel.AutoSize = true;
      monitorVideoInputLabel.Location = new System.Drawing.Point(5, 70);
      monitorVideoInputLabel.Name = "monitorVideoInputLabel";
      monitorVideoInputLabel.Size = new System.Drawing.Size(97, 13);
      monitorVideoInputLabel.TabIndex = 5;
      monitorVideoInputLabel.Text = "Monitor video input";
      // 
      // monitorVideoInputComboBox
      // 
      monitorVideoInputComboBox.Enabled = false;
      monitorVideoInputComboBox.FormatString = "h:mm tt";
      monitorVideoInputComboBox.FormattingEnabled = true;
      monitorVideoInputComboBox.Location = new System.Drawing.Point(153, 67);
      monitorVideoInputComboBox.Name = "monitorVideoInputComboBox";
      monitorVideoInputComboBox.Size = new System.Drawing.Size(294, 21);
      monitorVideoInputComboBox.TabIndex = 6;
      monitorVideoInputComboBox.SelectedIndexChanged += MonitorVideoInputComboBox_Changed;
      // 
      // trackVolume
      // 
      trackVolume.Location = new System.Drawing.Point(6, 19);
      trackVolume.Maximum = 100;
      trackVolume.Name = "trackVolume";
      trackVolume.Size = new System.Drawing.Size(383, 45);
      trackVolume.TabIndex = 3;
      trackVolume.TickFrequency = 10;
      trackVolume.Scroll += trackVolume_Scroll;
      // 
      // spinVolume
      // 
      spinVolume.Location = new System.Drawing.Point(392, 19);
      spinVolume.Name = "spinVolume";
      spinVolume.Size = new System.Drawing.Size(55, 20);
      spinVolume.TabIndex = 4;
      spinVolume.TextAlign = HorizontalAlignment.Right;
      spinVolume.ValueChanged += spinVolume_ValueChanged;
      // 
      // dailyScheduleGroupBox
      // 
      dailyScheduleGroupBox.Controls.Add(_powerOnAutoAdjustCheckBox);
      dailyScheduleGroupBox.Controls.Add(txtAutoPlayerReboot);
      dailyScheduleGroupBox.Controls.Add(checkForUpdatesCheckBox);
      dailyScheduleGroupBox.Controls.Add(checkForUpdatesTextBox);
      dailyScheduleGroupBox.Controls.Add(chkAutoPlayerReboot);
      dailyScheduleGroupBox.Controls.Add(cboDisplayPowerOffStart);
      dailyScheduleGroupBox.Controls.Add(cboDisplayPowerOffEnd);
      dailyScheduleGroupBox.Controls.Add(lblDisplayOffEnd);
      dailyScheduleGroupBox.Controls.Add(chkAutoDisplayPower);
      dailyScheduleGroupBox.Location = new System.Drawing.Point(3, 331);
      dailyScheduleGroupBox.Name = "dailyScheduleGroupBox";
      dailyScheduleGroupBox.Size = new System.Drawing.Size(456, 129);
      dailyScheduleGroupBox.TabIndex = 30;
      dailyScheduleGroupBox.TabStop = false;
      dailyScheduleGroupBox.Text = "Daily Schedule";
      // 
      // _powerOnAutoAdjustCheckBox
      // 
      _powerOnAutoAdjustCheckBox.AutoSize = true;
      _powerOnAutoAdjustCheckBox.Location = new System.Drawing.Point(164, 48);
      _powerOnAutoAdjustCheckBox.Name = "_powerOnAutoAdjustCheckBox";
      _powerOnAutoAdjustCheckBox.Size = new System.Drawing.Size(141, 17);
      _powerOnAutoAdjustCheckBox.TabIndex = 8;
      _powerOnAutoAdjustCheckBox.Text = "Au&to adjust on power on";
      _powerOnAutoAdjustCheckBox.UseVisualStyleBackColor = true;
      _powerOnAutoAdjustCheckBox.CheckedChanged += _powerOnAutoAdjustCheckBox_CheckedChanged;
      // 
      // txtAutoPlayerReboot
      // 
      txtAutoPlayerReboot.Location = new System.Drawing.Point(178, 71);
      txtAutoPlayerReboot.Name = "txtAutoPlayerReboot";
      txtAutoPlayerReboot.Size = new System.Drawing.Size(100, 20);
      txtAutoPlayerReboot.TabIndex = 5;
      txtAutoPlayerReboot.TextChanged += txtAutoPlayerReboot_TextChanged;
      // 
      // checkForUpdatesCheckBox
      // 
      checkForUpdatesCheckBox.AutoSize = true;
      checkForUpdatesCheckBox.Location = new System.Drawing.Point(6, 99);
      checkForUpdatesCheckBox.Margin = new Padding(2);
      checkForUpdatesCheckBox.Name = "checkForUpdatesCheckBox";
      checkForUpdatesCheckBox.Size = new System.Drawing.Size(168, 17);
      checkForUpdatesCheckBox.TabIndex = 6;
      checkForUpdatesCheckBox.Text = "C&heck for software updates at";
      checkForUpdatesCheckBox.UseVisualStyleBackColor = true;
      checkForUpdatesCheckBox.CheckedChanged += checkForUpdatesCheckBox_CheckedChanged;
      // 
      // checkForUpdatesTextBox
      // 
      checkForUpdatesTextBox.Location = new System.Drawing.Point(178, 97);
      checkForUpdatesTextBox.Name = "checkForUpdatesTextBox";
      checkForUpdatesTextBox.Size = new System.Drawing.Size(100, 20);
      checkForUpdatesTextBox.TabIndex = 7;
      checkForUpdatesTextBox.TextChanged += checkForUpdatesTextBox_TextChanged;
      // 
      // chkAutoPlayerReboot
      // 
      chkAutoPlayerReboot.AutoSize = true;
      chkAutoPlayerReboot.Location = new System.Drawing.Point(6, 73);
      chkAutoPlayerReboot.Name = "chkAutoPlayerReboot";
      chkAutoPlayerReboot.Size = new System.Drawing.Size(128, 17);
      chkAutoPlayerReboot.TabIndex = 4;
      chkAutoPlayerReboot.Text = "Re&boot player daily at";
      chkAutoPlayerReboot.UseVisualStyleBackColor = true;
      chkAutoPlayerReboot.CheckedChanged += chkAutoPlayerReboot_CheckedChanged;
      // 
      // cboDisplayPowerOffStart
      // 
      cboDisplayPowerOffStart.Enabled = false;
      cboDisplayPowerOffStart.FormatString = "h:mm tt";
      cboDisplayPowerOffStart.FormattingEnabled = true;
      cboDisplayPowerOffStart.Location = new System.Drawing.Point(164, 22);
      cboDisplayPowerOffStart.Name = "cboDisplayPowerOffStart";
      cboDisplayPowerOffStart.Size = new System.Drawing.Size(105, 21);
      cboDisplayPowerOffStart.TabIndex = 1;
      cboDisplayPowerOffStart.SelectedIndexChanged += cboDisplayPowerOffStart_SelectedIndexChanged;
      cboDisplayPowerOffStart.TextChanged += TimeComboBox_TextChanged;
      cboDisplayPowerOffStart.Leave += TimeComboBox_Leave;
      // 
      // cboDisplayPowerOffEnd
      // 
      cboDisplayPowerOffEnd.Enabled = false;
      cboDisplayPowerOffEnd.FormatString = "h:mm tt";
      cboDisplayPowerOffEnd.FormattingEnabled = true;
      cboDisplayPowerOffEnd.Location = new System.Drawing.Point(295, 21);
      cboDisplayPowerOffEnd.Name = "cboDisplayPowerOffEnd";
      cboDisplayPowerOffEnd.Size = new System.Drawing.Size(105, 21);
      cboDisplayPowerOffEnd.TabIndex = 3;
      cboDisplayPowerOffEnd.SelectedIndexChanged += cboDisplayPowerOffEnd_SelectedIndexChanged;
      cboDisplayPowerOffEnd.TextChanged += TimeComboBox_TextChanged;
      cboDisplayPowerOffEnd.Leave += TimeComboBox_Leave;
      // 
      // lblDisplayOffEnd
      // 
      lblDisplayOffEnd.AutoSize = true;
      lblDisplayOffEnd.Enabled = false;
      lblDisplayOffEnd.Location = new System.Drawing.Point(274, 24);
      lblDisplayOffEnd.Name = "lblDisplayOffEnd";
      lblDisplayOffEnd.Size = new System.Drawing.Size(16, 13);
      lblDisplayOffEnd.TabIndex = 2;
      lblDisplayOffEnd.Text = "&to";
      // 
      // chkAutoDisplayPower
      // 
      chkAutoDisplayPower.AutoSize = true;
      chkAutoDisplayPower.Enabled = false;
      chkAutoDisplayPower.Location = new System.Drawing.Point(6, 23);
      chkAutoDisplayPower.Name = "chkAutoDisplayPower";
      chkAutoDisplayPower.Size = new System.Drawing.Size(153, 17);
      chkAutoDisplayPower.TabIndex = 0;
      chkAutoDisplayPower.Text = "Po&wer off display daily from";
      chkAutoDisplayPower.UseVisualStyleBackColor = true;
      chkAutoDisplayPower.CheckedChanged += chkAutoDisplayPower_CheckedChanged;
      // 
      // buttonCheckForUpdateNow
      // 
      buttonCheckForUpdateNow.Location = new System.Drawing.Point(305, 3);
      buttonCheckForUpdateNow.Name = "buttonCheckForUpdateNow";
      buttonCheckForUpdateNow.Size = new System.Drawing.Size(145, 23);
      buttonCheckForUpdateNow.TabIndex = 2;
      buttonCheckForUpdateNow.Text = "&Check for Update Now";
      buttonCheckForUpdateNow.UseVisualStyleBackColor = true;
      buttonCheckForUpdateNow.Click += buttonCheckForUpdate_Click;
      // 
      // playerConfigurationGroupBox
      // 
      playerConfigurationGroupBox.Controls.Add(hotSpotsButton);
      playerConfigurationGroupBox.Controls.Add(screenSizeLabel);
      playerConfigurationGroupBox.Controls.Add(configurationAccessCodeTextBox);
      playerConfigurationGroupBox.Controls.Add(configurationAccessCodeLabel);
      playerConfigurationGroupBox.Controls.Add(speedLabel);
      playerConfigurationGroupBox.Controls.Add(tickerSpeedTrackBar);
      playerConfigurationGroupBox.Location = new System.Drawing.Point(3, 172);
      playerConfigurationGroupBox.Margin = new Padding(2);
      playerConfigurationGroupBox.Name = "playerConfigurationGroupBox";
      playerConfigurationGroupBox.Padding = new Padding(2);
      playerConfigurationGroupBox.Size = new System.Drawing.Size(456, 154);
      playerConfigurationGroupBox.TabIndex = 20;
      playerConfigurationGroupBox.TabStop = false;
      playerConfigurationGroupBox.Text = "Player Configuration";
      // 
      // hotSpotsButton
      // 
      hotSpotsButton.Image = Properties.Resources.DownArrow;
      hotSpotsButton.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
      hotSpotsButton.Location = new System.Drawing.Point(8, 126);
      hotSpotsButton.Name = "hotSpotsButton";
      hotSpotsButton.Size = new System.Drawing.Size(94, 23);
      hotSpotsButton.TabIndex = 5;
      hotSpotsButton.Text = "&Hot Spots";
      hotSpotsButton.UseVisualStyleBackColor = true;
      hotSpotsButton.Click += hotSpotsButton_Click;
      // 
      // screenSizeLabel
      // 
      screenSizeLabel.AutoSize = true;
      screenSizeLabel.Location = new System.Drawing.Point(5, 73);
      screenSizeLabel.Name = "screenSizeLabel";
      screenSizeLabel.Size = new System.Drawing.Size(65, 13);
      screenSizeLabel.TabIndex = 2;
      screenSizeLabel.Text = "Screen size:";
      // 
      // configurationAccessCodeTextBox
      // 
      configurationAccessCodeTextBox.Location = new System.Drawing.Point(147, 100);
      configurationAccessCodeTextBox.Name = "configurationAccessCodeTextBox";
      configurationAccessCodeTextBox.Size = new System.Drawing.Size(81, 20);
      configurationAccessCodeTextBox.TabIndex = 4;
      configurationAccessCodeTextBox.TextChanged += accessCodeTextBox_TextChanged;
      // 
      // configurationAccessCodeLabel
      // 
      configurationAccessCodeLabel.AutoSize = true;
      configurationAccessCodeLabel.Location = new System.Drawing.Point(5, 103);
      configurationAccessCodeLabel.Name = "configurationAccessCodeLabel";
      configurationAccessCodeLabel.Size = new System.Drawing.Size(136, 13);
      configurationAccessCodeLabel.TabIndex = 3;
      configurationAccessCodeLabel.Text = "Configuration &access code:";
      // 
      // speedLabel
      // 
      speedLabel.AutoSize = true;
      speedLabel.Location = new System.Drawing.Point(5, 25);
      speedLabel.Name = "speedLabel";
      speedLabel.Size = new System.Drawing.Size(72, 13);
      speedLabel.TabIndex = 0;
      speedLabel.Text = "Ticker &speed:";
      // 
      // tickerSpeedTrackBar
      // 
      tickerSpeedTrackBar.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
      tickerSpeedTrackBar.Location = new System.Drawing.Point(110, 18);
      tickerSpeedTrackBar.Name = "tickerSpeedTrackBar";
      tickerSpeedTrackBar.Size = new System.Drawing.Size(341, 45);
      tickerSpeedTrackBar.TabIndex = 1;
      tickerSpeedTrackBar.ValueChanged += tickerSpeedTrackBar_ValueChanged;
      // 
      // controlPanel
      // 
      controlPanel.Controls.Add(playerConfigurationGroupBox);
      controlPanel.Controls.Add(buttonCheckForUpdateNow);
      controlPanel.Controls.Add(buttonPower);
      controlPanel.Controls.Add(dailyScheduleGroupBox);
      controlPanel.Controls.Add(volumeGroupBox);
      controlPanel.Controls.Add(buttonReboot);
      controlPanel.Location = new System.Drawing.Point(0, 0);
      controlPanel.Margin = new Padding(0);
      controlPanel.Name = "controlPanel";
      controlPanel.Size = new System.Drawing.Size(462, 536);
      controlPanel.TabIndex = 1;
      // 
      // buttonPower
      // 
      buttonPower.Enabled = false;
      buttonPower.Location = new System.Drawing.Point(3, 3);
      buttonPower.Name = "buttonPower";
      buttonPower.Size = new System.Drawing.Size(145, 23);
      buttonPower.TabIndex = 0;
      buttonPower.Text = "&Power On Display Now";
      buttonPower.UseVisualStyleBackColor = true;
      buttonPower.Click += buttonPower_Click;
      // 
      // hotSpotsMenuStrip
      // 
      hotSpotsMenuStrip.Name = "hotSpotsMenuStrip";
      hotSpotsMenuStrip.ShowImageMargin = false;
      hotSpotsMenuStrip.ShowItemToolTips = false;
      hotSpotsMenuStrip.Size = new System.Drawing.Size(36, 4);
      hotSpotsMenuStrip.Opening += hotSpotsMenuStrip_Opening;
      // 
      // PlayerControlControl
      // 
      AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      AutoScaleMode = AutoScaleMode.Font;
      Controls.Add(buttonRenew);
      Controls.Add(isPlayerRunningLabel);
      Controls.Add(controlPanel);
      Name = "PlayerControlControl";
      Size = new System.Drawing.Size(462, 565);
      volumeGroupBox.ResumeLayout(false);
      volumeGroupBox.PerformLayout();
      ((System.ComponentModel.ISupportInitialize) (trackVolume)).EndInit();
      ((System.ComponentModel.ISupportInitialize) (spinVolume)).EndInit();
      dailyScheduleGroupBox.ResumeLayout(false);
      dailyScheduleGroupBox.PerformLayout();
      playerConfigurationGroupBox.ResumeLayout(false);
      playerConfigurationGroupBox.PerformLayout();
      ((System.ComponentModel.ISupportInitialize) (tickerSpeedTrackBar)).EndInit();
      controlPanel.ResumeLayout(false);
      ResumeLayout(false);
    }

    #endregion
  }
}

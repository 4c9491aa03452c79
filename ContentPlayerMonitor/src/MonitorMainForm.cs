using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ContentManager.Util;
using ZalvaTro.ContentPlayerShared;

namespace ZalvaTro.ContentPlayerMonitor
{
    /// <summary>
    /// The monitor's window: the player profiles with the selected player's status, start and
    /// stop, and a status bar. Its title is the monitor window name the players look for; the
    /// work (tray icon, polling, restarts, window messages) is MonitorMainFormHelper's.
    /// </summary>
    public class MonitorMainForm : Form
    {
        private readonly IContainer _components = new Container();
        private readonly MonitoredPlayerViewModel _viewModel;
        private readonly Helper _helper;
        private readonly Timer _pollingTimer;
        private readonly ComboBox _profileComboBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 240 };
        private readonly Label _playerStatusLabel = new Label { AutoSize = true };
        private readonly Label _ipAddressLabel = new Label { AutoSize = true };
        private readonly Button _startButton = new Button { Text = "&Start", AutoSize = true };
        private readonly Button _stopButton = new Button { Text = "S&top", AutoSize = true };
        private readonly StatusStrip _statusStrip = new StatusStrip();
        private readonly ToolStripStatusLabel _statusBarLabel = new ToolStripStatusLabel();

        public MonitorMainForm(ContentPlayerMonitorCore core)
        {
            _viewModel = new MonitoredPlayerViewModel(core);
            _helper = new Helper(this, core, _viewModel);
            _pollingTimer = new Timer(_components);
            _pollingTimer.Tick += (sender, e) => _helper.PollingTimerTick();

            Text = ContentPlayerConstants.ContentPlayerMonitorWindowName();
            ClientSize = new Size(420, 160);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;

            var layout = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, Padding = new Padding(8) };
            var buttons = new FlowLayoutPanel { AutoSize = true };
            buttons.Controls.Add(_startButton);
            buttons.Controls.Add(_stopButton);
            layout.Controls.Add(_profileComboBox);
            layout.Controls.Add(_playerStatusLabel);
            layout.Controls.Add(buttons);
            layout.Controls.Add(_ipAddressLabel);
            _statusStrip.Items.Add(_statusBarLabel);
            Controls.Add(layout);
            Controls.Add(_statusStrip);

            _profileComboBox.SelectedIndexChanged += (sender, e) =>
            {
                if (_profileComboBox.SelectedItem is string profileName)
                {
                    _viewModel.SelectPlayerByProfileName(profileName);
                }
            };
            _startButton.Click += (sender, e) => _helper.StartPlayerFromUi();
            _stopButton.Click += (sender, e) => _helper.StopPlayerFromUi();
            _viewModel.PropertyChanged += ViewModel_PropertyChanged;

            _helper.Initialize();
            RefreshProfiles();
        }

        /// <summary>The helper, as the window runs it.</summary>
        public MonitorMainFormHelper MonitorHelper => _helper;

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action<object, PropertyChangedEventArgs>(ViewModel_PropertyChanged), sender, e);
                return;
            }

            switch (e.PropertyName)
            {
                case nameof(MonitoredPlayerViewModel.PlayerProfileNames):
                    RefreshProfiles();
                    break;
                case nameof(MonitoredPlayerViewModel.StatusBarText):
                    _statusBarLabel.Text = _viewModel.StatusBarText;
                    break;
                case nameof(MonitoredPlayerViewModel.IpAddress):
                    _ipAddressLabel.Text = "IP address: " + _viewModel.IpAddress;
                    break;
                default:
                    _playerStatusLabel.Text = _viewModel.SelectedPlayerStatusText;
                    _startButton.Enabled = _viewModel.IsStartEnabled;
                    _stopButton.Enabled = _viewModel.IsStopEnabled;
                    break;
            }
        }

        private void RefreshProfiles()
        {
            _profileComboBox.Items.Clear();
            foreach (string name in _viewModel.PlayerProfileNames ?? Enumerable.Empty<string>())
            {
                _profileComboBox.Items.Add(name);
            }
            if (_profileComboBox.Items.Count > 0)
            {
                _profileComboBox.SelectedIndex = 0;
            }
        }

        /// <summary>Stays hidden until the helper allows it (started minimized to the tray).</summary>
        protected override void SetVisibleCore(bool value)
        {
            base.SetVisibleCore(_helper.AllowVisible && value);
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            _helper.HandleCreated();
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            bool cancel = e.Cancel;
            _helper.WindowClosing(ref cancel);
            e.Cancel = cancel;
            base.OnFormClosing(e);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            _helper.WindowClosed();
            base.OnFormClosed(e);
        }

        protected override void WndProc(ref Message m)
        {
            bool handled = false;
            IntPtr result = _helper.HandleWndProc(m.HWnd, m.Msg, m.WParam, m.LParam, ref handled);
            if (handled)
            {
                m.Result = result;
                return;
            }
            base.WndProc(ref m);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>MonitorMainFormHelper over this WinForms window.</summary>
        private sealed class Helper : MonitorMainFormHelper
        {
            private readonly MonitorMainForm _form;

            public Helper(MonitorMainForm form, ContentPlayerMonitorCore core, MonitoredPlayerViewModel viewModel)
                : base(core, viewModel)
            {
                _form = form;
            }

            protected override IContainer Container => _form._components;

            protected override bool InvokeRequired => _form.InvokeRequired;

            protected override void BeginInvoke(Delegate method, params object[] args)
            {
                _form.BeginInvoke(method, args);
            }

            public override void InitializeMinimized()
            {
                _form.WindowState = FormWindowState.Minimized;
                _form.ShowInTaskbar = false;
            }

            public override void HideWindow()
            {
                _form.Hide();
            }

            protected override void InitializePollingTimer(TimeSpan interval)
            {
                _form._pollingTimer.Interval = (int)interval.TotalMilliseconds;
                _form._pollingTimer.Start();
            }

            protected override TimeSpan PollingTimerInterval => TimeSpan.FromMilliseconds(_form._pollingTimer.Interval);

            protected override void StopPollingTimer()
            {
                _form._pollingTimer.Stop();
            }

            protected override IntPtr Handle => _form.Handle;

            protected override void HandleShowWindow(bool firstTime)
            {
                _form.ShowInTaskbar = true;
                if (_form.WindowState == FormWindowState.Minimized)
                {
                    _form.WindowState = FormWindowState.Normal;
                }
                _form.Show();
                _form.Activate();
            }

            public void PollingTimerTick() => HandlePollingTimerTick();

            public void HandleCreated() => HandleHandleCreated();

            public void WindowClosing(ref bool cancel) => HandleWindowClosing(ref cancel);

            public void WindowClosed() => HandleWindowClosed();
        }
    }
}

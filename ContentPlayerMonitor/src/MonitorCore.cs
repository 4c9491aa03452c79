using System;
using System.Windows.Forms;
using ContentManager.Util;
using ZalvaTro.ContentPlayerShared;
using WindowState = ContentManager.DataModel.WindowState;

namespace ZalvaTro.ContentPlayerMonitor
{
    /// <summary>
    /// The monitor program's core: runs its window (MonitorMainForm) as a WinForms application.
    /// The player it starts and watches is the WPF player (Signage.exe beside this program).
    /// </summary>
    public class MonitorCore : ContentPlayerMonitorCore
    {
        private MonitorMainForm _mainForm;

        protected override string ApplicationExecutablePath => Application.ExecutablePath;

        protected override string ApplicationStartupPath => AppDomain.CurrentDomain.BaseDirectory;

        protected override string ApplicationProductName => ContentPlayerConstants.ContentPlayerMonitorProcessName;

        public override string ContentPlayerProcessName => ContentPlayerConstants.ContentPlayerProcessName;

        public override string ContentPlayerExeFileName => ContentPlayerConstants.ContentPlayerExeFileName;

        public override string ContentPlayerWindowClassPrefix => ContentPlayerUtil.WpfWindowClassNamePrefix;

        public override string ContentPlayerMonitorWindowClassPrefix => "WindowsForms";

        /// <summary>The monitor's window while the application runs.</summary>
        public MonitorMainForm MainForm => _mainForm;

        protected override void RunApplication()
        {
            _mainForm = new MonitorMainForm(this);
            Application.Run(_mainForm);
        }

        public override void ApplicationExit()
        {
            var form = _mainForm;
            if (form != null && form.IsHandleCreated && form.InvokeRequired)
            {
                form.BeginInvoke(new Action(ApplicationExit));
                return;
            }
            Application.Exit();
        }

        public override void ApplicationRestart()
        {
            Application.Restart();
        }

        /// <summary>The monitor window's state, handed to the monitor that a software update relaunches.</summary>
        protected override WindowState? MainWindowState
        {
            get
            {
                var form = _mainForm;
                if (form == null)
                {
                    return null;
                }
                return form.WindowState == FormWindowState.Minimized || !form.Visible ? WindowState.Minimized
                    : form.WindowState == FormWindowState.Maximized ? WindowState.Maximized
                    : WindowState.Normal;
            }
        }

        /// <summary>
        /// The players are left running: each is told of the update by the service and the
        /// relaunched monitor picks them up again.
        /// </summary>
        protected override void ExitForSoftwareUpdate()
        {
            ExitWithoutStoppingPlayer();
        }
    }
}

using System;
using System.Windows;
using System.Windows.Input;
using ContentManager.Util;
using ZalvaTro.ContentPlayerShared;
using ZalvaTro.WpfBridge;

namespace ZalvaTro.ContentPlayer
{
    /// <summary>
    /// The player program's core: runs the player's WPF window (a MainWindow hosted by
    /// MainWindowHelper), or the configuration dialog alone, and the splash, status, activation
    /// and waiting windows the core asks for.
    /// </summary>
    public class PlayerCore : ContentPlayerCore
    {
        private readonly AppCoreWpfHelper _appHelper = new AppCoreWpfHelper();
        private StatusWindow _statusWindow;

        protected override string ApplicationExecutablePath => System.Windows.Forms.Application.ExecutablePath;

        protected override string ApplicationStartupPath => _appHelper.ApplicationStartupPath;

        /// <summary>
        /// The player window's title for this profile, which a second start of the profile looks for to
        /// bring the running player to the front.
        /// </summary>
        protected override string ApplicationProductName => ContentPlayerConstants.ContentPlayerWindowName(ProfileName);

        public override string ContentPlayerProcessName => _appHelper.ContentPlayerProcessName;

        public override string ContentPlayerExeFileName => _appHelper.ContentPlayerExeFileName;

        public override string ContentPlayerWindowClassPrefix => _appHelper.ContentPlayerWindowClassPrefix;

        public override string ContentPlayerMonitorWindowClassPrefix => "WindowsForms";

        /// <summary>Made on the splash screen's own thread, which runs it until it is closed.</summary>
        protected override ISplashScreen CreateSplashScreen() => new SplashScreen();

        protected override void ShowStatusForm(string caption)
        {
            _statusWindow = new StatusWindow { Caption = caption, WindowStartupLocation = WindowStartupLocation.CenterScreen };
            _statusWindow.Show();
        }

        protected override void ShowContentPlayerConfigurationError(string message)
        {
            CloseStatusForm();
            MessageBox.Show(message, DefaultConfigurationDialogCaption, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        /// <summary>
        /// The configuration dialog alone (/cp:c): it is the application's only window.
        /// </summary>
        protected override void ShowConfigurationDialogAsMainForm()
        {
            var app = new App();
            var dialog = new ConfigurationDialog(this) { ViewModel = { IsStandalone = true, CanExitPlayer = false } };
            CloseStatusForm();
            app.Run(dialog);
        }

        /// <summary>
        /// The player's window: MainWindowHelper builds the player in it, and its first Loaded tells
        /// the core the player started.
        /// </summary>
        protected override void RunApplication()
        {
            var app = new App();
            _appHelper.ApplicationAvailable();

            var window = new MainWindow { Title = ApplicationProductName };
            var helper = new MainWindowHelper(this, window);
            window.Loaded += (s, e) => MainFormLoaded();
            helper.Initialize();
            app.Run(window);
        }

        protected override void HandleApplicationExit()
        {
            if (Application.Current != null)
                _appHelper.ApplicationExit();
        }

        protected override void HandleApplicationRestart()
        {
            if (Application.Current != null)
                _appHelper.ApplicationRestart();
        }

        /// <summary>
        /// Shutting the application down closes the player's window through its Closing and Closed
        /// handlers before the new process starts.
        /// </summary>
        protected override void HandleApplicationGracefullyRestart()
        {
            HandleApplicationRestart();
        }

        protected override bool WaitForDeploymentFile(string message)
        {
            return new WaitForDeploymentWindow(this, message).ShowDialog() == true;
        }

        public override void HideCursor()
        {
            Application.Current?.Dispatcher.BeginInvoke(new Action(() => Mouse.OverrideCursor = Cursors.None));
        }

        protected override IDeviceActivationControl CreateDeviceActivationControl()
        {
            return new DeviceActivationDialog { ViewModel = { LicenseActivator = LicenseActivator } };
        }

        private void CloseStatusForm()
        {
            _statusWindow?.Close();
            _statusWindow = null;
        }
    }
}

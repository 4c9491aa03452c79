using System;
using System.Windows;
using System.Windows.Controls;
using ZalvaTro.ContentPlayerShared;

namespace ZalvaTro.ContentPlayer
{
    /// <summary>
    /// Shown while the player has no deployment: the core's message and a Quit button. It closes
    /// with true once the service tells the player of an active deployment, with false on Quit.
    /// </summary>
    internal class WaitForDeploymentWindow : Window
    {
        private readonly ContentPlayerCore _core;

        public WaitForDeploymentWindow(ContentPlayerCore core, string message)
        {
            _core = core;
            Title = ContentManager.Util.ContentPlayerConstants.ContentPlayerAppName;
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;

            var quitButton = new Button { Content = "Quit", IsCancel = true, MinWidth = 80, Margin = new Thickness(12), HorizontalAlignment = HorizontalAlignment.Right };
            var panel = new StackPanel();
            panel.Children.Add(new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap, MaxWidth = 420, Margin = new Thickness(12) });
            panel.Children.Add(quitButton);
            Content = panel;

            _core.ActiveConfigurationChanged += Core_ActiveConfigurationChanged;
            Closed += (s, e) => _core.ActiveConfigurationChanged -= Core_ActiveConfigurationChanged;
        }

        private void Core_ActiveConfigurationChanged(object sender, ContentPlayerCore.ActiveConfigurationChangedEventArgs e)
        {
            // The deployment is fetched from the service first, as the player's window does on this event.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                _core.RefreshDeploymentConfigurations(TimeSpan.FromSeconds(30));
                if (IsVisible && _core.ActiveDeploymentConfiguration != null)
                    DialogResult = true;
            }));
        }
    }
}

/*
 * Code-behind for a WPF control that edits a ChannelConfigurationViewModel and forwards clicks on
 * deployment, cloud deployment, subscription, cache and purge controls to methods on that view
 * model. Setting ViewModel moves the PropertyChanged subscription to the new instance, makes it
 * the DataContext and hands its child view models to the two embedded controls. A change to
 * SelectedDeploymentRecurrence shows or hides the recurrence control. The constructor registers
 * with the default MvvmLight messenger so that purge-folder requests are answered with a folder
 * dialog, and Cleanup cleans up the view model and removes that registration.
 */
using System.Windows;
using System.Windows.Controls;

using ZalvaTro.PlayerManagerLink;
using ZalvaTro.UtilWpf;

using GalaSoft.MvvmLight.Messaging;

using Xceed.Wpf.Toolkit.Primitives;

namespace ZalvaTro.WpfBridge.Controls
{
    /// <summary>
    /// Interaction logic for ChannelConfigurationControl.xaml
    /// </summary>
    public partial class ChannelConfigurationControl : UserControl
    {
        /// <summary>
        /// Backing field for ViewModel; the click handlers read it directly, so they expect a view
        /// model to have been assigned.
        /// </summary>
        private ChannelConfigurationViewModel _viewModel;

        public ChannelConfigurationControl()
        {
            InitializeComponent();

            Messenger.Default.Register<ChannelConfigurationViewModel.GetPurgeContentFolderMessage>(this, HandleGetPurgeContentFolderMessage);
        }

        public ChannelConfigurationViewModel ViewModel
        {
            get => _viewModel;
            set
            {
                // Assigning the same instance again does nothing, so its PropertyChanged handler
                // is never attached twice.
                if (_viewModel != value)
                {
                    // The handler is removed from the old view model so that it stops updating
                    // this control once it is replaced.
                    if (_viewModel != null)
                        _viewModel.PropertyChanged -= ViewModel_PropertyChanged;

                    _viewModel = value;

                    if (_viewModel != null)
                        _viewModel.PropertyChanged += ViewModel_PropertyChanged;

                    DataContext = _viewModel;
                    // When the view model is cleared, the null-conditional passes null to the
                    // connection properties control.
                    _deploymentConnectionPropertiesControl.ViewModel = _viewModel?.DeploymentConnectionPropertiesViewModel;

                    // The new view model may already hold a recurrence, and PropertyChanged only
                    // reports later changes, so the recurrence control is synced here as well.
                    UpdateSelectedDeploymentRecurrenceViewModel();
                }
            }
        }

        private void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ChannelConfigurationViewModel.SelectedDeploymentRecurrence))
                UpdateSelectedDeploymentRecurrenceViewModel();
        }

        private void UpdateSelectedDeploymentRecurrenceViewModel()
        {
            var recurrenceViewModel = _viewModel?.SelectedDeploymentRecurrence;

            // The control is collapsed when no recurrence is selected or there is no view model at
            // all.
            _deploymentRecurrenceControl.Visibility = recurrenceViewModel == null ? Visibility.Collapsed : Visibility.Visible;
            _deploymentRecurrenceControl.ViewModel = recurrenceViewModel;
        }

        public void Cleanup()
        {
            ViewModel.Cleanup();
            Messenger.Default.Unregister(this);
        }

        private void UpdateDeploymentHyperlink_Click(object sender, RoutedEventArgs e)
        {
            // The event is marked handled so the hyperlink click stops routing, and only then is
            // the view model called.
            e.Handled = true;
            _viewModel.UpdateDeployment(wantRefresh: false);
        }

        private void RefreshDeploymentHyperlink_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            _viewModel.UpdateDeployment(wantRefresh: true);
        }

        private void UpdateCloudDeploymentHyperlink_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            _viewModel.UpdateCloudDeployment(wantRefresh: false);
        }

        private void RefreshCloudDeploymentHyperlink_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            _viewModel.UpdateCloudDeployment(wantRefresh: true);
        }

        private void DeploymentIdTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            var textBox = (TextBox)sender;
            // Assigning Text moves the caret, so its position is saved here and restored after the
            // scrubbed text is written back.
            var caretIdx = textBox.CaretIndex;
            textBox.Text = RemoteConnectionPropertiesViewModel.ScrubDeploymentId(textBox.Text);
            textBox.CaretIndex = caretIdx;
        }

        private void SubscriptionUpdateButton_Click(object sender, RoutedEventArgs e)
        {
            HandleSubscriptionUpdateOrRefreshButtonClick(e, wantRefresh: false);
        }

        private void SubscriptionRefreshButton_Click(object sender, RoutedEventArgs e)
        {
            HandleSubscriptionUpdateOrRefreshButtonClick(e, wantRefresh: true);
        }

        /// <summary>
        /// The original source must be a Button, or the cast throws; its DataContext is the grid
        /// row's item, and the method returns null when that item is not a SubscriptionViewModel.
        /// </summary>
        private static SubscriptionViewModel SubscriptionFromGridEvent(object originalSource)
        {
            return ((Button)originalSource).DataContext as SubscriptionViewModel;
        }

        private void HandleSubscriptionUpdateOrRefreshButtonClick(RoutedEventArgs e, bool wantRefresh)
        {
            var subscription = SubscriptionFromGridEvent(e.OriginalSource);

            // With no subscription found the event is left unhandled and keeps routing.
            if (subscription != null)
            {
                _viewModel.UpdateSubscription(subscription, wantRefresh);
                e.Handled = true;
            }
        }

        /// <summary>
        /// The polling and check-retry interval boxes are handled the same way when they lose
        /// focus, using the ValueRangeTextBox Value property.
        /// </summary>
        private void PollingIntervalTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            Presentation.RevertIfHasError((FrameworkElement)sender, ValueRangeTextBox.ValueProperty);
        }

        private void CheckRetryIntervalTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            Presentation.RevertIfHasError((FrameworkElement)sender, ValueRangeTextBox.ValueProperty);
        }

        private void ClearDiskCacheButton_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.ClearDiskCache();
        }

        private void PurgeContentNowHyperlink_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            _viewModel.PurgeContent();
        }

        /// <summary>
        /// Only NewPath is written, and only when the user presses OK, so a cancelled dialog leaves
        /// it unchanged; the default messenger delivers synchronously, so the sender can read it
        /// once Send returns.
        /// </summary>
        private void HandleGetPurgeContentFolderMessage(ChannelConfigurationViewModel.GetPurgeContentFolderMessage msg)
        {
            using (var dlg = new System.Windows.Forms.FolderBrowserDialog())
            {
                dlg.Description = "Select folder to store purged content files.";
                // The dialog opens at the current folder taken from the message.
                dlg.SelectedPath = msg.CurrPath;
                dlg.ShowNewFolderButton = true;

                if (System.Windows.Forms.DialogResult.OK == dlg.ShowDialog())
                {
                    msg.NewPath = dlg.SelectedPath;
                }
            }
        }
    } // eo class
}

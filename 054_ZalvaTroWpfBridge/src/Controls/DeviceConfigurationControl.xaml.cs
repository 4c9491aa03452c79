/*
 * Code-behind that builds a DeviceConfigurationViewModel from the view models of three child
 * connection-property controls and makes it the DataContext; those controls exist only after
 * InitializeComponent. Click handlers forward to view model methods and mark their events handled,
 * and the input and paste handlers limit some text boxes to digits. Cleanup releases the view
 * model and any messenger registrations for this control.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ZalvaTro.UtilWpf;

namespace ZalvaTro.WpfBridge.Controls;

/// <summary>
/// Interaction logic for DeviceConfigurationControl.xaml
/// </summary>
public partial class DeviceConfigurationControl
{
    #region Fields

    private readonly DeviceConfigurationViewModel _viewModel;

    #endregion
    #region Constructors

    public DeviceConfigurationControl()
    {
        InitializeComponent();

        _viewModel = new DeviceConfigurationViewModel(
            softwareUpdateRemoteConnectionPropertiesViewModel: _softwareUpdateConnectionPropertiesControl.ViewModel,
            zalvatroServicesRemoteConnectionPropertiesViewModel: _zalvatroServicesConnectionPropertiesControl.ViewModel,
            proxyRemoteConnectionPropertiesViewModel: _proxyConnectionPropertiesControl.ViewModel);

        DataContext = _viewModel;
    }

    #endregion
    #region Properties

    public DeviceConfigurationViewModel ViewModel => _viewModel;

    #endregion
    #region Methods

    public void Cleanup()
    {
        _viewModel.Cleanup();

        // Drops every messenger registration whose recipient is this control.
        GalaSoft.MvvmLight.Messaging.Messenger.Default.Unregister(this);
    }

    private void CheckForSoftwareUpdateNowHyperlink_Click(object sender, RoutedEventArgs e)
    {
        e.Handled = true;

        _viewModel.CheckForSoftwareUpdate();
    }

    private void DigitsOnlyInputHandler(object sender, TextCompositionEventArgs e)
    {
        // Blocks the typed text unless every character is a digit or a control character.
        e.Handled = !IsTextAllowed(e.Text);
    }

    private void DigitsOnlyPastingHandler(object sender, DataObjectPastingEventArgs e)
    {
        if (!e.DataObject.GetDataPresent(typeof(string)))
        {
            // A paste that carries no string data is cancelled outright.
            e.CancelCommand();
            return;
        }

        string text = (string)e.DataObject.GetData(typeof(string));
        if (IsTextAllowed(text))
        {
            return;
        }

        e.CancelCommand();
    }

    private bool IsTextAllowed(string text)
    {
        // "120" passes and "12a" fails. An empty string passes because TrueForAll holds on an
        // empty array.
        return Array.TrueForAll(text.ToCharArray(), c => char.IsDigit(c) || char.IsControl(c));
    }

    private void RefreshUnsupportedContentNowHyperlink_Click(object sender, RoutedEventArgs e)
    {
        e.Handled = true;

        _viewModel.RefreshUnsupportedContent();
    }

    private void RestServiceButton_Click(object sender, RoutedEventArgs e)
    {
        _viewModel.SubmitRestServiceCredentials();

        // Focus returns to the username box after the credentials are submitted.
        _restServiceUsernameTextBox.Focus();
    }

    private void UploadLogsNowHyperlink_Click(object sender, RoutedEventArgs e)
    {
        e.Handled = true;

        _viewModel.SendLogs();
    }

    private void UploadLogsToCloudNowHyperlink_Click(object sender, RoutedEventArgs e)
    {
        e.Handled = true;

        _viewModel.SendLogsToCloud();
    }

    private void SendLogsTimeWindowAddButton_Click(object sender, RoutedEventArgs e)
    {
        _viewModel.SendLogsTimeWindows.Add(new TimeWindowViewModel());

        e.Handled = true;
    }

    private void SendLogsTimeWindowRemoveButton_Click(object sender, RoutedEventArgs e)
    {
        // Each remove button's DataContext is the time window it belongs to. Any other source
        // removes nothing, but the event is still marked handled.
        if (e.Source is Button { DataContext: TimeWindowViewModel timeWindowViewModel })
            _viewModel.SendLogsTimeWindows.Remove(timeWindowViewModel);

        e.Handled = true;
    }

    private void UploadStatusNowHyperlink_Click(object sender, RoutedEventArgs e)
    {
        e.Handled = true;

        _viewModel.SendStatus();
    }

    private void TimeSpanTextBox_LostFocus(object sender, RoutedEventArgs e)
    {
        // The sender must be a FrameworkElement. When focus leaves, it is passed with
        // ValueRangeTextBox.ValueProperty to Presentation.RevertIfHasError.
        Presentation.RevertIfHasError((FrameworkElement)sender, Xceed.Wpf.Toolkit.Primitives.ValueRangeTextBox.ValueProperty);
    }

    public void UpdateCommandLineArgumentsText()
    {
        _viewModel.SetUpdaterCommandLineArguments();
    }

    #endregion
}

/*
 * Hosts the loader's main window. It sets up logging and restores the view model's state from an
 * XML string kept in application settings. It writes that state back when the window closes. The
 * view model asks for dialogs by raising events. Each handler shows a file, folder, SQL,
 * hosted-connection, credentials, value-mapping or message dialog. It writes the user's choice
 * into the event arguments and leaves them untouched if the user cancels.
 */
using System.IO;
using System.Reflection;
using System.Windows;
using System.Xml;
using ContentManager.UI;
using ContentManager.Util;
using ZALVATRO.CoreLogging;
using ZalvaTro.UtilWpf;
using ZalvaTro.UtilWpf.ViewModels;

namespace ContentManager.Loader;

public partial class MainWindow
{
    private MainWindowViewModel _viewModel;

    public MainWindow()
    {
        InitializeComponent();

        LoggingInitializer.InitializeFromConfigAssembly(Assembly.GetExecutingAssembly(), Paths.ContentManagerLogPath, true);

        Closing += MainWindow_Closing;

        _viewModel = new MainWindowViewModel();

        //Hack together some view state persistence. Should fallback to defaults easily, if anything is amiss.
        using (var stringReader = new StringReader(Loader.Properties.Settings.Default.ApplicationData))
        using (var reader = XmlReader.Create(stringReader))
        {
            try
            {
                _viewModel.ReadXml(reader);
            }
            catch
            {
                // If reading fails part way, the half-filled view model is discarded and replaced
                // with a new one.
                _viewModel = new MainWindowViewModel();
            }
        }

        // Handlers are attached only after the restore attempt, so they bind to whichever instance
        // survived it.
        _viewModel.ShowFileBrowseDialogRequested += viewModel_ShowFileBrowseDialogRequested;
        _viewModel.ShowFolderBrowseDialogRequested += viewModel_ShowFolderBrowseDialogRequested;
        _viewModel.ShowSqlDialogRequested += viewModel_ShowSqlDialogRequested;
        _viewModel.ShowHostedDialogRequested += viewModel_ShowHostedDialogRequested;
        _viewModel.ShowCredentialsDialogRequested += viewModel_ShowCredentialsDialogRequested;
        _viewModel.ShowValueMappingDialogRequested += viewModel_ShowValueMappingDialogRequested;
        _viewModel.ShowMessageBoxDialogRequested += viewModel_ShowMessageBoxDialogRequested;

        DataContext = _viewModel;
    }

    private void MainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
    {
        using (var stringWriter = new StringWriter())
        using (var writer = XmlWriter.Create(stringWriter))
        {
            try
            {
                _viewModel.WriteXml(writer);
                // Flush pushes buffered XML into the StringWriter. Without it, ToString could
                // return an incomplete document.
                writer.Flush();
                Loader.Properties.Settings.Default.ApplicationData = stringWriter.ToString();
            }
            catch
            {
                // When writing fails, an empty string is stored instead of a partial document.
                Loader.Properties.Settings.Default.ApplicationData = "";
            }
            finally
            {
                // This runs whether or not writing succeeded, so the settings are saved on every
                // close.
                Loader.Properties.Settings.Default.Save();
            }
        }
    }

    private void viewModel_ShowValueMappingDialogRequested(object sender, PropertyMappingEventArgs e)
    {
        var dialog = new ValueMappingDialog(e.ViewModel)
        {
            Owner = this,
            WindowStartupLocation = WindowStartupLocation.CenterOwner
        };

        dialog.ShowDialog();
    }

    private void viewModel_ShowFolderBrowseDialogRequested(object sender, ShowBrowseDialogEventArgs e)
    {
        using (var dialog = new System.Windows.Forms.FolderBrowserDialog())
        {
            // The result of GetIWin32Window is passed as the owner of the Windows Forms dialog.
            // Path changes only when the user presses OK.
            if (dialog.ShowDialog(this.GetIWin32Window()) == System.Windows.Forms.DialogResult.OK)
                e.Path = dialog.SelectedPath;
        }
    }

    private void viewModel_ShowFileBrowseDialogRequested(object sender, ShowBrowseDialogEventArgs e)
    {
        var dialog = new Microsoft.Win32.OpenFileDialog();
        var result = dialog.ShowDialog(this);
        // ShowDialog returns a nullable bool, and only an explicit true copies the chosen file
        // name.
        if (result.HasValue && result.Value)
            e.Path = dialog.FileName;
    }

    private void viewModel_ShowSqlDialogRequested(object sender, ShowSqlDialogEventArgs e)
    {
        var options = DataConnectionLoadOptions.All;
        var settings = new DataSourceConfiguration();
        var dialog = new DataConnectionConfiguration();

        DataConnectionProperties properties = default;
        // The three connection values are copied only when the dialog reports success. Otherwise
        // the event arguments stay as they were.
        if (dialog.NewConnectionProperties(null, options, settings, out properties))
        {
            e.ConnectionString = properties.ConnectionString;
            e.DataSourceName = properties.DataSourceName;
            e.DataProviderName = properties.DataProviderName;
        }
    }

    private void viewModel_ShowHostedDialogRequested(object sender, ShowSqlDialogEventArgs e)
    {
        // The dialog is built with the view model's ClientFactory and is disposed after use. Only
        // OK sets the connection string, taken from the connection's FullPath.
        using (var dialog = new HostedConnectionPropertiesDialog(_viewModel.ClientFactory))
        {
            if (dialog.ShowDialog(this.GetIWin32Window()) == System.Windows.Forms.DialogResult.OK)
                e.ConnectionString = dialog.ConnectionInfo.FullPath;
        }
    }

    private void viewModel_ShowCredentialsDialogRequested(object sender, ShowCredentialsDialogEventArgs e)
    {
        var dialog = new CredentialsDialog();
        dialog.Owner = this;
        // ShowDialog returns true only when the dialog's button set DialogResult. Closing the
        // dialog any other way leaves both credentials unset.
        if (dialog.ShowDialog() == true)
        {
            e.Password = dialog.ViewModel.Password;
            e.Username = dialog.ViewModel.Username;
        }
    }

    private void viewModel_ShowMessageBoxDialogRequested(object sender, ShowMessageBoxDialogEventArgs e)
    {
        var result = MessageBox.Show(e.Message, e.Caption, MessageBoxButton.YesNo);
        // Result is only ever set to true here. A No answer leaves whatever value it already held.
        if (result == MessageBoxResult.Yes)
            e.Result = true;
    }

    private void CloseButton_Click(object sender, RoutedEventArgs e)
    {
        this.Close();
    }
}

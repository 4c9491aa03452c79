using System;
using ContentManager.UI.DynamicUrls;
using ZalvaTro.UtilWpf;

namespace ContentManager.UI.Settings
{
    /// <summary>
    /// Interaction logic for Rs232ConfigurationDialog.xaml
    /// </summary>
    public partial class Rs232ConfigurationDialog
    {
        /// <summary>
        /// Initializes a new <see cref="Rs232ConfigurationDialog"/>.
        /// </summary>
        /// <param name="viewModel">Reference to <see cref="Rs232ConfigurationViewModel"/>.</param>
        /// <exception cref="ArgumentException">Thrown if viewModel is <c>null</c>.</exception>
        public Rs232ConfigurationDialog(Rs232ConfigurationViewModel viewModel) : this()
        {
            if (viewModel == null)
                throw new ArgumentException($@"A view model must be supplied.", nameof(viewModel));

            // Subscribed here and removed in Window_Closed so the view model does not keep this
            // window alive.
            viewModel.RequestUrl += ViewModel_RequestUrl;
            DataContext = viewModel;
        }

        private void ViewModel_RequestUrl(object sender, RequestUrlEventArgs e)
        {
            e.ViewModel.DialogCaption = "RS-232 Configuration URL";
            var dlg = new UrlBrowseDialog(e.ViewModel) { Owner = this };
            bool? result = dlg.ShowDialog();
            // A null result, from closing without a choice, counts the same as Cancel.
            if (result.HasValue && result.Value)
            {
                e.HasResult = true;
            }
        }

        /// <summary>
        /// Private so every dialog is built with a view model through the public constructor.
        /// </summary>
        private Rs232ConfigurationDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Ensures a WinForms window has a dimmed background when showing a WPF window over top it.
        /// </summary>
        /// <param name="control">WinForms window that is calling this form.</param>
        /// <returns><see langword="true"/> if the user click the OK button.</returns>
        public bool? ShowFromWinForms(System.Windows.Forms.Control control)
        {
            // Shows modally over the WinForms owner; returns true only when OK set DialogResult.
            return Presentation.ShowDialogFromWinForms(this, control);
        }

        private void OkButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Setting DialogResult closes the window; OK is only enabled when CanApplyChanges is
            // true.
            DialogResult = true;
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            ((Rs232ConfigurationViewModel) DataContext).RequestUrl -= ViewModel_RequestUrl;
        }
    }
}

/*
 * Hosts the RS-232 configuration view model in a modal dialog and answers its URL requests. When
 * the view model raises RequestUrl, a UrlBrowseDialog owned by this window is opened with the
 * nested view model and the user settings, and e.HasResult is set only when the user confirms it.
 * The OK button closes the dialog with a true result, and the Closed handler detaches the
 * RequestUrl subscription made in the constructor.
 */
using ContentManager.UI.Shared.Settings;
using ContentManager.UI.ViewModels.Settings;
using ContentManager.UI.Wpf.DynamicUrls;
using ZalvaTro.UtilWpf;
using System;
using System.Windows;
using System.Windows.Controls;

namespace ContentManager.UI.Wpf.Settings
{
    public partial class Rs232ConfigurationDialog
    {
        public Rs232ConfigurationDialog(Rs232ConfigurationViewModel viewModel, IUserSettings userSettings)
            : this()
        {
            // Settings are checked first, so a null userSettings throws ArgumentNullException even
            // when the view model is null as well.
            Settings = userSettings ?? throw new ArgumentNullException(nameof(userSettings));

            if (viewModel is null) throw new ArgumentException("A view model must be supplied.", nameof(viewModel));
            viewModel.RequestUrl += ViewModel_RequestUrl;

            DataContext = viewModel;
        }

        /// <summary>
        /// Passed on to each URL dialog opened by the RequestUrl handler.
        /// </summary>
        private IUserSettings Settings { get; }

        private void ViewModel_RequestUrl(object sender, RequestUrlEventArgs e)
        {
            // The caption is set on the nested view model before the URL dialog is built from it.
            e.ViewModel.DialogCaption = "RS-232 Configuration URL";

            var requestUrlDialog = new UrlBrowseDialog(e.ViewModel, Settings)
            {
                Owner = this
            };

            bool? result = requestUrlDialog.ShowDialog();
            // Only a confirmed dialog sets HasResult; false or null leaves it unchanged.
            if (result.HasValue && result.Value)
            {
                e.HasResult = true;
            }
        }

        private Rs232ConfigurationDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shows this window in the foreground as a modal dialog, and in relation to the parent window, from a WinForms context.
        /// </summary>
        public new bool? ShowFromWinForms(System.Windows.Forms.Control control)
        {
            return this.ShowDialogFromWinForms(control);
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a modally shown window closes it and makes the show call
            // return true.
            DialogResult = true;
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            ((Rs232ConfigurationViewModel)DataContext).RequestUrl -= ViewModel_RequestUrl;
        }
    }
}

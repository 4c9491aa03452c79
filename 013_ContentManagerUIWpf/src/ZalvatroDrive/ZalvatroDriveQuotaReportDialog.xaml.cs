/*
 * Shows a quota report window bound to a view model. Loading the window starts the view model's
 * report fetch, and the window can be shown modally over a WinForms control.
 */
using System;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;
using ZalvaTro.UtilWpf.ViewModels;
using Xceed.Wpf.Toolkit;
using ContentManager.UI.ViewModels.ZalvatroDrive;
using TextBlock = System.Windows.Controls.TextBlock;
using Window = System.Windows.Window;

namespace ContentManager.UI.Wpf.ZalvatroDrive
{
    /// <summary>
    /// Interaction logic for ZalvatroDriveQuotaReportDialog.xaml
    /// </summary>
    public partial class ZalvatroDriveQuotaReportDialog 
    {
        private readonly ZalvatroDriveQuotaReportViewModel _viewModel;

        #region Constructors

        public ZalvatroDriveQuotaReportDialog(ZalvatroDriveQuotaReportViewModel viewModel)
            : this()
        {
            // A null view model throws ArgumentException, not ArgumentNullException, before
            // DataContext is set.
            _viewModel = viewModel
                ?? throw new ArgumentException("A view model must be supplied.", "viewModel");
            DataContext = viewModel;
        }

        private ZalvatroDriveQuotaReportDialog()
        {
            InitializeComponent();
        }

        #endregion

        #region Public Methods

        public bool? ShowFromWinForms(Control control)
        {
            return ZalvaTro.UtilWpf.Presentation.ShowDialogFromWinForms(this, control);
        }

        #endregion

        #region Event Handlers

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The fetch is started without being awaited, so loading finishes at once and this
            // handler never sees the fetch's outcome.
            _viewModel.FetchQuotaReportAsync();
        }

        #endregion
    }
}

/*
 * Code-behind for the WPF import-locations dialog, laid out like the export dialog. It binds
 * ImportLocationsViewModel as the DataContext and closes when any CloseDialogMessage arrives
 * through the default Messenger, using that message's DialogResult. It unregisters on close, and
 * ShowFromWinForms opens it modally over a Windows Forms control.
 */
using System.Windows.Forms;
using System.Windows.Interop;

using ContentManager.UI.Controls;

using ZalvaTro.UtilWpf;

using GalaSoft.MvvmLight.Messaging;

using UserControl = System.Windows.Controls.UserControl;

namespace ContentManager.UI.Wayfinding
{
    /// <summary>
    /// Interaction logic for import locations dialog.
    /// </summary>
    internal partial class ImportLocationsDialog
    {
        public ImportLocationsDialog()
        {
            InitializeComponent();
            // Without a token, this dialog receives close messages from any sender on the default
            // Messenger.
            Messenger.Default.Register<CloseDialogMessage>(this, HandleCloseMessage);
        }

        public ImportLocationsViewModel ViewModel
        {
            get => DataContext as ImportLocationsViewModel;
            set => DataContext = value;
        }

        private void HandleCloseMessage(CloseDialogMessage msg)
        {
            DialogResult = msg.DialogResult;
        }

        protected override void OnClosed(System.EventArgs e)
        {
            // Stops message delivery once the window is closed.
            Messenger.Default.Unregister(this);
            base.OnClosed(e);
        }

        public bool? ShowFromWinForms(Control control)
            => Presentation.ShowDialogFromWinForms(this, control);
    }
}

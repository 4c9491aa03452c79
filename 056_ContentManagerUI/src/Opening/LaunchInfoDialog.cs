/*
 * Shows a read-only RTF notice at most once per CurrentVersion value. The shown version is
 * recorded in user settings before the modal dialog opens.
 */
using System.Windows.Forms;

using ContentManager.UI.Properties;

namespace ContentManager.UI.Opening
{
    public partial class LaunchInfoDialog : Form
    {
        private const int CurrentVersion = 1;

        public static void ShowInfoDialog(IWin32Window owner)
        {
            // Example: a stored 0 is below 1, so the setting becomes 1 and the dialog shows. Later
            // calls see 1 < 1 as false and return without showing anything.
            if (Properties.Settings.Default.LaunchInfoDialogVersion < CurrentVersion)
            {
                Properties.Settings.Default.LaunchInfoDialogVersion = CurrentVersion;
                new LaunchInfoDialog().ShowDialog(owner);
            }
        }

        private LaunchInfoDialog()
        {
            InitializeComponent();

            // initialize the rich text control
            this.richTextBox.Rtf = Properties.Resources.LaunchInfo_rtf;
        }
    }
}

/*
 * Edits the per-user advertising options: the constructor copies the stored AdvertisingSettings
 * values into the controls, the browse buttons fill the path boxes, and the OK handler writes
 * every value back and saves. The check box enables or disables the custom XSLT controls through
 * OnStateChanged, and the variance box keeps OK disabled while its text does not convert to a
 * decimal.
 */
using System;
using System.Windows.Forms;


using ContentManager.UI.Advertising;

namespace ContentManager.UI.Advertising
{
    using ContentManager.UI.Forms;
    public partial class AdvertiserOptionsDialog : Form
    {
        public AdvertiserOptionsDialog()
        {
            InitializeComponent();
            PopulateDialogFromSettings();
            // This call is needed even though CheckedChanged also calls OnStateChanged. When the
            // stored file name is empty, Checked stays false, no change event fires, and the XSLT
            // controls would otherwise keep their designer-enabled state.
            OnStateChanged();
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            // Check if we need to keep an XSLT file.
            if (this.chkUseCustomXsltFile.Checked)
            {
                AdvertisingSettings.Default.CustomXsltFileName = txtCustomXsltFile.Text;
            }
            else
            {
                // PopulateDialogFromSettings treats an empty name as meaning no custom file, so
                // the box comes back unchecked next time and any typed path is dropped.
                AdvertisingSettings.Default.CustomXsltFileName = String.Empty;
            }

            // Only these two strings are written. On reading, anything other than exactly
            // "Calendar" selects the broadcast option.
            AdvertisingSettings.Default.PreferredCalendar =
                btnCalendarMonth.Checked ? "Calendar" : "Standard Broadcast";
            AdvertisingSettings.Default.ReportsFolder = txtFolderForReports.Text;
            AdvertisingSettings.Default.ExportsFolder = txtFolderForExports.Text;
            AdvertisingSettings.Default.AllowableVariance = Convert.ToDecimal(txtAllowableVariance.Text);
            // Save persists the user-scoped values. Without it, the changes live only in the
            // shared Default instance for this run.
            AdvertisingSettings.Default.Save();

            Close();
        }
        /// <summary>
        /// Method to populate the dialog settings using values stored in AdvertisingSettings.
        /// </summary>
        private void PopulateDialogFromSettings()
        {
            txtCustomXsltFile.Text = AdvertisingSettings.Default.CustomXsltFileName;
            chkUseCustomXsltFile.Checked = !String.IsNullOrEmpty(txtCustomXsltFile.Text);

            string preferredCalendar = AdvertisingSettings.Default.PreferredCalendar;
            // An empty stored value falls back to the calendar month, which matches the setting's
            // declared default.
            if (String.IsNullOrEmpty(preferredCalendar))
            {
                preferredCalendar = "Calendar";
            }
            if (preferredCalendar.Equals("Calendar"))
            {
                btnCalendarMonth.Checked = true;
                btnStandardBroadcastMonth.Checked = false;
            }
            else
            {
                btnCalendarMonth.Checked = false;
                btnStandardBroadcastMonth.Checked = true;
            }

            txtFolderForReports.Text = AdvertisingSettings.Default.ReportsFolder;
            txtFolderForExports.Text = AdvertisingSettings.Default.ExportsFolder;
            // Assigning Text raises TextChanged, because a decimal's text is never empty and so
            // always differs from the initial empty box. That event sets OK's enabled state from
            // this value.
            txtAllowableVariance.Text = AdvertisingSettings.Default.AllowableVariance.ToString();
        }
        private void chkUseCustomXsltFile_CheckedChanged(object sender, EventArgs e)
        {
            OnStateChanged();
        }

        private void btnSearchXsltFile_Click(object sender, EventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            // The dialog opens at the current path. FilterIndex is 1-based, so the *.xsl filter is
            // shown first.
            openFileDialog.FileName = txtCustomXsltFile.Text;
            openFileDialog.Filter = @"XSL Transform (*.xsl)|*.xsl|All files (*.*)|*.*";
            openFileDialog.FilterIndex = 1;

            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                // The path changes only when the user confirms, so cancelling keeps the old one.
                txtCustomXsltFile.Text = openFileDialog.FileName;
            }
        }

        private void btnSearchReportsFolder_Click(object sender, EventArgs e)
        {
            string folderBrowserDescription = @"Select the folder that will contain the Audit Summary Report documents.";
            string initialPath = !String.IsNullOrEmpty(txtFolderForReports.Text) ? txtFolderForReports.Text : null;

            string folderName;
            if (DialogHelper.ShowFolderBrowserDialog(folderBrowserDescription, true, initialPath, this, out folderName))
            {
                txtFolderForReports.Text = folderName;
            }
        }
         
        private void btnSearchFolderForExports_Click(object sender, EventArgs e)
        {
            string folderBrowserDescription = @"Select the folder that will contain the Audit Summary Export documents.";
            string initialPath = !String.IsNullOrEmpty(txtFolderForExports.Text) ? txtFolderForExports.Text : null;

            string folderName;
            if (DialogHelper.ShowFolderBrowserDialog(folderBrowserDescription, true, initialPath, this, out folderName))
            {
                txtFolderForExports.Text = folderName;
            }
        }

        private void txtAllowableVariance_TextChanged(object sender, EventArgs e)
        {
            bool allowVariance = true;
            try
            {
                // Convert.ToDecimal parses with the current culture and throws on empty or
                // non-numeric text. For example, "" or "5%" disables OK, while "2.5" enables it
                // under a culture that uses '.' as the decimal separator.
                Decimal test = Convert.ToDecimal(txtAllowableVariance.Text);
            }
            catch (Exception)
            {
                allowVariance = false;
            }
            btnOk.Enabled = allowVariance;

        }
        /**
         * Method for setting the enabled state of the buttons based on the state of checkboxes we're using.
         */
        private void OnStateChanged()
        {
            // The label, box and browse button all follow the check box, so a path can be entered
            // only while a custom file is chosen.
            lblCustomXsltFile.Enabled = chkUseCustomXsltFile.Checked;
            txtCustomXsltFile.Enabled = chkUseCustomXsltFile.Checked;
            btnSearchXsltFile.Enabled = chkUseCustomXsltFile.Checked;
       }
    }
}

/*
 * Shows save and open file dialogs preset for CSV files and returns the chosen path through an out
 * parameter. The first save variant uses the Microsoft.Win32 dialog and passes its nullable result
 * straight back. The other two use WinForms dialogs, dispose them on exit, and return true only
 * when the user confirms.
 */
using System.Windows.Forms;

namespace ContentManager.UI.Forms
{
    public static class ExportToCsvUtils
    {
        public static bool? ShowSaveFileDialog(string caption, string defaultFileName, out string savedFilePath)
        {
            // savedFilePath stays empty unless the dialog returns true; a false or null result is
            // returned as is.
            savedFilePath = string.Empty;

            var dlg = new Microsoft.Win32.SaveFileDialog
            {
                Title = caption,
                FileName = defaultFileName,
                DefaultExt = ".csv",
                Filter = "Comma separated files (.csv)|*.csv;*.txt|All Files|*.*",
                CheckPathExists = true,
                OverwritePrompt = true
            };
            var result = dlg.ShowDialog();
            if (result == true)
                savedFilePath = dlg.FileName;
            return result;
        }
        
        public static bool ShowWinFormsSaveFileDialog(string caption, out string fileName)
        {
            using var dialog = new SaveFileDialog();

            dialog.DefaultExt = ".csv";
            dialog.Filter = "CSV files (*.csv;*.txt)|*.csv;*.txt|All files (*.*)|*.*";
            dialog.FilterIndex = 0;
            dialog.OverwritePrompt = true;
            dialog.Title = caption;

            if (dialog.ShowDialog() == DialogResult.OK)
            {
                fileName = dialog.FileName;
                return true;
            }

            // On cancel this sets fileName to null, unlike ShowSaveFileDialog, which leaves an
            // empty string.
            fileName = null;
            return false;
        }

        public static bool ShowWinFormsOpenFileDialog(string caption, out string fileName)
        {
            using var dialog = new OpenFileDialog();

            // The dialog itself rejects names of missing files, so a confirmed path named an
            // existing file at the moment it was chosen.
            dialog.CheckFileExists = true;
            dialog.CheckPathExists = true;
            dialog.DefaultExt = ".csv";
            dialog.Filter = "CSV files (*.csv;*.txt)|*.csv;*.txt|All files (*.*)|*.*";
            dialog.FilterIndex = 0;
            dialog.Multiselect = false;
            dialog.Title = caption;

            if (dialog.ShowDialog() == DialogResult.OK)
            {
                fileName = dialog.FileName;
                return true;
            }

            fileName = null;
            return false;
        }
    }
}

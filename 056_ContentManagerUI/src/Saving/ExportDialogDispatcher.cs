/*
 * Implements the export dialogs with WinForms: a missing-files form, a save-file prompt and a
 * selection dialog for templates or contents. The show methods open their dialog modally and
 * return true only for an OK result. They hand back results through out parameters, which are read
 * before the dialog is disposed.
 */
using System.Drawing;
using System.Windows.Forms;
using ContentManager.DataModel;

namespace ContentManager.UI.Saving
{
    public class ExportDialogDispatcher : IExportDialogDispatcher
    {
        public ExportDialogDispatcher(Form owner)
        {
            Owner = owner;
        }

        /// <summary>
        /// excludeItems is read from the form whichever button closed it; callers use it only when
        /// the result is true.
        /// </summary>
        public bool ShowMissingFilesDialog(IDictionary<Content, IEnumerable<string>> items, out bool excludeItems)
        {
            var success = false;
            excludeItems = false;
            using (var missingFilesDialog = new MissingFilesForm(items))
            {
                success = missingFilesDialog.ShowDialog() == DialogResult.OK;
                excludeItems = missingFilesDialog.ExcludeItems;
            }
            return success;
        }

        public bool SaveFile(string filter, string defaultExt, string title, out string? saveFilepath)
        {
            // Delegates to DialogHelper and parents the prompt to the owner form.
            return DialogHelper.SaveFile(filter, defaultExt, title, null, Owner, out saveFilepath);
        }

        public bool ShowExportTemplateLibraryDialog(IEnumerable<FormatTemplate>? inputItems, out IEnumerable<FormatTemplate>? selectedItems)
        {
            var success = false;
            selectedItems = null;

            var exportLibraryViewModel = new ExportTemplateCandidatesViewModel(inputItems);
            using (var selectDialog = new SelectExportItemsDialog(exportLibraryViewModel))
            {
                selectDialog.ListBoxCaption = "Select templates to export:";

                success = selectDialog.ShowDialog() == DialogResult.OK;
                // The selection is copied even after a cancel, so selectedItems is non-null once
                // the dialog has been shown; callers check the return value before using it.
                selectedItems = new List<FormatTemplate>(exportLibraryViewModel.SelectedItems);
            }

            return success;
        }

        public bool ShowExportContentLibraryDialog(IEnumerable<Content>? inputItems, bool isWorkflowEnabled, out IEnumerable<Content>? selectedItems)
        {
            var success = false;
            selectedItems = null;

            // isWorkflowEnabled decides whether the listed names carry their workflow status.
            var exportLibraryViewModel = new ExportContentCandidatesViewModel(inputItems, isWorkflowEnabled);
            using (var selectDialog = new SelectExportItemsDialog(exportLibraryViewModel))
            {
                selectDialog.ListBoxCaption = "Select contents to export:";

                success = selectDialog.ShowDialog() == DialogResult.OK;
                // Copied while the view model still holds the ticks from the dialog that has just
                // closed.
                selectedItems = new List<Content>(exportLibraryViewModel.SelectedItems);
            }

            return success;
        }

        private Form Owner { get; }
    }
}

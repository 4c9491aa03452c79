/*
 * Declares the dialogs an export flow uses: a save-file prompt, pickers that narrow content or
 * template lists, and a dialog that maps each content item to a set of strings and reports whether
 * to exclude items.
 */
using System.Collections.Generic;
using ContentManager.DataModel;

namespace ContentManager.UI.Saving
{
    public interface IExportDialogDispatcher
    {
        bool SaveFile(string filter, string defaultExt, string title, out string saveFilepath);
        bool ShowExportContentLibraryDialog(IEnumerable<Content> inputItems, bool isWorkflowEnabled, out IEnumerable<Content> selectedItems);
        bool ShowExportTemplateLibraryDialog(IEnumerable<FormatTemplate> inputItems, out IEnumerable<FormatTemplate> selectedItems);
        bool ShowMissingFilesDialog(IDictionary<Content, IEnumerable<string>> items, out bool excludeItems);
    }
}

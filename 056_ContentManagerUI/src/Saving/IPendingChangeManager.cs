/*
 * Handles unsaved changes asynchronously and returns the dialog result; the flags govern what
 * happens on discard.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace ContentManager.UI.Saving
{
    public interface IPendingChangeManager
    {
        Task<DialogResult> HandlePendingChangesAsync(Func<Task> postDialogAction, bool doActionOnDiscardChanges, bool refreshOnDiscardChanges);
    }
}

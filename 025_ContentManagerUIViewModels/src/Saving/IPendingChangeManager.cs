using System;
using System.Threading.Tasks;

namespace ContentManager.UI.ViewModels.Saving;

/// <summary>
/// Coordinates the prompt shown when unsaved changes exist. The returned FormsDialogResult tells
/// the caller which choice was made, so the caller can decide whether to continue. By default the
/// action runs when the user discards changes, and no reload takes place unless
/// refreshOnDiscardChanges is true.
/// </summary>
public interface IPendingChangeManager
{
  /// <summary>
  /// Handle any pending changes in the UI, using a passed-in action to be run on discard.
  /// </summary>
  /// <param name="postDialogAction">Action to run after the discard dialog is handled</param>
  /// <param name="doActionOnDiscardChanges">Whether to automatically call the action if the user chooses to discard changes</param>
  /// <param name="refreshOnDiscardChanges">Whether to reload all content and playlist objects on a discard changes action</param>
  /// <returns>The result of the pending changes dialog</returns>
  Task<FormsDialogResult> HandlePendingChangesAsync(Func<Task> postDialogAction, bool doActionOnDiscardChanges = true, bool refreshOnDiscardChanges = false);
}

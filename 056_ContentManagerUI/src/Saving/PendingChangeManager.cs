using ContentManager.UI.Shared;
using static Logging;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ContentManager.Services;
using ContentManager.Services.SaveConflicts;
using ContentManager.UI.Controls;
using ContentManager.DataModel;
using System.Windows.Forms;
using ContentManager.UI.Opening;
using ContentManager.UI.ViewModels.Saving;

namespace ContentManager.UI.Saving
{
    public class PendingChangeManager : IPendingChangeManager
    {
        private readonly IDataProviderService _dataProvider;
        private readonly ImageList _treeImages;
        private readonly Form _owner;
        private readonly Func<Task> _refreshDataAndViewsFunction;
        private readonly Action<bool> _refreshViewsFunction;

        
        public PendingChangeManager(IDataProviderService dataProvider,
                                    ImageList treeImages,
                                    Form owner,
                                    Func<Task> refreshDataAndViewsFunc,
                                    Action<bool> refreshViewsFunc)
        {
            this._dataProvider = dataProvider;
            this._treeImages = treeImages;
            this._owner = owner;
            this._refreshDataAndViewsFunction = refreshDataAndViewsFunc;
            this._refreshViewsFunction = refreshViewsFunc;
        }


        /// <summary>
        /// Asks the user if they want to write over concurrent changes.
        /// </summary>
        private async Task<bool> ClobberConflicts(SaveConflictData conflicts)
        {
            bool clobber = false;

            if (conflicts != null && conflicts.HasConflicts)
            {
                //Handle potential conflicts
                bool resolutionsSupported = _dataProvider.ConflictResolutionsSupported;
                SaveConflictForm changeForm = new SaveConflictForm(conflicts, this._treeImages, resolutionsSupported);
                changeForm.Owner = this._owner;

                DialogResult changeResult = changeForm.ShowDialog();

                // Any result other than OK, including Cancel, Abort or closing the dialog, leaves
                // clobber false. The caller then does not retry the save.
                clobber = DialogResult.OK.Equals(changeResult);

                if (changeResult == DialogResult.OK)
                {
                    //Clobber the changes on the server
                    clobber = true;
                    // MergeSaveConflicts runs synchronously on the UI thread. The wait cursor is
                    // the only feedback the user gets, and the finally restores the cursor even if
                    // the merge throws.
                    this._owner.UseWaitCursor = true;
                    try
                    {
                        this._dataProvider.MergeSaveConflicts(conflicts);
                    }
                    finally
                    {
                        this._owner.UseWaitCursor = false;
                    }
                }
                else if (changeResult == DialogResult.Abort)
                {
                    // With Abort, the user gives up their conflicting edits in favour of reloaded
                    // data. False is still returned so the save is not retried.
                    await OnRefreshDataAndViewsRequested();
                }
            }


            return clobber;
        }

        
        public async Task SerializeDataAsync(Func<Task> postSaveAction)
        {
            IDataProviderService dataProvider = this._dataProvider;
            this.ClearStatusText();

            if (dataProvider != null)
            {
                // Autosave is paused before anything is read so a timer-driven save cannot run
                // alongside this one. Every exit path below must reach the finally that resumes
                // it, or autosave stays stopped.
                Autosave.Pause();

                IList<AuditEntry> pendingChanges = GetPendingChanges(dataProvider);
                if (pendingChanges != null && pendingChanges.Count > 0)
                {
                    var progressForm = new ProgressFormAsync<Tuple<bool, Result>>(formDelay:1000);
                    progressForm.Text = "Save Changes Progress";
                    progressForm.OperationDescription = "Saving changes to database.";

                    // The save runs on a thread-pool thread so the UI thread stays free to pump
                    // the progress dialog. SaveChanges therefore must not touch controls.
                    var saveTask = Task.Run(() => SaveChanges());
                    var eventArgs = await progressForm.RunOperationAsync(dataProvider, saveTask, this._owner);
                    // A null OperationResult means the task faulted or produced nothing, so it is
                    // treated as a failure. The exception is still inspected below and can turn
                    // this into a conflict.
                    Result result = eventArgs.OperationResult != null ? eventArgs.OperationResult.Item2 : Result.Error;

                    bool tryAgain = false;
                    try
                    {
                        if (eventArgs.OperationException is SaveConflictException)
                        {
                            //We expect that the code elsewhere will poll for the cursor to restore, so we need to make sure it is visible.
                            System.Windows.Forms.Application.UseWaitCursor = false;
                            result = Result.Error;
                            SaveConflictException sce = (SaveConflictException)eventArgs.OperationException;
                            // A false return means the user cancelled or chose to refresh instead.
                            // The result then stays Error, no status is shown, and autosave
                            // resumes.
                            if (await ClobberConflicts(sce.Conflicts))
                            {
                                // Setting tryAgain keeps the finally from resuming autosave here.
                                // The nested call pauses autosave again and resumes it once the
                                // retry has finished, so each retry level resumes at most once.
                                tryAgain = true;
                                //recursively try again
                                await SerializeDataAsync(postSaveAction);
                                return;
                            }
                        }
                        else if (result == Result.Succeeded)
                        {
                            this.OnSaved();

                            //Tell the ConnectionManager which company to try first as default for upcoming "somewhat-silent-" sessions if currently connected with an API connection                                
                            bool dataRefreshed = eventArgs.OperationResult.Item1;
                            // The default connection is updated only when a company is set. The
                            // UniqueId would be unreachable otherwise.
                            if (_dataProvider.Company != null)
                            {
                                ConnectionManager.SetDefaultConnection(_dataProvider.ConnectionInfo, _dataProvider.Company.UniqueId);
                            }

                            if (dataRefreshed)
                            {
                                //If a user clicked refresh during a save, their changes will wind up getting refreshed
                                this.OnShowStatusRequested("Data was refreshed with other users' changes after save", false, string.Empty);

                                //and apparently that is needed to make the tree display with proper formatting (i.e. last item after refresh doesn't show correctly otherwise).
                                OnRefreshViewsRequested();
                            }
                            else
                            {
                                this.OnShowStatusRequested("Save succeeded", false, string.Empty);

                                //This call was more logical to have on Refresh, but we have added it here for performance and call it only when needed.
                                this.OnRefreshFindDialogRequested();
                            }
                            this.OnClearNewHighlightingRequested();

                            //Invoke the post save action
                            if (postSaveAction != null)
                            {
                                await postSaveAction();
                                // This return happens inside the try, so the finally still resumes
                                // autosave after the post-save action completes. The action is
                                // skipped entirely on failure or on conflicts that were not
                                // overwritten.
                                return;
                            }
                        }
                        else if (result == Result.Error)
                        {
                            if (eventArgs.OperationException != null)
                            {
                                Logger.Error("Unexpected exception.", eventArgs.OperationException);
                            }
                            ClearStatusText();
                            DialogHelper.ShowSaveFailed();
                        }
                    }
                    finally
                    {
                        //Restart the autosave timer if this has finished everything, or we'll have it restart itself after going through the recursive process
                        if(!tryAgain)
                        {
                            Autosave.Resume();
                        }
                    }
                }
                else
                {
                    Autosave.Resume();
                }
            }
        }

        
        /// <summary>
        /// Attempts to save the current changes to the database
        /// </summary>
        /// <returns>True when the save succeeds and the data on the screen is refreshed with other user's published updates</returns>
        private Tuple<bool, Result> SaveChanges()
        {
            bool refreshed;
            // The out flag reports whether the provider reloaded other users' data during the
            // save. Item1 carries it back to the UI thread.
            Result result = _dataProvider.Save(out refreshed);
            return new Tuple<bool, Result>(refreshed, result);
        }

        /// <summary>
        /// Errors are logged and reported to the user, and an empty list is returned. Callers then
        /// treat a failed read as "nothing to save" and skip the save, or just run the post-dialog
        /// action.
        /// </summary>
        private IList<AuditEntry> GetPendingChanges(IDataProviderService provider)
        {
            //gather pending changes
            IList<AuditEntry> changes = new List<AuditEntry>();
            try
            {
                changes = provider.PendingChanges;
            }
            catch (Exception exception)
            {
                Logger.Error("Unexpected exception while gathering pending changes.", exception);
                OnShowErrorMessageRequested("An unexpected problem occurred while gathering pending changes." + Environment.NewLine + "See the log file for details.", "Get Pending Changes Failed");
            }
            return changes;
        }

        
        #region Events

        public event EventHandler<ShowMessageBoxEventArgs> ShowErrorMessageRequested;
        /// <summary>
        /// Handlers are copied to a local before the null check so that an unsubscribe between the
        /// check and the call cannot cause a null invocation.
        /// </summary>
        private void OnShowErrorMessageRequested(string message, string caption)
        {
            var handler = ShowErrorMessageRequested;
            if (handler != null) handler(this, new ShowMessageBoxEventArgs(message, caption));
        }

        public event Action ClearNewHighlightingRequested;
        private void OnClearNewHighlightingRequested()
        {
            var handler = ClearNewHighlightingRequested;
            if (handler != null) handler();
        }

        /// <summary>
        /// Used by the "The user could not clobber and their response resulted in refreshing the data and views" flow.
        /// </summary>
        private async Task OnRefreshDataAndViewsRequested()
        {
            if (this._refreshDataAndViewsFunction != null)
            {
                await _refreshDataAndViewsFunction();
            }
        }

        /// <summary>
        /// Used by the "Data was refreshed with other users' changes after save" flow
        /// to refresh the tree controls and the "Edit" group buttons on the Home ribbon
        /// </summary>
        private void OnRefreshViewsRequested()
        {
            if (this._refreshViewsFunction != null)
            {
                // False is passed through as the refresh callback's only argument; its meaning
                // belongs to the supplier of the callback.
                this._refreshViewsFunction(false);
            }
        }

        public event Action RefreshFindDialogRequested;
        private void OnRefreshFindDialogRequested()
        {
            if (this.RefreshFindDialogRequested != null) this.RefreshFindDialogRequested();
        }

        public event EventHandler<ShowStatusEventArgs> ShowStatusRequested;
        private void OnShowStatusRequested(string statusMessage, bool isWarning, string detailedText)
        {
            var handler = this.ShowStatusRequested;
            if (handler != null) handler(this, new ShowStatusEventArgs(statusMessage, isWarning, detailedText));
        }
        
        public event EventHandler Saved;
        private void OnSaved()
        {
            var handler = this.Saved;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// An empty message with no warning flag is how the status bar is cleared.
        /// </summary>
        private void ClearStatusText()
        {
            this.OnShowStatusRequested(string.Empty, false, string.Empty);
        }
        #endregion


        public async Task<FormsDialogResult> HandlePendingChangesAsync(Func<Task> postDialogAction, bool doActionOnDiscardChanges, bool refreshOnDiscardChanges)
        {
            var dataProvider = this._dataProvider;
            FormsDialogResult dialogResult = FormsDialogResult.None;
            try
            {
                // Autosave is paused for the whole time the dialog is open. The nested
                // SerializeDataAsync pauses and resumes it as well, and the finally here resumes
                // it again once everything is done.
                Autosave.Pause();
                this.ClearStatusText();
                            
                IList<AuditEntry> pendingChanges = GetPendingChanges(dataProvider);
                if (pendingChanges != null && pendingChanges.Count > 0)
                {                
                    FormsDialogResult changesResult = (FormsDialogResult)HistoryDialog.ShowChanges(this._treeImages, dataProvider, pendingChanges);
                    // Only Yes (save) and No (discard) are acted on. Any other result, such as
                    // Cancel, is passed back to the caller unchanged and the post-dialog action is
                    // not run.
                    if (FormsDialogResult.Yes.Equals(changesResult) || FormsDialogResult.No.Equals(changesResult))
                    {
                        var postSaveAction = postDialogAction;
                        if (FormsDialogResult.Yes.Equals(changesResult))
                        {
                            //Save the changes, then run the post save action
                            await this.SerializeDataAsync(postSaveAction);
                            // The result is Yes even when the save fails or conflicts are left
                            // unresolved. Callers cannot use it to tell whether the data was
                            // actually stored.
                            dialogResult = FormsDialogResult.Yes;
                        }
                        else
                        {
                            //The changes are discarded; run the action only when requested
                            if (!doActionOnDiscardChanges)
                            {
                                postSaveAction = null;
                            }

                            // The refresh happens before the action, so the action sees data
                            // without the discarded edits.
                            if (refreshOnDiscardChanges)
                            {
                                await this.OnRefreshDataAndViewsRequested();
                            }
                            if (postSaveAction != null)
                            {
                                await postSaveAction();
                            }
                            dialogResult = FormsDialogResult.No;
                        }
                    }
                    else
                    {
                        dialogResult = changesResult;
                    }
                }
                else if (postDialogAction != null)
                {
                    //If there are no pending changes, then just run the post dialog action because there is nothing to save
                    await postDialogAction();
                }
            }
            catch (Exception exception)
            {
                Logger.Error("Unexpected exception.", exception);
                // This shows a message box directly instead of raising ShowErrorMessageRequested.
                // Any exception from the post-dialog action also ends up here, and the result
                // stays None.
                System.Windows.Forms.MessageBox.Show("An unexpected problem occurred:" + Environment.NewLine + exception.Message, "Unexpected Problem");
            }
            finally
            {
                Autosave.Resume();
            }
            return dialogResult;
        }
    }
}

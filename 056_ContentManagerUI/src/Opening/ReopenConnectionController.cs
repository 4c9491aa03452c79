using System.Windows.Forms;

using ContentManager.Services;
using ContentManager.UI.Controls;
using ContentManager.UI.Subjects;
using ContentManager.UI.Utilities;

namespace ContentManager.UI.Opening
{
    /// <summary>
    /// Refreshes the open connection: reloads the company behind a progress form when the storage
    /// changed (prompting when the database is locked), then reloads the cloud users and groups.
    /// The result is true when the data was reloaded.
    /// </summary>
    public class ReopenConnectionController
    {
        public ReopenConnectionController(IDataProviderService dataHelper, ZalvatroCloudSubjectContainer cloudSubjectContainer, Form owner)
        {
            DataHelper = dataHelper;
            CloudSubjectContainer = cloudSubjectContainer;
            Owner = owner;
        }

        private IDataProviderService DataHelper { get; }
        private ZalvatroCloudSubjectContainer CloudSubjectContainer { get; }
        private Form Owner { get; }

        /// <summary>
        /// Never throws; an exception comes back as the OperationException.
        /// </summary>
        public async Task<ProgressOperationCompletedEventArgs<bool>> ExecuteAsync()
        {
            using (var progressForm = new ProgressFormAsync<bool>(500)
            {
                Text = "Refresh Progress",
                OperationDescription = $"Refreshing data from {DataHelper.ConnectionInfo}."
            })
            {
                EventHandler<DataProviderProgressEventArgs> progressHandler = (s, e) => progressForm.ReportProgress(e);
                DataHelper.DatabaseLocked += DataHelper_DatabaseLocked;
                DataHelper.ProgressMade += progressHandler;
                try
                {
                    return await progressForm.RunOperationAsync(DataHelper, RunOperation(), Owner);
                }
                finally
                {
                    DataHelper.DatabaseLocked -= DataHelper_DatabaseLocked;
                    DataHelper.ProgressMade -= progressHandler;
                }
            }
        }

        private async Task<bool> RunOperation()
        {
            bool reopened = await Task.Run(() => DataHelper.Reopen());
            if (reopened)
            {
                UiUtil.ApplyUserCredentials(DataHelper);
            }
            await CloudSubjectContainer.RefreshZalvatroCloudUserDataAsync(DataHelper);
            return reopened;
        }

        /// <summary>
        /// Raised on the worker thread; the prompt runs on the owner's thread and Ignore opens
        /// despite the lock.
        /// </summary>
        private void DataHelper_DatabaseLocked(object sender, DatabaseLockedEventArgs e)
        {
            Action showLockedForm = () =>
            {
                using (var form = new LockedForm(e.LockInfo))
                {
                    if (form.ShowDialog(Owner) == DialogResult.Ignore)
                    {
                        e.Override = true;
                    }
                }
            };

            if (Owner.InvokeRequired)
            {
                Owner.Invoke(showLockedForm);
            }
            else
            {
                showLockedForm();
            }
        }
    }
}

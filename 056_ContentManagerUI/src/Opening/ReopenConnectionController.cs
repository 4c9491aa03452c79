using System.Threading.Tasks;
using System.Windows.Forms;
using ContentManager.Services;
using ContentManager.UI.Controls;
using ContentManager.UI.Subjects;

namespace ContentManager.UI.Opening
{
    /// <summary>
    /// Reloads the open connection from the database behind a progress form. The result is true
    /// when the reload found updates; a failure comes back as the OperationException.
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

        public async Task<ProgressOperationCompletedEventArgs<bool>> ExecuteAsync()
        {
            using (var progressForm = new ProgressFormAsync<bool>(500)
            {
                Text = "Refresh Progress",
                OperationDescription = "Refreshing from database.",
            })
            {
                return await progressForm.RunOperationAsync(DataHelper, RunOperation(), Owner);
            }
        }

        /// <summary>
        /// The cloud users and groups are reloaded as well, since the database holds only
        /// references to them.
        /// </summary>
        private async Task<bool> RunOperation()
        {
            bool updated = await Task.Run(() => DataHelper.Reopen());
            await CloudSubjectContainer.RefreshZalvatroCloudUserDataAsync(DataHelper);
            return updated;
        }
    }
}

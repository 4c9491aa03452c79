/*
 * Declares the dialogs a deployment workflow opens through one dispatcher, so callers can ask for
 * file and folder pickers, advanced options, deployment and app-publishing dialogs without
 * touching window types. Error message boxes come from the inherited IErrorMessageBoxDispatcher.
 * Methods that return a bool hand back the user's input through out parameters.
 */
using System;
using System.Threading.Tasks;
using ZalvaTro.Base;
using ZalvaTro.Deploy;
using ZalvaTro.Download.Context;
using ContentManager.DataModel;
using ContentManager.Services;
using ContentManager.UI.ViewModels.Cloud.Apps;
using ContentManager.UI.ViewModels.Apps;

namespace ContentManager.UI.Deployment
{
    public interface IDeploymentDialogDispatcher : IErrorMessageBoxDispatcher
    {
        bool SaveFile(string filter, string defaultExt, string title, string fileName, out string saveFilepath);
        DeploymentOptions ShowDeploymentAdvancedDialog();
        /// <summary>
        /// This overload takes an array of original deployment types for a whole level, while
        /// ShowSingleDeploymentDialog takes a single type for one channel.
        /// </summary>
        void ShowDeploymentDialog(IDataProviderHelper dataHelper, ILevel levelToDeploy, DeploymentOptions options, string deploymentId, MachineDeploymentType[] originalDeploymentTypes, DeploymentController controller);
        void ShowSingleDeploymentDialog(IDataProviderHelper dataHelper, Channel channel, DeploymentOptions options, string deploymentId, MachineDeploymentType originalDeploymentType, DeploymentController controller);
        bool ShowFolderBrowserDialog(string description, bool showNewFolderButton, string selectedPath, out string path);
        bool ShowPublishAppDialog(IPlayerContext context, out PublishAppViewModel viewModel);
        bool ShowPublishCloudAppDialog(IPlayerContext context, IDataProviderHelper dataHelper, IAccessTokenContainer tokenContainer, Machine defaultMachine, out PublishCloudAppViewModel viewModel);
        bool ShowPublishConfigurableCloudAppDialog(IPlayerContext context, IDataProviderHelper dataHelper, IAccessTokenContainer tokenContainer, CloudApp cloudApp, out ConfigurableCloudAppViewModel viewModel);
        /// <summary>
        /// Takes an asynchronous action as a Func&lt;Task&gt;; how and where it runs is left to the
        /// implementation.
        /// </summary>
        void Invoke(Func<Task> action);
    }
}

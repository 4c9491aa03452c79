/*
 * Extends the shared app-configuration list with an edit path. ConfigureCommand is enabled only
 * when the selected row has a workflow item, the permission cached for its scheduled app allows
 * configuring it, and its status is not Scheduled. For an approved item it first asks the view,
 * through ShowMessageBox, to confirm the edit, then creates a working copy from the clone
 * channel's configuration. It then opens the editable configuration dialog through the base class.
 * Viewing is allowed when the workflow permissions grant property viewing on the selected item.
 */
using ContentManager.UI.Shared;
using System;
using System.Windows.Input;
using ContentManager.DataModel;
using ContentManager.DataModel.Apps;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Threading;

namespace ContentManager.UI.Apps
{
    using ViewModels.Apps;

    public class AppConfigurationsListViewModel : AppConfigurationsListViewModelBase
    {
        /// <summary>
        /// Created on first read of ConfigureCommand and reused, so bindings always see the same
        /// command instance.
        /// </summary>
        private ICommand _configureCommand;    
        
        public AppConfigurationsListViewModel(Services.IDataProviderHelper dataHelper, 
            Channel channel, System.Drawing.Size previewSize)
            : base(dataHelper, channel, previewSize)
        {
        }
        
        public ICommand ConfigureCommand
        {
            get
            {
                if (_configureCommand == null)
                {
                    // CanConfigure is re-evaluated whenever the command's executability is
                    // queried, so the button state follows the current selection.
                    _configureCommand = new RelayCommand(Configure, () => CanConfigure());
                }
                return _configureCommand;
            }
        }
        
        private void Configure()
        {
            // Relies on the command's CanExecute having already required a non-null SelectedItem.
            var wfItem = SelectedItem.WorkflowItem;
            if (wfItem != null)
            {
                var schApp = ScheduledAppForId(SelectedItem.ScheduledAppUniqueId);
                if (schApp != null)
                {
                    bool checkoutOk = true;
                    IWorkflowItem item = SelectedItem.WorkflowItem;
                    Channel workingChannel = CloneChannel;
                    ChannelSignAppConfiguration workingCopy = null;
                    // Only approved items need a confirmation and a working copy. For any other
                    // status, workingCopy stays null, so a cancelled dialog has nothing to revert.
                    if (ApprovalStatus.Approved == item.WorkflowStatus)
                    {
                        var args = new ShowMessageBoxEventArgs("This is an approved item. Are you sure you want to edit this item?", "Workflow Item");
                        OnShowMessageBox(args);
                        // The subscriber writes the user's answer into the args; a false answer
                        // skips both the working copy and the dialog.
                        checkoutOk = args.MessageBoxResult;
                        if (checkoutOk == true)
                        {
                            // The indexer lookup expects an entry for this app, which FindAsync
                            // adds to the clone channel for every app it lists.
                            workingCopy = workingChannel.ScheduledAppConfigurations[SelectedItem.ScheduledAppUniqueId];
                            DataHelper.CreateWorkingCopy(workingCopy);
                        }
                    }

                    if (checkoutOk)
                    {
                        // The working copy is passed along so that a cancelled dialog can revert
                        // it to the approved version.
                        ShowSignAppConfigurationDialog(schApp, workingCopy, workingChannel, false);
                    }
                }
            }
        }

        private bool CanConfigure()
        {
            var selectedItem = SelectedItem;
            // All four conditions must hold. Items in the Scheduled status are never editable
            // here, even with permission.
            return (selectedItem != null &&
                    selectedItem.WorkflowItem != null &&
                    CanConfigureScheduledApp(selectedItem.ScheduledAppUniqueId) &&
                    !(selectedItem.WorkflowStatus == ApprovalStatus.Scheduled)
            );
        }


        protected override bool CanViewConfiguration()
        {
            bool result = false;
            if (SelectedItem != null && SelectedItem.WorkflowItem != null)
            {
                // A missing selection or workflow item means the View command stays disabled.
                result = DataModel.Security.WorkflowPermissionsManager.CanViewProperties(SelectedItem.WorkflowItem, DataHelper);
            }
            return result;
        }

        //  ==============================
        //  ShowMessageBox event & helper
        public event EventHandler<ShowMessageBoxEventArgs> ShowMessageBox;

        private void OnShowMessageBox(ShowMessageBoxEventArgs args)
        {
            // The delegate is copied to a local first, so a handler removed after the null check
            // cannot cause a null invocation.
            var temp = ShowMessageBox;
            if (temp != null)
            {
                temp(this, args);
            }
        }
        //  ==============================   
    }
}

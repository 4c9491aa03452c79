/*
 * Lists a channel's app configurations and adds a Configure command on top of the shared base list
 * behaviour. A change of selection re-queries the Configure and View commands. Configure works
 * only on workflow items whose scheduled app can be found. An approved item first needs
 * confirmation through the ShowMessageBox event, and a working copy of its configuration is
 * created before the configuration dialog is shown.
 */
using System;

using System.Drawing;
using ContentManager.DataModel;
using ContentManager.DataModel.Apps;
using ContentManager.DataModel.Security;
using ContentManager.Services;
using ContentManager.UI.Shared;
using CommunityToolkit.Mvvm.Input;

namespace ContentManager.UI.ViewModels.Apps
{
  public class AppConfigurationsListViewModel : AppConfigurationsListViewModelBase
  {

    private IRelayCommand _configureCommand;


    public AppConfigurationsListViewModel(
      IDataProviderHelper  dataHelper,
      Channel              channel,
      Size                 previewSize )
      : base( dataHelper, channel, previewSize )
    {
    }


    #region public properties
    public IRelayCommand ConfigureCommand
    {
      get
      {
        if (this._configureCommand == null)
        {
          this._configureCommand = new RelayCommand(this.Configure, this.CanConfigure);
        }
        return this._configureCommand;
      }
    }
    #endregion

    #region overridden methods

    protected override void OnSelectedItemChanged( )
    {
      // Both commands depend on the selected item, so they must be re-evaluated after every
      // selection change.
      this.ConfigureCommand.NotifyCanExecuteChanged();
      this.ViewCommand.NotifyCanExecuteChanged();
      base.OnSelectedItemChanged();
    }

    #endregion

    #region command methods

    private void Configure()
    {
      if (this.SelectedItem.WorkflowItem != null)
      {
        // Nothing happens if no scheduled app matches the selected item's id.
        var schedApp = ScheduledAppForId(SelectedItem.ScheduledAppUniqueId);
        if (schedApp != null)
        {
          bool showDialog = true;

          IWorkflowItem workflowItem = this.SelectedItem.WorkflowItem;
          Channel cloneChannel = this.CloneChannel;
          ChannelSignAppConfiguration appConfiguration = null;

          if (ApprovalStatus.Approved == workflowItem.WorkflowStatus)
          {
            var args = new ShowMessageBoxEventArgs("This is an approved item. Are you sure you want to edit this item?", "Workflow Item");
            this.OnShowMessageBox(args);

            // The handler's answer decides whether editing goes ahead.
            showDialog = args.MessageBoxResult;
            if (showDialog)
            {
              // The configuration is taken from CloneChannel, and a working copy is made before
              // editing continues.
              appConfiguration = cloneChannel.ScheduledAppConfigurations[SelectedItem.ScheduledAppUniqueId];
              this.DataHelper.CreateWorkingCopy(appConfiguration);
            }
          }

          if (showDialog)
          {
            // appConfiguration is still null here unless the item was approved and the user
            // confirmed editing.
            this.ShowSignAppConfigurationDialog(schedApp, appConfiguration, cloneChannel, false);
          }
        }
      }
    }

    private bool CanConfigure()
    {
      var selectedItem = this.SelectedItem;
      // Editing also requires permission for the scheduled app and is blocked while approval is
      // pending.
      return selectedItem != null && selectedItem.WorkflowItem != null &&
             this.CanConfigureScheduledApp(selectedItem.ScheduledAppUniqueId) &&
             selectedItem.WorkflowStatus != ApprovalStatus.ApprovalPending;
    }
    #endregion

    #region private methods

    protected override bool CanViewConfiguration( )
    {
      bool canView = false;

      if (this.SelectedItem != null && this.SelectedItem.WorkflowItem != null)
      {
        // Viewing depends only on workflow permission for the selected item; no item means no
        // view.
        canView = WorkflowPermissionsManager.CanViewProperties( this.SelectedItem.WorkflowItem, this.DataHelper );
      }

      return canView;
    }

    #endregion

    #region IShowMessageBox implementation

    public event EventHandler<ShowMessageBoxEventArgs> ShowMessageBox;

    private void OnShowMessageBox( ShowMessageBoxEventArgs args )
    {
      EventHandler<ShowMessageBoxEventArgs> handler = this.ShowMessageBox;
      if (handler != null)
      {
        handler( this, args );
      }
    }
    #endregion IShowMessageBox implementation
  }

  public class ShowAppConfigurationDialogEventArgs : EventArgs
  {
    public ShowAppConfigurationDialogEventArgs( Channel channel, ScheduledSignApp schApp, bool isReadOnly )
    {
      this.OwnerChannel = channel;
      this.SchedSignApp = schApp;
      this.IsReadOnly   = isReadOnly;
    }

    public Channel           OwnerChannel           { get; private set;   }
    
    public ScheduledSignApp  SchedSignApp           { get; private set;   }
    public bool              IsReadOnly             { get; private set;   }

    /// <summary>
    /// The only settable member, which lets the dialog's handler report its result back.
    /// </summary>
    public ConfigurationDialogResult ConfigurationDialogResult { get; set; }
  }
}

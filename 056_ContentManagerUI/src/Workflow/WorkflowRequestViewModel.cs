/*
 * Prepares a request for approval of one workflow item. The constructor finds the item's effective
 * workflow configuration and lists its approvers. RequestApprovalCommand then sends the request
 * with the user's comments through the data helper and raises closing. When no configuration
 * matches the name, Approvers and ApprovalTypeResourceKey stay null.
 */
namespace ContentManager.UI.Workflow {
  using ContentManager.DataModel;
  using ContentManager.DataModel.Security;
  using ContentManager.UI.Subjects;
  using ContentManager.Services;
  using System;
  using System.Collections.Generic;
  using System.Drawing;
  using System.Linq;
  using System.Windows.Input;

  public class WorkflowRequestViewModel : WorkflowViewModelBase {
    private const string ApprovalTypeResourceKeyPrefix = "workflowapproval-";

    private ICommand _requestApprovalCommand;

    public WorkflowRequestViewModel(IDataProviderHelper dataHelper, IWorkflowItem workflowItem, Size previewSize)
      : base(dataHelper, workflowItem, previewSize) {
      var onscreenApprovers = new List<SubjectViewModel>();
      var settings = dataHelper.Settings.WorkflowSettingsConfig;
      var wkflName = WorkflowUtils.EffectiveWorkflowConfiguration(workflowItem, dataHelper);
      var wkflConfig = settings.ConfigurationForName(wkflName);
      if (wkflConfig != null) {
        var approvers = wkflConfig.GetWorkflowApproversAsSubjects(dataHelper);
        foreach (var approverSubj in approvers) {
          onscreenApprovers.Add(new SubjectViewModel(approverSubj));
        }
        // Approvers are sorted by display name only for OneOutOfMany; other approval types keep
        // the order in which the configuration returns them.
        if (wkflConfig.ApprovalType == WorkflowApprovalType.OneOutOfMany) {
          this.Approvers = onscreenApprovers.OrderBy(x => x.DisplayName);
        }
        else {
          this.Approvers = onscreenApprovers;
        }

        // The key is the prefix followed by the enum name of the approval type.
        this.ApprovalTypeResourceKey = ApprovalTypeResourceKeyPrefix + wkflConfig.ApprovalType.ToString();
      }
    }

    public string Comments { get; set; }
    public IEnumerable<SubjectViewModel> Approvers { get; private set; }
    public string ApprovalTypeResourceKey { get; private set; }
    public string ItemName { get { return this.WorkflowItem.Name; } }
    public string ErrorMessage { get; private set; }
    public bool CanPreview { get { return this.CanPreviewItem(); } }

    public ICommand RequestApprovalCommand {
      get {
        if (this._requestApprovalCommand == null) {
          // No can-execute check is passed, so the command is always enabled.
          this._requestApprovalCommand = new GalaSoft.MvvmLight.CommandWpf.RelayCommand(RequestApproval, false);
        }
        return this._requestApprovalCommand;
      }
    }

    /// <summary>
    /// Failures are logged and their message is kept in ErrorMessage, which is already set when
    /// closing is raised. Closing is raised on success and on failure alike.
    /// </summary>
    private void RequestApproval() {
      try {
        this.DataHelper.RequestApproval(this.WorkflowItem, this.Comments);
      }
      catch (Exception ex) {
        Logging.Logger.Error("Unexpected error when requesting approval.", ex);
        this.ErrorMessage = ex.Message;
      }
      this.OnClosing();
    }
  }
}

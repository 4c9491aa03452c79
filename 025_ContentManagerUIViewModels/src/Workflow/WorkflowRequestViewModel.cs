/*
 * Backs the dialog in which a user asks for approval of one workflow item. The constructor
 * resolves the item's effective workflow configuration and exposes its approvers, along with a
 * resource key for its approval type. RequestApprovalCommand sends the request with the user's
 * Comments through the data helper. It then raises closing through the base class, whether or not
 * the request succeeded.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

using CommunityToolkit.Mvvm.Input;

using ContentManager.DataModel;
using ContentManager.DataModel.Security;
using ContentManager.Services;
using ContentManager.UI.ViewModels.Subjects;

namespace ContentManager.UI.ViewModels.Workflow
{
    public class WorkflowRequestViewModel : WorkflowViewModelBase
    {
        private const string ApprovalTypeResourceKeyPrefix = "workflowapproval-";

        private IRelayCommand _requestApprovalCommand;

        public WorkflowRequestViewModel(IDataProviderHelper dataHelper, IWorkflowItem workflowItem, Size previewSize)
            : base(dataHelper, workflowItem, previewSize)
        {
            List<SubjectViewModel> subjects = new List<SubjectViewModel>();
            var settings = dataHelper.Settings.WorkflowSettingsConfig;
            var configName = WorkflowUtils.EffectiveWorkflowConfiguration(workflowItem, dataHelper);
            var cfg = settings.ConfigurationForName(configName);

            // With no matching configuration, Approvers and ApprovalTypeResourceKey stay null.
            if (cfg != null)
            {
                foreach (var approver in cfg.GetWorkflowApproversAsSubjects(dataHelper))
                {
                    subjects.Add(new SubjectViewModel(approver));
                }

                // For Any, the list is shown sorted by display name; other types, such as
                // AllSerial, keep the order the configuration returns.
                if (cfg.ApprovalType == WorkflowApprovalType.Any)
                {
                    // OrderBy is deferred, so the sort runs each time Approvers is enumerated.
                    this.Approvers = subjects.OrderBy(x => x.DisplayName);
                }
                else
                {
                    this.Approvers = subjects;
                }

                // For example, approval type Any gives the key workflowapproval-Any.
                this.ApprovalTypeResourceKey = ApprovalTypeResourceKeyPrefix + cfg.ApprovalType.ToString();
            }
        }

        public string Comments
        {
            get;
            set;
        }

        public IEnumerable<SubjectViewModel> Approvers
        {
            get;
            private set;
        }

        public string ApprovalTypeResourceKey
        {
            get;
            private set;
        }

        public string ItemName
        {
            get
            {
                return this.WorkflowItem.Name;
            }
        }

        public string ErrorMessage
        {
            get;
            private set;
        }

        public bool CanPreview
        {
            get
            {
                return CanPreviewItem();
            }
        }

        public IRelayCommand RequestApprovalCommand
        {
            get
            {
                if (_requestApprovalCommand == null)
                {
                    // The command has no can-execute check, so it stays enabled even when no
                    // approvers were loaded.
                    _requestApprovalCommand = new RelayCommand(RequestApproval);
                }

                return _requestApprovalCommand;
            }
        }

        private void RequestApproval()
        {
            try
            {
                this.DataHelper.RequestApproval(this.WorkflowItem, this.Comments);
            }
            catch (System.Exception ex)
            {
                Logging.Logger.Error("Unexpected error when requesting approval.", ex);
                // The exception text is kept for display; the dialog is still closed below.
                this.ErrorMessage = ex.Message;
            }

            this.OnClosing();
        }
    }
}

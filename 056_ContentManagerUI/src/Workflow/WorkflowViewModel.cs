/*
 * Backs the approve, reject and cancel dialog for one workflow item. The view model runs as either
 * an approval view or a cancel view, and that flag picks the caption key and whether preview is
 * offered. Each command passes the entered comments to the data helper and stores any exception's
 * message in ErrorMessage. Every command then raises Closing, so the hosting dialog decides its
 * result from ErrorMessage. The item's events are copied into display records when the view model
 * is built.
 */
using ContentManager.DataModel;
using ContentManager.Services;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Input;

namespace ContentManager.UI.Workflow
{
    public class WorkflowViewModel : WorkflowViewModelBase
    {
        private readonly List<WorkflowEventViewModel> _events;

	    public WorkflowViewModel(IDataProviderHelper dataHelper, IWorkflowItem workflowItem, bool isApprovalView, Size previewSize = default(Size))
            : base(dataHelper, workflowItem, previewSize)
        {
            this.IsApprovalView = isApprovalView;
            this.ViewCaptionResourceKey = isApprovalView ? "workflowevent-ApproveReject" : "workflowevent-Cancel";
            // When WorkflowInfo is null, WorkflowEvents stays null rather than empty. Each event
            // record converts its own time to local time.
            _events = workflowItem.WorkflowInfo == null ? null :
                workflowItem.WorkflowInfo.WorkflowEvents
                    .Select(x => new WorkflowEventViewModel(x.EventCode, x.UserName, x.UserDescription, x.WhenUtc, x.Comments))
                    .ToList();
        }

        /// <summary>
        /// The comments go to the data helper unchanged, so they may be null if nothing was
        /// entered.
        /// </summary>
        public string Comments { get; set; }

        public string ItemName
        {
            get { return this.WorkflowItem.Name; }
        }

        public string ViewCaptionResourceKey { get; private set; }

        public bool IsApprovalView { get; private set; }

        /// <summary>
        /// This is set only in the command catch blocks, and no code here resets it.
        /// </summary>
        public string ErrorMessage { get; private set; }

        public bool IsCancelView
        {
            get { return !this.IsApprovalView; }
        }

        public bool CanPreview
        {
            // Preview needs both the approval view and a Content item, so a cancel view never
            // offers preview through this property.
            get { return this.IsApprovalView && CanPreviewItem(); }
        }

        public IEnumerable<WorkflowEventViewModel> WorkflowEvents
        {
            get { return _events; }
        }

        private ICommand _approveCommand;
        private ICommand _rejectCommand;
        private ICommand _cancelCommand;

        public ICommand ApproveCommand
        {
            get
            {
                // Commands are created on first access and reused afterwards.
                if (_approveCommand == null)
                    _approveCommand = new GalaSoft.MvvmLight.CommandWpf.RelayCommand(Approve);

                return _approveCommand;
            }
        }

        public ICommand RejectCommand
        {
            get
            {
                if (_rejectCommand == null)
                    _rejectCommand = new GalaSoft.MvvmLight.CommandWpf.RelayCommand(Reject);

                return _rejectCommand;
            }
        }

        public ICommand CancelCommand
        {
            get
            {
                if (_cancelCommand == null)
                    _cancelCommand = new GalaSoft.MvvmLight.CommandWpf.RelayCommand(Cancel);

                return _cancelCommand;
            }
        }

        /// <summary>
        /// Errors are logged and kept rather than rethrown, so OnClosing runs whether or not the
        /// approval succeeded.
        /// </summary>
        private void Approve()
        {
            try
            {
                this.DataHelper.ApproveItem(this.WorkflowItem, this.Comments);
            }
            catch(Exception ex)
            {
                Logging.Logger.Error("Unexpected error when approving workflow.", ex);
                this.ErrorMessage = ex.Message;
            }
            this.OnClosing();
        }

        private void Reject()
        {
            try
            {
                this.DataHelper.RejectItem(this.WorkflowItem, this.Comments);
            }
            catch (Exception ex)
            {
                Logging.Logger.Error("Unexpected error when rejecting workflow.", ex);
                this.ErrorMessage = ex.Message;
            }
            this.OnClosing();
        }

        private void Cancel()
        {
            try
            {
                this.DataHelper.CancelApprovalRequest(this.WorkflowItem, this.Comments);
            }
            catch (Exception ex)
            {
                Logging.Logger.Error("Unexpected error when canceling workflow.", ex);
                this.ErrorMessage = ex.Message;
            }
            this.OnClosing();
        }
    }
}

/*
 * Extends the event display record with the workflow item it concerns and exposes that item's name
 * and approval progress.
 */
using ContentManager.DataModel;
using System;

namespace ContentManager.UI.Workflow
{
    public class WorkflowTaskItemViewModel : WorkflowEventViewModel
    {
        private readonly IWorkflowItem _workflowItem;

	    public WorkflowTaskItemViewModel(IWorkflowItem item, WorkflowEventType eventCode, string userName, string userDescription, DateTime eventDateTimeUtc, string comments)
            : base(eventCode, userName, userDescription, eventDateTimeUtc, comments)
        {
            // The item is stored without a check, and ItemName and ApproverCount dereference it.
            _workflowItem = item;
        }

        public IWorkflowItem WorkflowItem
        {
            get { return _workflowItem; }
        }

        public string ItemName
        {
            get { return _workflowItem.Name; }
        }

        public string ApproverCount
        {
            // Shows approvals given over approvers needed, so 2 of 3 gives "2/3". A null
            // WorkflowInfo makes this property throw.
            get { return $"{_workflowItem.WorkflowInfo.ApprovedByCount}/{_workflowItem.WorkflowInfo.ApproverCount}"; }
        }
    }
}

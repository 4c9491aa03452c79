/*
 * Extends the workflow event view with the workflow item the event concerns, exposing the item's
 * name and an approved-out-of-total count.
 */
using ContentManager.DataModel;
using System;

namespace ContentManager.UI.ViewModels.Workflow
{
    public class WorkflowTaskItemViewModel : WorkflowEventViewModel
    {
        private readonly IWorkflowItem _workflowItem;

        public WorkflowTaskItemViewModel(IWorkflowItem item, WorkflowEventType eventCode, string userName, string userDescription, DateTime eventDateTimeUtc, string comments)
            : base(eventCode, userName, userDescription, eventDateTimeUtc, comments)
        {
            // The item is not null-checked here, but ItemName and ApproverCount both need it.
            _workflowItem = item;
        }

        public IWorkflowItem WorkflowItem
        {
            get
            {
                return _workflowItem;
            }
        }
        
        public string ItemName
        {
            get
            {
                return _workflowItem.Name;
            }
        }

        public string ApproverCount
        {
            get
            {
                // Two approvals from three approvers gives "2/3". The counts are read on each
                // access, so the text follows the item.
                return $"{_workflowItem.WorkflowInfo.ApprovedByCount}/{_workflowItem.WorkflowInfo.ApproverCount}";
            }
        }
    }
}

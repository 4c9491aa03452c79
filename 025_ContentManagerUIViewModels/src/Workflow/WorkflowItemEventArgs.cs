/*
 * Event data carrying one IWorkflowItem; the constructor stores it as given, and the private
 * setter keeps handlers from replacing it.
 */
using System;
using ContentManager.DataModel;

namespace ContentManager.UI.ViewModels.Workflow
{
    public class WorkflowItemEventArgs : EventArgs
    {
        public WorkflowItemEventArgs(IWorkflowItem wfItem)
        {
            this.WorkflowItem = wfItem;
        }

        /// <summary>
        /// The instance of IWorkflowItem.
        /// </summary>
        public IWorkflowItem WorkflowItem 
        {
            get;
            private set;
        }
    }
}

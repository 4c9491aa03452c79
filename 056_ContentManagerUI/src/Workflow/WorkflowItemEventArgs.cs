/*
 * Passes one workflow item to event handlers; the reference is fixed at construction.
 */
using System;
using ContentManager.DataModel;

namespace ContentManager.UI.Workflow
{
    public class WorkflowItemEventArgs : EventArgs
    {
        public WorkflowItemEventArgs(IWorkflowItem wfItem)
        {
            WorkflowItem = wfItem;
        }

        public IWorkflowItem WorkflowItem { get; private set; }
    }
}

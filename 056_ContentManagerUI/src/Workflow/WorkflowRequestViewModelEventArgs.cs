/*
 * Passes one WorkflowRequestViewModel to event handlers; the reference is fixed at construction.
 */
using System;

namespace ContentManager.UI.Workflow
{
    public class WorkflowRequestViewModelEventArgs : EventArgs
    {
        public WorkflowRequestViewModelEventArgs(WorkflowRequestViewModel vm)
        {
            ViewModel = vm;
        }

        public WorkflowRequestViewModel ViewModel { get; private set; }
    }
}

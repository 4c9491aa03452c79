/*
 * Passes one WorkflowHistoryViewModel to event handlers; the reference is fixed at construction.
 */
using System;

namespace ContentManager.UI.Workflow
{
    public class WorkflowHistoryViewModelEventArgs : EventArgs
    {
        public WorkflowHistoryViewModelEventArgs(WorkflowHistoryViewModel vm)
        {
            ViewModel = vm;
        }

        public WorkflowHistoryViewModel ViewModel { get; private set; }
    }
}

/*
 * Event data carrying one WorkflowHistoryViewModel, set by the constructor and read-only to
 * handlers afterwards.
 */
using System;

namespace ContentManager.UI.ViewModels.Workflow
{
    public class WorkflowHistoryViewModelEventArgs : EventArgs
    {
        public WorkflowHistoryViewModelEventArgs(WorkflowHistoryViewModel vm)
        {
            this.ViewModel = vm;
        }

        public WorkflowHistoryViewModel ViewModel
        {
            get;
            private set;
        }
    }
}

/*
 * Event data that hands a WorkflowRequestViewModel to handlers; the constructor stores it as given
 * and the private setter keeps it fixed afterwards.
 */
using System;

namespace ContentManager.UI.ViewModels.Workflow
{
    public class WorkflowRequestViewModelEventArgs : EventArgs
    {
        public WorkflowRequestViewModelEventArgs(WorkflowRequestViewModel vm)
        {
            this.ViewModel = vm;
        }

        /// <summary>
        /// The instance of WorkflowRequestViewModel.
        /// </summary>
        public WorkflowRequestViewModel ViewModel 
        {
            get;
            private set;
        }
    }
}

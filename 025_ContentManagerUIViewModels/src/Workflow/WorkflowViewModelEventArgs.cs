/*
 * Event data that passes a WorkflowViewModel to handlers; it is set once by the constructor and
 * handlers cannot replace it.
 */
using System;

namespace ContentManager.UI.ViewModels.Workflow
{
    public class WorkflowViewModelEventArgs : EventArgs
    {
        public WorkflowViewModelEventArgs(WorkflowViewModel vm)
        {
            this.ViewModel = vm;
        }

        /// <summary>
        /// The instance of WorkflowViewModel.
        /// </summary>
        public WorkflowViewModel ViewModel 
        {
            get;
            private set;
        }
    }
}

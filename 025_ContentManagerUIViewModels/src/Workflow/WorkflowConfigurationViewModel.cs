/*
 * Wraps a WorkflowConfiguration for binding. Name reads and writes straight through to the wrapped
 * object and raises a change notification only when the value differs. IsInUse is a plain flag
 * that raises no notification.
 */
using ContentManager.DataModel;
using ZalvaTro.UtilWpf.ViewModels;
using System;

namespace ContentManager.UI.ViewModels.Workflow
{
    public class WorkflowConfigurationViewModel : MvvmViewModelBase
    {
        private readonly WorkflowConfiguration _workflowConfiguration;

        public WorkflowConfigurationViewModel(WorkflowConfiguration workflowConfiguration)
        {
            if (workflowConfiguration == null)
            {
                throw new ArgumentNullException(nameof(workflowConfiguration));
            }

            // The same object is exposed as Configuration, so edits made through Name are visible
            // to whoever holds it.
            _workflowConfiguration = workflowConfiguration;
        }
        

        public string Name
        {
            get
            {
                return _workflowConfiguration.Name;
            }
            set
            {
                if (_workflowConfiguration.Name != value)
                {
                    _workflowConfiguration.Name = value;
                    OnPropertyChanged();
                }
            }
        }

        public bool IsInUse { get; set; }

        public WorkflowConfiguration Configuration
        {
            get
            {
                return _workflowConfiguration;
            }
        }
    }

}

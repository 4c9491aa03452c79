/*
 * Exposes a WorkflowConfiguration to bindings; Name reads and writes straight through to the
 * wrapped object and notifies only when the value changes. The wrapped configuration is required
 * at construction and returned as is by Configuration.
 */
using System;
using ContentManager.DataModel;
using GalaSoft.MvvmLight;

namespace ContentManager.UI.Workflow
{
    public class WorkflowConfigurationViewModel : ViewModelBase
    {
        #region Properties

        /// <summary>
        /// The <see cref="Name" /> property's name.
        /// </summary>
        private const string NamePropertyName = "Name";

        #endregion

        private readonly WorkflowConfiguration _workflowConfiguration;

        #region Constructors

        public WorkflowConfigurationViewModel(WorkflowConfiguration workflowConfiguration)
        {
            if (workflowConfiguration == null)
            {
                throw new ArgumentNullException("workflowConfiguration");
            }
            _workflowConfiguration = workflowConfiguration;
        }

        /// <summary>
        /// Gets the Name property.
        /// </summary>
        public string Name
        {
            get { return _workflowConfiguration.Name; }
            set
            {
                if (_workflowConfiguration.Name == value) return;

                _workflowConfiguration.Name = value;
                RaisePropertyChanged(NamePropertyName);
            }
        }

        /// <summary>
        /// A plain auto-property: setting it raises no PropertyChanged, so bindings do not see
        /// later changes.
        /// </summary>
        public bool IsInUse { get; set; }

        public WorkflowConfiguration Configuration
        {
            get { return _workflowConfiguration; }
        }

        #endregion
    }
}

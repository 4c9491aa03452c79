/*
 * Wraps one workflow item of a channel's app configuration for display and pairs it with a
 * scheduled app id. Its display name falls back to the name given at construction whenever a blank
 * value is set. The workflow status is copied once from the item, and after that it changes only
 * through its setter, which raises change notification.
 */
using ZalvaTro.UtilWpf.ViewModels;
using System;
using DataModel = ContentManager.DataModel;

namespace ContentManager.UI.ViewModels.Apps
{
    public class ChannelAppConfigurationViewModel : MvvmViewModelBase
    {
        #region Field Data
        private string _displayName;
        /// <summary>
        /// Fallback value for DisplayName. It is assigned before DisplayName in the constructor so
        /// the setter can already use it.
        /// </summary>
        private readonly string _defaultDisplayName;
        private DataModel.ApprovalStatus _workflowStatus;
        #endregion


        #region Constructors
        public ChannelAppConfigurationViewModel(DataModel.IWorkflowItem item, string displayName, Guid schAppId)
        {
            WorkflowItem = item;
            _defaultDisplayName = displayName;
            DisplayName = displayName;
            ScheduledAppUniqueId = schAppId;

            if (item != null)
            {
                // Without an item, the status stays at the enum's default value.
                WorkflowStatus = item.WorkflowStatus;
            }
        }
        #endregion


        #region Public Properties
        public DataModel.IWorkflowItem WorkflowItem { get; private set; }

        public string DisplayName
        {
            get
            {
                return _displayName;
            }
            set
            {
                // The check compares the raw value. Setting "" while the default is shown still
                // reassigns the default and raises PropertyChanged.
                if (_displayName != value)
                {
                    _displayName = !string.IsNullOrWhiteSpace(value)
                             ? value
                             : _defaultDisplayName;

                    OnPropertyChanged(nameof(DisplayName));
                }
            }
        }

        public Guid ScheduledAppUniqueId { get; private set; }

        public string ItemName
        {
            get
            {
                // Null when there is no workflow item.
                return WorkflowItem?.Name;
            }
        }

        public DataModel.ApprovalStatus WorkflowStatus
        {
            get
            {
                return _workflowStatus;
            }
            set
            {
                SetProperty(ref _workflowStatus, value);
            }
        }
        #endregion
    }
}

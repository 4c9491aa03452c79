using ContentManager.DataModel;
using ContentManager.DataModel.Apps;

namespace ContentManager.Services.WorkflowManagement
{
    /// <summary>
    /// A factory class for getting instances of the appropriate <see cref="WorkflowManager"/> subclass
    /// for a given workflow-enabled item.
    /// </summary>
    public static class WorkflowManagerFactory
    {
        /// <summary>
        /// Creates an instance of the appropriate <see cref="WorkflowManager"/> subclass
        /// for the given workflow-enabled item.
        /// </summary>
        /// <param name="item">The item to create the manager for.</param>
        /// <param name="workingData">Session working data.</param>
        /// <param name="dataHelper">Data helper.</param>
        /// <param name="notificationService">Notification Service</param>
        /// <param name="directoryLookupHelper">Directory Lookup Helper</param>
        /// <returns>An instance of the appropriate subclass for the given item.</returns>
        public static WorkflowManager CreateManagerForWorkflowItem(IWorkflowItem item, WorkingDataSet workingData, IDataProviderHelper dataHelper, INotificationService notificationService, IDirectoryLookupHelper directoryLookupHelper)
        {
            // Returns null for any item that is neither Content nor SignAppConfiguration, so
            // callers must check the result. Content is tested first, so a type matching both gets
            // the content manager.
            WorkflowManager mgr = null;
            if (item is Content)
            {
                mgr = new ContentWorkflowManager(workingData, dataHelper, notificationService, directoryLookupHelper);
            }
            else if (item is SignAppConfiguration)
            {
                mgr = new SignAppCfgWorkflowManager(workingData, dataHelper, notificationService, directoryLookupHelper);
            }
            return mgr;
        }
    }
}

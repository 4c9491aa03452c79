namespace ZALVATRO.ContentManagerShared
{
    /// <summary>
    /// Describes the outcome of a delete operation.
    /// </summary>
    public enum DeleteStatus
    {
        /// <summary>
        /// No action has been taken yet.
        /// </summary>
        None,

        /// <summary>
        /// Delete was carried out successfully.
        /// </summary>
        Success,

        /// <summary>
        /// Missing permission.
        /// </summary>
        ErrorPermissions,

        /// <summary>
        /// Delete not allowed when content is sent to workflow.
        /// </summary>
        ErrorWorkflow,

        /// <summary>
        /// Delete not allowed when content is sent to workflow and contained in approved scheduled signapp.
        /// </summary>
        ErrorWorkflowApprovedSchedApps
    }
}

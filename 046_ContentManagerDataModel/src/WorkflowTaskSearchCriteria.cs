/*
 * Three workflow task search criteria, named as roles: submitter, approver and admin.
 */
namespace ContentManager.DataModel
{
    public enum WorkflowTaskSearchCriteria
    {
        Submitter,
        Approver,
        Admin
    }
}

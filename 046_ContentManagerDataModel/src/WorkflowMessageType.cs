/*
 * Kinds of workflow message: request, interim or final approval, rejection, cancellation.
 */
namespace ContentManager.DataModel
{
    public enum WorkflowMessageType
    {
        ApprovalRequested,
        ApprovedInterim,
        ApprovedFinal,
        Rejected,
        Canceled
    }
}

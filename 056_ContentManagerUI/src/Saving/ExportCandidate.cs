/*
 * Wraps an item for the export picker with the label shown for it and a selection flag that starts
 * unset.
 */
using ContentManager.DataModel;

namespace ContentManager.UI.Saving
{
    public class ExportCandidate<T> where T : ILevel
    {
        public ExportCandidate(T item, bool showStatusForWorkingCopyItems)
        {
            var workflowItem = item as IWorkflowItem;
            // The status is added only when it is requested and the item is a workflow item that
            // has a working copy or is not the original, giving "{Name} - ({WorkflowStatus})".
            // Otherwise the bare name is shown.
            if (showStatusForWorkingCopyItems && workflowItem is not null && (workflowItem.HasWorkingCopy || !workflowItem.IsOriginalItem))
            {
                DisplayName = $"{item.Name} - ({workflowItem.WorkflowStatus})";
            }
            else
            {
                DisplayName = item.Name;
            }

            Level = item;
            IsSelected = false;
        }

        public string DisplayName { get; }
        public bool IsSelected { get; set; }
        public T Level { get; }
    }
}

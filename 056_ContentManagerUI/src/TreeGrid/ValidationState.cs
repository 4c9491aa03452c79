/*
 * Lists validation outcomes: Valid, a missing source or target, or a conflict over level, media
 * type, permissions, subscriptions or workflow.
 */
using ContentManager.DataModel;

namespace ContentManager.UI.TreeGrid
{
    public enum ValidationState
    {
        Valid,
        NoSource,
        NoTarget,
        LevelConflict,
        MediaTypeConflict,
        UnsupportedTypeConflict,
        ScheduleFormatTemplatePermissionConflict,
        ScheduleContentPermissionConflict,
        SubscriptionAlreadyExists,
        SubscriptionPermissionConflict,
        AddItemPermissionConflict,
        WorkflowConflict
    }
}

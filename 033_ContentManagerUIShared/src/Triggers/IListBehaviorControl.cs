using ContentManager.DataModel;

namespace ContentManager.UI.Shared.Triggers;

/// <summary>
/// Represents a contract for a linked-list user control.
/// </summary>
public interface IListBehaviorControl : IBehaviorControl
{
    /// <summary>
    /// Null when the control is not tied to a scheduled item.
    /// </summary>
    ScheduledContent? SourceScheduledItem { get; }
};

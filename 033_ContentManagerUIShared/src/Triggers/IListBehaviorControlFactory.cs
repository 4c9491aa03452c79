/*
 * Builds a list behavior control for a scheduled item, or returns null.
 */
using ContentManager.DataModel;
using ZalvaTro.Download.Context;

namespace ContentManager.UI.Shared.Triggers;

public interface IListBehaviorControlFactory
{
    IListBehaviorControl? Create(ScheduledContent sourceScheduledItem, IPlayerContext context);
}

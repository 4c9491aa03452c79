/*
 * Builds a ListBehaviorControl for a scheduled item and player context, giving callers only the
 * IListBehaviorControl interface because the class itself is internal.
 */
using ContentManager.DataModel;
using ContentManager.UI.Shared.Triggers;
using ZalvaTro.Download.Context;

namespace ContentManager.UI.LiveData
{
    public class ListBehaviorControlFactory : IListBehaviorControlFactory
    {
        public IListBehaviorControl Create(ScheduledContent sourceScheduledItem, IPlayerContext context)
        {
            return new ListBehaviorControl(sourceScheduledItem, context);
        }
    }
}

/*
 * Removes null entries from an event list content's joins and records one gap repair for them.
 * Nothing below the joins is visited.
 */
using ContentManager.DataModel;

namespace ContentManager.Services.DataRepair
{
    public class EventListContentRepairStrategy : RepairStrategy
    {
        private readonly EventListContent _content;
        
        public EventListContentRepairStrategy(EventListContent content, RepairStrategySession session) : base(session)
        {
            _content = content;
        }

        public override void Execute()
        {
            bool nullChildrenFound;

            // Two nulls in the joins still give a single repair item, because only the flag is
            // checked.
            var joins = FindNullChildren(_content.Joins, out nullChildrenFound);
            if (nullChildrenFound)
            {
                _content.Joins = joins;
                Session.AddRepair(new RemoveListGapsRepairItem(_content, "Joins"));
            }
        }
    }
}

/*
 * Adds no state or behaviour to EventListLayout; only its type differs.
 */
namespace ContentManager.DataModel
{
    public class TabularEventListLayout : EventListLayout
    {
        public TabularEventListLayout() : base() {}
    }
}

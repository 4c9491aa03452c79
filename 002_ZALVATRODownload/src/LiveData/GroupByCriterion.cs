/*
 * Base for one group-by key; subclasses compute an event's grouping string from the container.
 */
namespace ZalvaTro.Download.LiveData
{
    internal abstract class GroupByCriterion
    {
        public abstract string Value(LiveDataContainer container);
    }
}

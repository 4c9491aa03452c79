/*
 * Records of the fixes made during repair. Each one holds the level that was changed. The two
 * kinds describe either a collection cleaned of gaps or a scheduled item removed because its
 * content is missing, and ToString gives the text for each.
 */
using ContentManager.DataModel;
using System.Linq;

namespace ContentManager.Services.DataRepair
{
    public abstract class RepairItem
    {
        public RepairItem(ILevel repairedItem)
        {
            RepairedItem = repairedItem;
        }

        public ILevel RepairedItem { get; private set; }
    }

    public class RemoveListGapsRepairItem : RepairItem
    {
        public RemoveListGapsRepairItem(ILevel repairedItem, string collectionName) : base(repairedItem)
        { 
            CollectionName = collectionName;
        }

        public string CollectionName { get; private set; }

        /// <summary>
        /// For example: "Removed gaps from 'Subscriptions' collection of Playlist: 'Morning'",
        /// using the runtime type name of the repaired level.
        /// </summary>
        public override string ToString()
        {
            return string.Format("Removed gaps from '{0}' collection of {1}: '{2}'", CollectionName, RepairedItem.GetType().Name, RepairedItem.Name);
        }
    }

    public class RemoveInvalidScheduledItem : RepairItem
    {
        public RemoveInvalidScheduledItem(ILevel repairedItem, ILevel deletedItem) : base(repairedItem)
        {
            DeletedItem = deletedItem;
        }

        public ILevel DeletedItem { get; private set; }

        /// <summary>
        /// Identifies the removed item by its UniqueId.
        /// </summary>
        public override string ToString()
        {
            return string.Format("Removed invalid scheduled item (id={0}) from {1}: '{2}'", DeletedItem.UniqueId, RepairedItem.GetType().Name, RepairedItem.Name);
        }
    }
}

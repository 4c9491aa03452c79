/*
 * Two small immutable carriers that pair tree levels: one holds a parent and child for item
 * creation, the other a drag source, a destination and a flag that can only be set through its
 * constructor.
 */
using ContentManager.DataModel;

namespace ContentManager.UI.TreeGrid
{
    public struct TreeItemCreationData
    {
        public TreeItemCreationData(ILevel parent, ILevel child)
        {
            Parent = parent;
            Child = child;
        }

        public ILevel Parent { get; }
        public ILevel Child { get; }
    }

    public class TreeItemDragDropData
    {
        public ILevel Source { get; }

        public ILevel Dest { get; }

        public bool DeleteSource { get; }

        public TreeItemDragDropData(ILevel source, ILevel dest, bool deleteSource)
        {
            Source = source;
            Dest = dest;
            DeleteSource = deleteSource;
        }
    }
}

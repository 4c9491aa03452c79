/*
 * Creates ITreeGridNode instances backed by NineRays nodes, either new ones or ones recovered from
 * an IDataObject.
 */
using NineRays.Windows.Forms.Data;

using System.Windows.Forms;

namespace ContentManager.UI.TreeGrid
{
    public class FlyGridNodeFactory : ITreeGridNodeFactory
    {
        #region ITreeGridNodeFactory implementation

        public ITreeGridNode Create()
        {
            return new FlyGridNode();
        }

        public ITreeGridNode Create(object value, int imageIndex)
        {
            return new FlyGridNode(value, imageIndex);
        }

        public ITreeGridNode CreateFromDataObject(IDataObject data)
        {
            // A wrapper found in the data is returned as it is. Otherwise the first raw node found
            // is wrapped, checking TreeViewNode, then Node, then FlyGridColorNode; null means none
            // matched.
            FlyGridNode fgn = data.GetData(typeof(FlyGridNode)) as FlyGridNode;
            if (fgn != null)
            {
                return fgn;
            }

            var node = (data.GetData(typeof(TreeViewNode)) as TreeViewNode) ??
                        data.GetData(typeof(Node)) as Node ??
                        data.GetData(typeof(FlyGridColorNode)) as FlyGridColorNode;
            return node == null ? null : new FlyGridNode(node);
        }
        #endregion ITreeGridNodeFactory implementation
    }
}

/*
 * Adapts a NineRays NodeBase to the ITreeGridNode interface, so the rest of the UI can work with
 * grid rows through that interface. Each instance holds only the wrapped node, and every property
 * forwards to it. Navigation members (Parent, siblings, children, TreeGrid) build new wrapper
 * objects on every call rather than caching them. Two wrappers are therefore equal exactly when
 * their underlying nodes are equal, and hash-based lookups elsewhere depend on that. Members tied
 * to a node subtype, such as highlighting and image indexes, do nothing or return defaults when
 * the node is of another type.
 */
using NineRays.Windows.Forms.Data;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

namespace ContentManager.UI.TreeGrid
{
    public class FlyGridNode : ITreeGridNode
    {
        public NodeBase Node { get; }

        /// <summary>
        /// A parameterless node is a FlyGridColorNode with a null value and image index 0.
        /// </summary>
        public FlyGridNode()
            : this(null, 0)
        {
        }

        public FlyGridNode(object value, int imageIndex)
        {
            Node = new FlyGridColorNode(value, imageIndex);
        }

        public FlyGridNode(NodeBase node)
        {
            // Null is rejected here, and the other constructors always create a node, so Node is
            // never null.
            Node = node ?? throw new ArgumentNullException(nameof(node));
        }

        public object Value
        {
            get
            {
                return Node.Value;
            }
            set
            {
                Node.Value = value;
            }
        }

        public bool Highlighted
        {
            get
            {
                // Only a FlyGridColorNode carries highlighting; any other node reads as false and
                // ignores writes.
                return Node is FlyGridColorNode colorNode && colorNode.Highlighted;
            }
            set
            {
                if (Node is FlyGridColorNode colorNode)
                {
                    colorNode.Highlighted = value;
                }
            }
        }

        public bool Expanded
        {
            get
            {
                return Node.Expanded;
            }
            set
            {
                Node.Expanded = value;
            }
        }

        public bool Selected
        {
            get
            {
                return Node.Selected;
            }
            set
            {
                Node.Selected = value;
            }
        }
        public int ImageIndex
        {
            get
            {
                // Image indexes exist only on TreeViewNode; other node types report 0 and ignore
                // writes, here and in SelectedImageIndex.
                return Node is TreeViewNode tNode ? tNode.ImageIndex : 0;
            }
            set
            {
                if (Node is TreeViewNode tNode)
                {
                    tNode.ImageIndex = value;
                }
            }
        }

        public int SelectedImageIndex
        {
            get
            {
                return Node is TreeViewNode tNode ? tNode.SelectedImageIndex : 0;
            }
            set
            {
                if (Node is TreeViewNode tNode)
                {
                    tNode.SelectedImageIndex = value;
                }
            }
        }

        /// <summary>Returns the parent object for this object</summary>
        /// <value>
        /// The parent object for this object or null if there is none.
        /// </value>
        public ITreeGridNode Parent
        {
            get {
                // A new wrapper is made on every read, so compare parents with Equals, not by
                // reference.
                return Node?.Parent == null ? null : new FlyGridNode(Node.Parent);
            }
        }

        /// <summary>Returns the index of the node</summary>
        public int Index
        {
            get
            {
                return Node.Index;
            }
        }
        public bool HasChildren
        {
            get
            {
                return Node.HasChildren;
            }
        }
        public IList Items
        {
            get
            {
                // This is a live view: writes through the returned list change the node's
                // children, and FlyGridNodeCollection unwraps FlyGridNode arguments to their
                // NodeBase.
                return new FlyGridNodeCollection(Node.Items);
            }
        }

        public IEnumerable<ITreeGridNode> TypedItems
        {
            get
            {
                // Unlike Items, this is a snapshot list: children added later are not in it, and
                // children that are not NodeBase are skipped.
                List<ITreeGridNode> list = new List<ITreeGridNode>();
                var children = Node.Items;
                if (children != null && children.Count > 0)
                {
                    foreach (var child in children)
                    {
                        if (child is NodeBase nb)
                        {
                            list.Add(new FlyGridNode(nb));
                        }
                    }
                }
                return list;
            }
        }

        public ITreeGrid TreeGrid
        {
            get
            {
                // Each read wraps the node's FlyGrid anew; the wrapper holds nothing but the grid.
                return new FlyGridWrapper(Node.FlyGrid);
            }
        }
        public bool IsRoot
        {
            get
            {
                return Node is RootNode;
            }
        }

        public string TreeGridName
        {
            get
            {
                return Node.FlyGrid?.Name;
            }
        }

        public void EnsureVisible()
        {
            // Nodes not attached to a grid are left untouched.
            if (Node.FlyGrid == null)
            {
                return;
            }

            // Every ancestor is expanded first, from the node's parent up to the top, so the
            // node's row is shown before the active port scrolls to it.
            for (var parent = Node; parent.Parent != null; parent = parent.Parent)
            {
                parent.Parent.Expanded = true;
            }

            Node.FlyGrid.ActivePort.EnsureVisible(Node);
        }

        public void ExpandAll()
        {
            Node.ExpandAll();
        }

        public ITreeGridNode GetNextSibling()
        {
            ITreeGridNode fgn = null;
            // Returns null when there is no next sibling, otherwise a new wrapper; GetPrevSibling
            // works the same way.
            var next = Node.GetNextSibling();
            if (next != null)
            {
                fgn = new FlyGridNode(next);
            }
            return fgn;
        }

        public ITreeGridNode GetPrevSibling()
        {
            ITreeGridNode fgn = null;
            var next = Node.GetPrevSibling();
            if (next != null)
            {
                fgn = new FlyGridNode(next);
            }
            return fgn;
        }

        public ITreeGridNode GetParent()
        {
            return Parent;
        }

        public void Remove()
        {
            Node.Remove();
        }

        public void AddToList(IList nodes)
        {
            // The raw NodeBase is added, not this wrapper.
            nodes.Add(Node);
        }

        public void Invalidate()
        {
            // Detached nodes with no FlyGrid are skipped silently.
            Node.FlyGrid?.InvalidateNode(Node);
        }

        public override bool Equals(object obj)
        {
            // Equality and the hash both defer to the wrapped node, so separate wrappers of the
            // same row match in sets and dictionaries; any object that is not a FlyGridNode is
            // unequal.
            bool result = false;
            if (obj is FlyGridNode fgn)
            {
                result = Node.Equals(fgn.Node);
            }

            return result;
        }

        public override int GetHashCode()
        {
            return Node.GetHashCode();
        }

    }
}

// Stand-in for FlyGrid's node model (NineRays.Windows.Forms.Data; no registry serves FlyGrid): a node holds a value
// (one object, or an object[] with a value a column), its child nodes, and its expanded and selected states.
using System;
using System.Collections;
using System.Windows.Forms;

namespace NineRays.Windows.Forms.Data
{
    /// <summary>A node of the grid's tree.</summary>
    public abstract class NodeBase
    {
        bool _expanded;
        bool _selected;

        protected NodeBase()
        {
            Items = new NodeCollection(this);
        }

        /// <summary>The node's value: one object, or an object[] holding a value a column.</summary>
        public object Value { get; set; }

        public NodeCollection Items { get; }

        public NodeBase Parent { get; internal set; }

        /// <summary>The grid the node stands in, found through its root.</summary>
        public virtual FlyGrid FlyGrid => Parent?.FlyGrid;

        public bool HasChildren => Items.Count > 0;

        public int Index => Parent == null ? -1 : Parent.Items.IndexOf(this);

        /// <summary>How deep the node stands: 0 for a row of the grid's top level.</summary>
        public int Depth
        {
            get
            {
                int depth = -1;
                for (var node = Parent; node != null; node = node.Parent)
                    depth++;
                return Math.Max(depth, 0);
            }
        }

        public bool Expanded
        {
            get => _expanded;
            set
            {
                if (_expanded == value)
                    return;
                _expanded = value;
                FlyGrid?.OnNodeExpandChanged(this);
            }
        }

        public bool Selected
        {
            get => _selected;
            set
            {
                if (_selected == value)
                    return;
                _selected = value;
                FlyGrid?.OnNodeSelectedChanged(this);
            }
        }

        internal void SetSelected(bool value) => _selected = value;

        /// <summary>The value shown in a column: the array's element, or the value itself in column 0.</summary>
        public object GetCellValue(int columnIndex)
        {
            if (Value is object[] values)
                return columnIndex >= 0 && columnIndex < values.Length ? values[columnIndex] : null;
            return columnIndex == 0 ? Value : null;
        }

        public void ExpandAll()
        {
            Expanded = true;
            foreach (NodeBase child in Items)
                child.ExpandAll();
        }

        public NodeBase GetNextSibling()
        {
            if (Parent == null)
                return null;
            int index = Index + 1;
            return index < Parent.Items.Count ? Parent.Items[index] : null;
        }

        public NodeBase GetPrevSibling()
        {
            if (Parent == null)
                return null;
            int index = Index - 1;
            return index >= 0 ? Parent.Items[index] : null;
        }

        public void Remove()
        {
            Parent?.Items.Remove(this);
        }
    }

    /// <summary>A plain node.</summary>
    public class Node : NodeBase
    {
        public Node()
        {
        }

        public Node(object value)
        {
            Value = value;
        }
    }

    /// <summary>A node with an image (an index in the grid's image list).</summary>
    public class TreeViewNode : Node
    {
        public TreeViewNode()
        {
        }

        public TreeViewNode(object value, int imageIndex) : base(value)
        {
            ImageIndex = imageIndex;
            SelectedImageIndex = imageIndex;
        }

        public int ImageIndex { get; set; }

        public int SelectedImageIndex { get; set; }
    }

    /// <summary>The hidden node whose children are the grid's rows.</summary>
    public class RootNode : NodeBase
    {
        readonly FlyGrid _grid;

        public RootNode(FlyGrid grid)
        {
            _grid = grid;
        }

        public override FlyGrid FlyGrid => _grid;
    }

    /// <summary>The children of a node.</summary>
    public class NodeCollection : CollectionBase
    {
        readonly NodeBase _owner;

        public NodeCollection(NodeBase owner)
        {
            _owner = owner;
        }

        public NodeBase this[int index] => (NodeBase)List[index];

        public int Add(NodeBase node) => List.Add(node);

        public void AddRange(NodeBase[] nodes)
        {
            foreach (var node in nodes)
                Add(node);
        }

        public void Insert(int index, NodeBase node) => List.Insert(index, node);

        public void Remove(NodeBase node)
        {
            if (List.Contains(node))
                List.Remove(node);
        }

        public bool Contains(NodeBase node) => List.Contains(node);

        public int IndexOf(NodeBase node) => List.IndexOf(node);

        /// <summary>Sorts the nodes and, below each, its children.</summary>
        public void Sort(IComparer comparer)
        {
            InnerList.Sort(comparer);
            foreach (NodeBase node in InnerList)
                node.Items.Sort(comparer);
        }

        protected override void OnValidate(object value)
        {
            if (!(value is NodeBase))
                throw new ArgumentException("Only nodes can be added.", nameof(value));
        }

        protected override void OnInsertComplete(int index, object value)
        {
            ((NodeBase)value).Parent = _owner;
            _owner.FlyGrid?.OnNodesChanged();
        }

        protected override void OnRemoveComplete(int index, object value)
        {
            var node = (NodeBase)value;
            node.Parent = null;
            _owner.FlyGrid?.OnNodesChanged();
        }

        protected override void OnClear()
        {
            foreach (NodeBase node in InnerList)
                node.Parent = null;
        }

        protected override void OnClearComplete()
        {
            _owner.FlyGrid?.OnNodesChanged();
        }
    }
}

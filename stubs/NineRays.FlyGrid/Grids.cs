// Stand-in for FlyGrid's columns, rows and hit testing (NineRays.Windows.Forms.Grids; no registry serves FlyGrid):
// columns with caption, field name, width and sort order; the rows as the nodes below the grid's root, laid out one
// visible node a row; a hit test tells which row and part of the grid a point falls on.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using NineRays.Windows.Forms.Data;

namespace NineRays.Windows.Forms.Grids
{
    /// <summary>How a column's width is found.</summary>
    public enum ColumnFitMode
    {
        AutoSize,
        Fill,
        AllCellsFill,
        Proportional,
    }

    /// <summary>How the grid looks.</summary>
    public enum GridStyle
    {
        Standard,
        Explorer,
    }

    [Flags]
    public enum GridOptions
    {
        None = 0,
        ShowSplits = 0x1,
        ShowRowLines = 0x2,
        ShowHeaders = 0x4,
        ShowEmptyRows = 0x8,
        RememberHideState = 0x10,
        NonParentsSelectable = 0x20,
        NamespacesSupport = 0x40,
        Gridlines = 0x80,
        FullRowSelect = 0x100,
        ExpandOnClick = 0x200,
        Emphasized = 0x400,
        DynamicTooltip = 0x800,
        CustomColumns = 0x1000,
        ClickSelect = 0x2000,
        AutoSortOnInsert = 0x4000,
    }

    [Flags]
    public enum RowsOptions
    {
        None = 0,
    }

    [Flags]
    public enum ColumnsOptions
    {
        None = 0,
        WidthsFromCells = 0x1,
        ToolTip = 0x2,
        Sorting = 0x4,
        Sizable = 0x8,
        ShowText = 0x10,
        ShowRootLines = 0x20,
        ShowOutline = 0x40,
        ShowLines = 0x80,
        ShowImages = 0x100,
        ShowHeaders = 0x200,
        ShowDividerMarks = 0x400,
        ShowCheckBoxes = 0x800,
        ResizeToFit = 0x1000,
        Movable = 0x2000,
        MenuPositioning = 0x4000,
        KeepColumnsWidthsSumEqualToGridWidth = 0x8000,
        Hideable = 0x10000,
        Customizable = 0x20000,
        CellMergingByEditModeForce = 0x40000,
        CanSort = 0x80000,
        CanSelectorsAutoResize = 0x100000,
        CanResize = 0x200000,
        CanMove = 0x400000,
        CanHide = 0x800000,
        Autosize = 0x1000000,
        AutoWidthFit = 0x2000000,
        AutoSortOnInsert = 0x4000000,
        AllowDropListAssign = 0x8000000,
    }

    /// <summary>A grid column: shows one value of each node.</summary>
    public class Column
    {
        public Column()
        {
        }

        public Column(string caption)
        {
            Caption = caption;
            FieldName = caption;
        }

        public string Caption { get; set; } = string.Empty;

        string _fieldName = string.Empty;

        /// <summary>The field the column shows; a column given none shows the field its caption names (the grids'
        /// designers set only a caption where the two are the same, and the controllers look columns up by field).</summary>
        public string FieldName
        {
            get => string.IsNullOrEmpty(_fieldName) ? Caption : _fieldName;
            set => _fieldName = value;
        }

        public int Width { get; set; } = 100;

        public string ImageKey { get; set; } = string.Empty;

        public ImageList ImageList { get; set; }

        public ColumnFitMode FitMode { get; set; }

        public Color BackColor { get; set; } = Color.Empty;

        public bool Visible { get; set; } = true;

        public SortOrder SortOrder { get; set; }

        public bool AllowSorting { get; set; } = true;

        public bool AllowMove { get; set; } = true;

        public StringTrimming Trimming { get; set; } = StringTrimming.EllipsisCharacter;

        /// <summary>The columns this one belongs to.</summary>
        public Columns Owner { get; internal set; }
    }

    /// <summary>The column that draws the tree: outline, lines, images.</summary>
    public class TreeViewColumn : Column
    {
        public bool ShowRootLines { get; set; } = true;

        public bool ShowOutline { get; set; } = true;

        public bool ShowOutlineWithPrintPreview { get; set; }

        public bool ShowLines { get; set; } = true;

        public bool ShowImages { get; set; } = true;

        public bool ShowCheckBoxes { get; set; }

        public bool CheckBoxesReadOnly { get; set; }

        public bool HotTrack { get; set; }
    }

    /// <summary>A column in the field map, the order the nodes' values follow.</summary>
    public class ColumnFieldTag
    {
        public ColumnFieldTag(Column column)
        {
            Column = column;
        }

        public Column Column { get; }

        public string FieldName => Column.FieldName;
    }

    /// <summary>The grid's columns in display order.</summary>
    public class ColumnCollection : CollectionBase
    {
        readonly Columns _owner;

        public ColumnCollection(Columns owner)
        {
            _owner = owner;
        }

        public Column this[int index] => (Column)List[index];

        /// <summary>The column with this field name, or null.</summary>
        public Column this[string fieldName] => InnerList.Cast<Column>().FirstOrDefault(c => c.FieldName == fieldName);

        public int Add(Column column) => List.Add(column);

        public void AddRange(Column[] columns)
        {
            foreach (var column in columns)
                Add(column);
        }

        public void Remove(Column column) => List.Remove(column);

        public bool Contains(Column column) => List.Contains(column);

        public int IndexOf(Column column) => List.IndexOf(column);

        public void Sort(IComparer comparer) => InnerList.Sort(comparer);

        protected override void OnInsertComplete(int index, object value)
        {
            ((Column)value).Owner = _owner;
            _owner.ResetColumnMap();
        }

        protected override void OnRemoveComplete(int index, object value) => _owner.ResetColumnMap();

        protected override void OnClearComplete() => _owner.ResetColumnMap();
    }

    /// <summary>The grid's columns, their headers and their field map.</summary>
    public class Columns
    {
        readonly List<ColumnFieldTag> _columnMap = new List<ColumnFieldTag>();

        public Columns(FlyGrid grid)
        {
            Grid = grid;
            Items = new ColumnCollection(this);
        }

        public FlyGrid Grid { get; }

        public ColumnCollection Items { get; }

        public Color HeadersColor { get; set; } = SystemColors.Control;

        public int HeadersHeight { get; set; } = 20;

        public ColumnsOptions Options { get; set; } = ColumnsOptions.ShowText | ColumnsOptions.ShowHeaders;

        /// <summary>The columns sorted on, in display order.</summary>
        public Column[] SortColumns =>
            Items.Cast<Column>().Where(c => c.AllowSorting && c.SortOrder != SortOrder.None).ToArray();

        /// <summary>Takes the field map (the order of the nodes' values) from the display order.</summary>
        public void ResetColumnMap()
        {
            _columnMap.Clear();
            foreach (Column column in Items)
                _columnMap.Add(new ColumnFieldTag(column));
        }

        public IList GetColumnMap() => _columnMap;

        public int FieldMapIndexOf(Column column) => _columnMap.FindIndex(t => t.Column == column);

        public int FieldMapIndexOf(string fieldName) => _columnMap.FindIndex(t => t.FieldName == fieldName);
    }

    /// <summary>The grid's rows: the nodes below its root, one visible node a row.</summary>
    public class Rows
    {
        readonly FlyGrid _grid;

        public Rows(FlyGrid grid)
        {
            _grid = grid;
            Root = new RootNode(grid);
        }

        public RootNode Root { get; }

        public NodeCollection Items => Root.Items;

        public int DefaultRowHeight { get; set; } = 18;

        /// <summary>The nodes selected, in row order.</summary>
        public ICollection SelectedNodes => VisibleNodes().Concat(HiddenNodes()).Where(n => n.Selected).Distinct().ToList();

        /// <summary>Sorts every level on the columns given, through the grid's comparer.</summary>
        public void Sort(Column[] sortColumns)
        {
            Items.Sort(_grid.CreateComparer(sortColumns));
            _grid.Invalidate();
        }

        /// <summary>The node shown on a row (0 the first row), or null.</summary>
        public NodeBase GetNodeFromRow(int row)
        {
            var nodes = VisibleNodes();
            return row >= 0 && row < nodes.Count ? nodes[row] : null;
        }

        public int GetRowFromNode(NodeBase node) => VisibleNodes().IndexOf(node);

        public void RefreshNodes() => _grid.Invalidate();

        public void ExpandAll()
        {
            foreach (NodeBase node in Items)
                node.ExpandAll();
        }

        /// <summary>The nodes shown, in row order: each node, then its children while it is expanded.</summary>
        public List<NodeBase> VisibleNodes()
        {
            var result = new List<NodeBase>();
            void Add(NodeCollection nodes)
            {
                foreach (NodeBase node in nodes)
                {
                    result.Add(node);
                    if (node.Expanded)
                        Add(node.Items);
                }
            }
            Add(Items);
            return result;
        }

        IEnumerable<NodeBase> HiddenNodes()
        {
            IEnumerable<NodeBase> All(NodeCollection nodes) =>
                nodes.Cast<NodeBase>().SelectMany(n => new[] { n }.Concat(All(n.Items)));
            return All(Items);
        }

        /// <summary>The rows' own options (the 056 template grid sets none).</summary>
        public RowsOptions Options { get; set; }
    }

    /// <summary>Holds columns (the grid).</summary>
    public interface IColumnsHolder
    {
        Columns Columns { get; }
    }

    /// <summary>What a cell is drawn with; a styled node may change its colours.</summary>
    public class CellDrawInfo
    {
        public NodeBase node;
        public Column column;
        public Color customBackColor = Color.Empty;
        public Color customForeColor = Color.Empty;
    }

    /// <summary>A node that sets the colours of its cells before they are drawn.</summary>
    public interface IStyledNode
    {
        void OnBeginPaint(CellDrawInfo info);

        void OnEndPaint(CellDrawInfo info);
    }

    /// <summary>The parts of the grid a point can fall on.</summary>
    [Flags]
    public enum HitTest
    {
        None = 0,
        ColumnRowHeaderDivision = 0x1,
        Cell = 0x2,
        InCellArea = 0x4,
        CellExpandableArea = 0x8,
        CellEditButtonArea = 0x10,
        HierarchyButton = 0x20,
        EmptyArea = 0x40,
        /// <summary>On a row (anywhere across it).</summary>
        Row = 0x80,
        /// <summary>On the tree part of a row (indent, outline button, image).</summary>
        Hierarchy = 0x100,
    }

    /// <summary>Where a point falls: the part, the row and column, and the port (view) of the rows.</summary>
    public class HitTestInfo
    {
        public HitTest HitTest;
        public int Row = -1;
        public int Column = -1;
        public Port port;
    }

    /// <summary>The scrolled view of the grid's rows.</summary>
    public class Port
    {
        readonly FlyGrid _grid;

        public Port(FlyGrid grid)
        {
            _grid = grid;
        }

        public Rows Rows => _grid.Rows;

        /// <summary>The first row shown.</summary>
        public int TopRow { get; internal set; }

        /// <summary>Scrolls so the node's row is shown.</summary>
        public void EnsureVisible(NodeBase node)
        {
            int row = Rows.GetRowFromNode(node);
            if (row < 0)
                return;
            int shown = Math.Max(1, _grid.RowsAreaHeight / Rows.DefaultRowHeight);
            if (row < TopRow)
                _grid.SetTopRow(row);
            else if (row >= TopRow + shown)
                _grid.SetTopRow(row - shown + 1);
        }

        /// <summary>The client rectangle of a node's cell in a column of the field map.</summary>
        public Rectangle GetEditableCellRect(int col, NodeBase node)
        {
            int row = Rows.GetRowFromNode(node);
            if (row < 0)
                return Rectangle.Empty;
            var column = (_grid.Columns.GetColumnMap().Count > col && col >= 0)
                ? ((ColumnFieldTag)_grid.Columns.GetColumnMap()[col]).Column : null;
            if (column == null)
                return Rectangle.Empty;
            int left = 0;
            foreach (Column c in _grid.Columns.Items)
            {
                if (!c.Visible)
                    continue;
                if (c == column)
                    break;
                left += _grid.ColumnWidth(c);
            }
            return new Rectangle(left, _grid.RowTop(row), _grid.ColumnWidth(column), Rows.DefaultRowHeight);
        }

        /// <summary>How many rows the rows area has room for.</summary>
        public int VisibleRowsCount => Math.Max(1, _grid.RowsAreaHeight / Rows.DefaultRowHeight);
    }
}

// Stand-in for the FlyGrid control (NineRays.Windows.Forms; no registry serves FlyGrid): a plain WinForms control
// that holds columns and a tree of nodes and draws them as rows under column headers, each node indented by its
// depth with an outline button and its image. A click selects a row (Ctrl adds to the selection) or toggles a node;
// a double click raises NodeDblClick; the wheel and the arrow keys scroll and move the selection.
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using NineRays.Windows.Drawing;
using NineRays.Windows.Forms.Data;
using NineRays.Windows.Forms.Grids;

namespace NineRays.Windows.Forms
{
    /// <summary>A node event of the grid.</summary>
    public delegate void NodeHandler(object sender, NodeBase node);

    /// <summary>A node event in a column of the grid.</summary>
    public delegate void NodeColumnHandler(object sender, NodeBase node, Column column);

    public class FlyGrid : Control, ISupportInitialize, IColumnsHolder
    {
        public delegate void NotifyEventHandler(object sender);

        const int Indent = 16;
        const int OutlineSize = 9;
        int _updateCount;
        NodeBase _selected;

        public FlyGrid()
        {
            Columns = new Columns(this);
            Rows = new Rows(this);
            ActivePort = new Port(this);
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw
                | ControlStyles.Selectable | ControlStyles.UserPaint, true);
            BackColor = SystemColors.Window;
        }

        public Columns Columns { get; }

        public Rows Rows { get; }

        public Port ActivePort { get; }

        public ImageList Images { get; set; }

        public Stylist Stylist { get; set; } = new Stylist();

        public GridOptions Options { get; set; } = GridOptions.ShowHeaders;

        public GridStyle Style { get; set; }

        public Color LineColor { get; set; } = SystemColors.ControlLight;

        public double Opacity { get; set; } = 1D;

        public bool HorizontalSplitter { get; set; }

        public bool VerticalSplitter { get; set; }

        public BorderStyle BorderStyle { get; set; }

        public Color SelectedBackColor { get; set; } = SystemColors.Highlight;

        public Color SelectedForeColor { get; set; } = SystemColors.HighlightText;

        public Color SelectedUnfocusedBackColor { get; set; } = SystemColors.Control;

        public Color SelectedUnfocusedForeColor { get; set; } = SystemColors.ControlText;

        public bool IsUpdating => _updateCount > 0;

        public event NodeHandler NodeExpandChange;

        public event NodeHandler NodeSelectedChange;

        public event NodeColumnHandler NodeDblClick;

        public event EventHandler SelectionChanging;

        public event EventHandler SelectionChanged;

        public event NotifyEventHandler TopRowChange;

        /// <summary>The focused node; setting it makes it the only node selected.</summary>
        public NodeBase Selected
        {
            get => _selected;
            set
            {
                if (_selected == value && (value == null || Rows.SelectedNodes.Count == 1))
                    return;
                SelectionChanging?.Invoke(this, EventArgs.Empty);
                foreach (NodeBase node in Rows.SelectedNodes)
                    node.SetSelected(false);
                _selected = value;
                if (value != null)
                {
                    value.SetSelected(true);
                    NodeSelectedChange?.Invoke(this, value);
                }
                SelectionChanged?.Invoke(this, EventArgs.Empty);
                Invalidate();
            }
        }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
            Columns.ResetColumnMap();
        }

        public void BeginUpdate() => _updateCount++;

        public void EndUpdate()
        {
            if (_updateCount > 0 && --_updateCount == 0)
                Invalidate();
        }

        public void RecalculateGrid()
        {
            Columns.ResetColumnMap();
            Invalidate();
        }

        public void InvalidateNode(NodeBase node) => Invalidate();

        /// <summary>The comparer rows are sorted with; a derived grid may sort otherwise.</summary>
        protected virtual IComparer GetComparer(object sender, Column[] sortColumns) => new CellComparer(this, sortColumns);

        internal IComparer CreateComparer(Column[] sortColumns) => GetComparer(this, sortColumns);

        internal void OnNodeExpandChanged(NodeBase node)
        {
            NodeExpandChange?.Invoke(this, node);
            Invalidate();
        }

        internal void OnNodeSelectedChanged(NodeBase node)
        {
            if (node.Selected)
                _selected = node;
            else if (_selected == node)
                _selected = Rows.SelectedNodes.Cast<NodeBase>().FirstOrDefault();
            NodeSelectedChange?.Invoke(this, node);
            SelectionChanged?.Invoke(this, EventArgs.Empty);
            Invalidate();
        }

        internal void OnNodesChanged()
        {
            if (_selected != null && _selected.FlyGrid != this)
                _selected = null;
            if (!IsUpdating)
                Invalidate();
        }

        bool ShowsHeaders => (Options & GridOptions.ShowHeaders) != 0;

        int HeaderHeight => ShowsHeaders ? Columns.HeadersHeight : 0;

        internal int RowsAreaHeight => Math.Max(0, ClientSize.Height - HeaderHeight);

        internal int RowTop(int row) => HeaderHeight + (row - ActivePort.TopRow) * Rows.DefaultRowHeight;

        internal void SetTopRow(int row)
        {
            row = Math.Max(0, Math.Min(row, Math.Max(0, Rows.VisibleNodes().Count - 1)));
            if (row == ActivePort.TopRow)
                return;
            ActivePort.TopRow = row;
            TopRowChange?.Invoke(this);
            Invalidate();
        }

        /// <summary>A column's width: a fill column takes what the others leave.</summary>
        internal int ColumnWidth(Column column)
        {
            if (column.FitMode != ColumnFitMode.Fill && column.FitMode != ColumnFitMode.AllCellsFill)
                return column.Width;
            var visible = Columns.Items.Cast<Column>().Where(c => c.Visible).ToList();
            int fixedWidth = visible.Where(c => c.FitMode != ColumnFitMode.Fill && c.FitMode != ColumnFitMode.AllCellsFill)
                .Sum(c => c.Width);
            int fillCount = visible.Count(c => c.FitMode == ColumnFitMode.Fill || c.FitMode == ColumnFitMode.AllCellsFill);
            return Math.Max(column.Width, (ClientSize.Width - fixedWidth) / Math.Max(1, fillCount));
        }

        public HitTestInfo GetHitTestInfoAt(Point point) => GetHitTestInfoAt(point.X, point.Y);

        public HitTestInfo GetHitTestInfoAt(int x, int y)
        {
            var info = new HitTestInfo { port = ActivePort };
            if (y < HeaderHeight)
            {
                info.HitTest = HitTest.ColumnRowHeaderDivision;
                return info;
            }
            int row = ActivePort.TopRow + (y - HeaderHeight) / Math.Max(1, Rows.DefaultRowHeight);
            var node = Rows.GetNodeFromRow(row);
            if (node == null)
            {
                info.HitTest = HitTest.EmptyArea;
                return info;
            }
            info.Row = row;
            info.HitTest = HitTest.Row | HitTest.Cell | HitTest.InCellArea;
            int left = 0;
            for (int i = 0; i < Columns.Items.Count; i++)
            {
                var column = Columns.Items[i];
                if (!column.Visible)
                    continue;
                int width = ColumnWidth(column);
                if (x >= left && x < left + width)
                {
                    info.Column = Columns.FieldMapIndexOf(column);
                    if (column is TreeViewColumn)
                    {
                        var outline = OutlineRect(node, left, RowTop(row));
                        if (outline.Contains(x, y))
                            info.HitTest |= HitTest.HierarchyButton;
                        if (x < outline.Right)
                            info.HitTest |= HitTest.Hierarchy;
                    }
                    break;
                }
                left += width;
            }
            return info;
        }

        Rectangle OutlineRect(NodeBase node, int left, int top) =>
            new Rectangle(left + node.Depth * Indent + 3, top + (Rows.DefaultRowHeight - OutlineSize) / 2, OutlineSize, OutlineSize);

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            Focus();
            var info = GetHitTestInfoAt(e.X, e.Y);
            var node = Rows.GetNodeFromRow(info.Row);
            if (node == null || e.Button != MouseButtons.Left)
                return;
            if ((info.HitTest & HitTest.HierarchyButton) != 0 && node.HasChildren)
                node.Expanded = !node.Expanded;
            else if ((ModifierKeys & Keys.Control) != 0)
                node.Selected = !node.Selected;
            else
                Selected = node;
        }

        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            var info = GetHitTestInfoAt(e.X, e.Y);
            var node = Rows.GetNodeFromRow(info.Row);
            if (node == null)
                return;
            var column = info.Column >= 0 ? ((ColumnFieldTag)Columns.GetColumnMap()[info.Column]).Column : null;
            NodeDblClick?.Invoke(this, node, column);
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            SetTopRow(ActivePort.TopRow - Math.Sign(e.Delta) * 3);
        }

        protected override bool IsInputKey(Keys keyData) =>
            keyData == Keys.Up || keyData == Keys.Down || keyData == Keys.Left || keyData == Keys.Right || base.IsInputKey(keyData);

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            var nodes = Rows.VisibleNodes();
            int row = _selected == null ? -1 : nodes.IndexOf(_selected);
            switch (e.KeyCode)
            {
                case Keys.Down when row + 1 < nodes.Count:
                    Selected = nodes[row + 1];
                    ActivePort.EnsureVisible(_selected);
                    break;
                case Keys.Up when row > 0:
                    Selected = nodes[row - 1];
                    ActivePort.EnsureVisible(_selected);
                    break;
                case Keys.Right when _selected != null:
                    _selected.Expanded = true;
                    break;
                case Keys.Left when _selected != null:
                    _selected.Expanded = false;
                    break;
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            var g = e.Graphics;
            var visibleColumns = Columns.Items.Cast<Column>().Where(c => c.Visible).ToList();
            if (ShowsHeaders)
            {
                int left = 0;
                foreach (var column in visibleColumns)
                {
                    var rect = new Rectangle(left, 0, ColumnWidth(column), HeaderHeight);
                    DrawPart(g, Parts.HeaderCell, 0, rect);
                    TextRenderer.DrawText(g, column.Caption, Font, rect, ForeColor,
                        TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.Left);
                    left += rect.Width;
                }
            }
            var nodes = Rows.VisibleNodes();
            bool focused = Focused;
            for (int row = ActivePort.TopRow; row < nodes.Count; row++)
            {
                int top = RowTop(row);
                if (top > ClientSize.Height)
                    break;
                var node = nodes[row];
                var rowRect = new Rectangle(0, top, ClientSize.Width, Rows.DefaultRowHeight);
                Color fore = ForeColor;
                if (node.Selected)
                {
                    using (var brush = new SolidBrush(focused ? SelectedBackColor : SelectedUnfocusedBackColor))
                        g.FillRectangle(brush, rowRect);
                    fore = focused ? SelectedForeColor : SelectedUnfocusedForeColor;
                }
                int left = 0;
                foreach (var column in visibleColumns)
                {
                    var cell = new Rectangle(left, top, ColumnWidth(column), Rows.DefaultRowHeight);
                    DrawCell(g, node, column, cell, fore);
                    left += cell.Width;
                }
                if ((Options & GridOptions.ShowRowLines) != 0)
                    using (var pen = new Pen(LineColor))
                        g.DrawLine(pen, 0, rowRect.Bottom - 1, rowRect.Right, rowRect.Bottom - 1);
            }
        }

        void DrawCell(Graphics g, NodeBase node, Column column, Rectangle cell, Color fore)
        {
            var info = new CellDrawInfo { node = node, column = column };
            (node as IStyledNode)?.OnBeginPaint(info);
            if (!info.customBackColor.IsEmpty)
                using (var brush = new SolidBrush(info.customBackColor))
                    g.FillRectangle(brush, cell);
            int textLeft = cell.Left + 2;
            if (column is TreeViewColumn tree)
            {
                var outline = OutlineRect(node, cell.Left, cell.Top);
                if (tree.ShowOutline && node.HasChildren)
                    DrawPart(g, Parts.RowOutlineButtonToggle,
                        (int)(node.Expanded ? OutlineButtonState.Expanded : OutlineButtonState.Collapsed), outline);
                textLeft = outline.Right + 4;
                if (tree.ShowImages && node is TreeViewNode imageNode && Images != null)
                {
                    int index = node.Selected ? imageNode.SelectedImageIndex : imageNode.ImageIndex;
                    if (index >= 0 && index < Images.Images.Count)
                    {
                        var size = Images.ImageSize;
                        g.DrawImage(Images.Images[index], textLeft, cell.Top + (cell.Height - size.Height) / 2, size.Width, size.Height);
                        textLeft += size.Width + 3;
                    }
                }
            }
            object value = node.GetCellValue(Columns.FieldMapIndexOf(column));
            var textRect = new Rectangle(textLeft, cell.Top, Math.Max(0, cell.Right - textLeft), cell.Height);
            TextRenderer.DrawText(g, value?.ToString() ?? string.Empty, Font, textRect,
                info.customForeColor.IsEmpty ? fore : info.customForeColor,
                TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.Left);
            (node as IStyledNode)?.OnEndPaint(info);
        }

        void DrawPart(Graphics g, Parts part, int state, Rectangle rect)
        {
            var stylist = Stylist ?? new Stylist();
            var sdi = new StylistDrawInfo(this, g, part, state, rect);
            if (stylist.SupportsDrawing(sdi))
                stylist.Draw(sdi);
            else
                new Stylist().Draw(sdi);
        }

        /// <summary>Sorts nodes on their values in the columns given, in each column's order.</summary>
        sealed class CellComparer : IComparer
        {
            readonly FlyGrid _grid;
            readonly Column[] _columns;

            public CellComparer(FlyGrid grid, Column[] columns)
            {
                _grid = grid;
                _columns = columns ?? new Column[0];
            }

            public int Compare(object x, object y)
            {
                foreach (var column in _columns)
                {
                    int index = _grid.Columns.FieldMapIndexOf(column);
                    var left = ((NodeBase)x).GetCellValue(index) as IComparable;
                    var right = ((NodeBase)y).GetCellValue(index);
                    int result = left == null ? (right == null ? 0 : -1) : left.CompareTo(right);
                    if (column.SortOrder == SortOrder.Descending)
                        result = -result;
                    if (result != 0)
                        return result;
                }
                return 0;
            }
        }
    }
}

/*
 * Adapts a NineRays FlyGrid to the ITreeGrid interface used by the rest of the UI. Typed accessors
 * and hit tests hand nodes out as new FlyGridNode wrappers. Methods taking a node pass the
 * wrapper's underlying node to the grid and ignore any other ITreeGridNode implementation. Beyond
 * forwarding, the class turns saved ColumnSettings into column order, visibility and sort state,
 * and maps hit-test results and visible-row positions to nodes. It also picks image indexes for
 * app levels. The wrapper keeps no state but the grid, so several wrappers of one grid behave
 * alike.
 */
using ContentManager.DataModel;
using ContentManager.DataModel.Apps;
using ContentManager.UI.Settings;
using ContentManager.UI.Shared;
using ContentManager.UI.Shared.Settings;

using NineRays.Windows.Forms;
using NineRays.Windows.Forms.Data;
using NineRays.Windows.Forms.Grids;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace ContentManager.UI.TreeGrid
{
    public class FlyGridWrapper : ITreeGrid
    {
        private FlyGrid Grid { get; }

        public FlyGridWrapper(FlyGrid grid)
        {
            Grid = grid;
        }

        public int ColumnCount
        {
            get
            {
                return Grid.Columns.Items.Count;
            }
        }
        public IList Rows
        {
            get
            {
                return new FlyGridNodeCollection(Grid.Rows.Items);
            }
        }

        public IEnumerable<ITreeGridNode> TypedRows
        {
            get
            {
                return GetTypedNodes(Grid.Rows.Items);
            }
        }

        public IEnumerable<ITreeGridNode> TypedSelectedRows
        {
            get
            {
                return GetTypedNodes(Grid.Rows.SelectedNodes);
            }
        }
        public bool IsEnabled
        {
            get
            {
                // True only while the control is not disposed and has a window handle.
                return !Grid.IsDisposed && Grid.IsHandleCreated;
            }
        }
        public object ParentControl
        {
            get
            {
                return Grid.Parent;
            }
        }

        public string Name
        {
            get
            {
                return Grid.Name;
            }
        }

        public bool IsUpdating
        {
            get
            {
                return Grid.IsUpdating;
            }
        }

        public void BeginInit()
        {
            Grid.BeginInit();
        }

        public void EndInit()
        {
            Grid.EndInit();
        }

        public void BeginUpdate()
        {
            Grid.BeginUpdate();
        }

        public void EndUpdate()
        {
            Grid.EndUpdate();
        }

        public void ClearRows()
        {
            Grid.Rows.Items.Clear();
        }

        public void Select()
        {
            Grid.Select();
        }

        public void Sort()
        {
            Grid.Rows.Sort(Grid.Columns.SortColumns);
        }

        public void Invalidate()
        {
            Grid.Invalidate();
        }

        public void RecalculateGrid()
        {
            Grid.RecalculateGrid();
        }

        /// <summary>
        /// Only FlyGridNode arguments are acted on. Other ITreeGridNode implementations are ignored
        /// here and in RemoveNode and SelectNode, give false in IsSelectedNode, and give
        /// Rectangle.Empty in GetEditableCellRectangle.
        /// </summary>
        public void AddNode(ITreeGridNode node)
        {
            if (node is FlyGridNode fgn)
            {
                Grid.Rows.Items.Add(fgn.Node);
            }
        }

        public void RemoveNode(ITreeGridNode node)
        {
            if (node is FlyGridNode fgn)
            {
                Grid.Rows.Items.Remove(fgn.Node);
            }
        }

        public void SelectNode(ITreeGridNode node)
        {
            if (node is FlyGridNode fgn)
            {
                Grid.Selected = fgn.Node;
            }
        }

        public List<ColumnSettings> GetColumnSettings()
        {
            var cols = Grid.Columns.Items;
            var results = new List<ColumnSettings>(cols.Count);
            for (int i = 0; i < cols.Count; i++)
            {
                var col = cols[i];
                // The recorded position is the column's index in Columns.Items.
                results.Add(new ColumnSettings(
                    col.FieldName,
                    col.Caption,
                    i,
                    UserSettings.Convert(col.SortOrder),
                    col.Visible));
            }

            return results;
        }

        public void RestoreColumnOrderForGrid(IDictionary<string, int> columnMap, IEnumerable<ColumnSettings> columnSettings)
        {
            // Columns are reordered by FlyGridColumnComparer from the saved settings, and then the
            // column map is reset; the loop below reads that map to fill columnMap.
            IComparer fsgc = new FlyGridColumnComparer(Grid, columnSettings);
            Grid.Columns.Items.Sort(fsgc);
            Grid.Columns.ResetColumnMap();

            // Each mapped field name gets its index in the map. Entries without a field name are
            // skipped, existing keys are overwritten, and keys for fields not in the grid are left
            // as they were.
            for (int i = 0; i < Grid.Columns.GetColumnMap().Count; i++)
            {
                var column = (Grid.Columns.GetColumnMap()[i] as ColumnFieldTag)?.Column;
                string key = column?.FieldName;
                if (!string.IsNullOrWhiteSpace(key))
                {
                    columnMap[key] = i;
                }
            }

            SortColumns(Grid.Columns.Items, columnSettings);
        }

        public void RestoreColumnVisibilityForGrid(IEnumerable<ColumnSettings> columnSettings)
        {
            if (columnSettings != null)
            {
                // Null settings change nothing, and a setting whose name matches no column has no
                // effect.
                foreach (var col in columnSettings)
                {
                    SetColumnVisible(col.Name, col.Visible);
                }
            }
        }

        public void SetColumnVisible(string columnName, bool isVisible)
        {
            // Every mapped column whose field name matches is changed, so duplicates all take the
            // same visibility.
            foreach (ColumnFieldTag tag in Grid.Columns.GetColumnMap())
            {
                if (tag.FieldName == columnName)
                {
                    tag.Column.Visible = isVisible;
                }
            }
        }

        /// <summary>
        /// Applies each saved sort order to the column of the same name, skipping names with no
        /// column. When no setting had a SortOrder other than its type's default, including when
        /// the settings are null, the Name column falls back to ascending.
        /// </summary>
        private static void SortColumns(ColumnCollection columns, IEnumerable<ColumnSettings> columnsSettings)
        {
            bool hasSortedColumn = false;

            if (columnsSettings != null)
            {
                foreach (var settings in columnsSettings)
                {
                    var column = columns[settings.Name];
                    if (column != null)
                    {
                        column.SortOrder = UserSettings.Convert(settings.SortOrder);
                        hasSortedColumn = hasSortedColumn || settings.SortOrder != default;
                    }
                }
            }

            if (!hasSortedColumn)
            {
                columns[TreeGrid.DefaultSortColumnName].SortOrder = SortOrder.Ascending;
            }
        }

        public bool IsSelectedNode(ITreeGridNode node)
        {
            bool result = false;
            if (node is FlyGridNode fgn)
            {
                result = Grid.Selected == fgn.Node;
            }

            return result;
        }

        public int ImageIndexOfKey(string key)
        {
            return Grid.Images.Images.IndexOfKey(key);
        }

        public int ImageIndexForLevel(IDataLookupHelper helper, ILevel level)
        {
            // A SignApp uses its own Configuration, and a ScheduledSignApp uses its App with the
            // schedule's Configuration. Any other level is looked up by the image key LevelManager
            // gives for it.
            if (level is SignApp app)
            {
                return ImageIndexForApp(app, helper);
            }
            else if (level is ScheduledSignApp scheduledApp)
            {
                return ImageIndexForApp(scheduledApp.App, scheduledApp.Configuration, helper);
            }

            return Grid.Images.Images.IndexOfKey(LevelManager.ImageKeyForLevel(level, helper));
        }
        public int ImageIndexForApp(SignApp app, IDataLookupHelper helper)
        {
            return ImageIndexForApp(app, app.Configuration, helper);
        }

        public int ImageIndexForApp(SignApp app, SignAppConfiguration appConfig, IDataLookupHelper helper)
        {
            return TreeUtil.ImageIndexForApp(app, appConfig, Grid.Images, helper);
        }

        public IDictionary<string, bool> GetSortColumns()
        {
            Dictionary<string, bool> columns = new Dictionary<string, bool>();
            foreach (var column in Grid.Columns.SortColumns)
            {
                // Only sortable columns with a direction are reported, each field name mapped to
                // true for ascending and false for descending.
                if (column.AllowSorting && column.SortOrder != SortOrder.None)
                {
                    columns[column.FieldName] = column.SortOrder == SortOrder.Ascending;
                }
            }

            return columns;
        }

        public ITreeGridNode GeneralHitTest(Point point, bool includeHierarchyButton, bool convertPointToClient)
        {
            // Set convertPointToClient when the point is in screen coordinates; otherwise the
            // point must already be relative to the grid.
            Point gridPoint = convertPointToClient ? Grid.PointToClient(point) : point;
            var ht = Grid.GetHitTestInfoAt(gridPoint);
            return GeneralHitTestForHitTestInfo(ht, includeHierarchyButton);
        }

        public ITreeGridNode MouseClickHitTest(Point point, out bool isHeaderRow)
        {
            ITreeGridNode result = null;
            isHeaderRow = false;

            var ht = Grid.GetHitTestInfoAt(point.X, point.Y);

            // A hit on the header division sets isHeaderRow and returns null without looking for a
            // node; only cell hits are resolved further.
            if ((ht.HitTest & HitTest.ColumnRowHeaderDivision) != 0)
            {
                isHeaderRow = true;
                return result;

            }

            if ((ht.HitTest & HitTest.Cell) != 0)
            {
                result = GeneralHitTestForHitTestInfo(ht, false);
            }

            return result;
        }

        private static ITreeGridNode GeneralHitTestForHitTestInfo(HitTestInfo ht, bool includeHierarchyButton)
        {
            ITreeGridNode result = null;
            // Hits in the cell area, the expandable area or the edit button count, and the
            // hierarchy button counts only when requested. The row is resolved through the port
            // that was hit, and only a row whose object is a Node gives a result.
            var types = HitTest.InCellArea | HitTest.CellExpandableArea | HitTest.CellEditButtonArea;
            if (includeHierarchyButton)
            {
                types = types | HitTest.HierarchyButton;
            }

            if ((ht.HitTest & types) != 0)
            {
                if (ht.port.Rows.GetNodeFromRow(ht.Row) is Node nodeContainingClickedCell)
                {
                    result = new FlyGridNode(nodeContainingClickedCell);
                }
            }

            return result;
        }

        public IEnumerable<ITreeGridNode> GetSelectedNodes(ITreeGridNode selectedNode)
        {
            // Example: with rows A and B selected, passing C returns just C, while passing A or
            // null returns A and B. The membership test relies on FlyGridNode equality comparing
            // the underlying nodes, since every wrapper here is new.
            ICollection<ITreeGridNode> selectedNodes = new HashSet<ITreeGridNode>(TypedSelectedRows);
            if (selectedNode != null && !selectedNodes.Contains(selectedNode))
            {
                selectedNodes = new List<ITreeGridNode>(1) { selectedNode };
            }

            return selectedNodes;
        }

        public void RefreshNodes()
        {
            Grid.Rows.RefreshNodes();
        }

        public bool SelectRootNode()
        {
            // Returns false and changes nothing when the grid has no rows; otherwise the first
            // top-level row becomes selected.
            bool result = Grid.Rows.Items.Count > 0;
            if (result)
            {
                var first = Grid.Rows.Items[0];
                Grid.Selected = first;
            }

            return result;
        }

        public Rectangle GetEditableCellRectangle(int col, ITreeGridNode node)
        {
            Rectangle result = Rectangle.Empty;
            if (node is FlyGridNode fgn)
            {
                result = Grid.ActivePort.GetEditableCellRect(col, fgn.Node);
            }

            return result;
        }

        public ITreeGridNode NodeForVisibleIndex(int visibleIndex)
        {
            ITreeGridNode result = null;
            // visibleIndex counts from the top visible row: with TopRow 20, index 3 resolves to
            // row 23.
            int roundedIndex = Grid.ActivePort.TopRow + visibleIndex;
            if (Grid.Rows.GetNodeFromRow(roundedIndex) is Node node)
            {
                result = new FlyGridNode(node);
            }

            return result;
        }

        private static IEnumerable<ITreeGridNode> GetTypedNodes(ICollection items)
        {
            List<ITreeGridNode> list = new List<ITreeGridNode>();
            // Returns a new list, empty for null or empty input; items that are not NodeBase are
            // dropped.
            if (items != null && items.Count > 0)
            {
                foreach (var item in items)
                {
                    if (item is NodeBase node)
                    {
                        list.Add(new FlyGridNode(node));
                    }
                }
            }
            return list;
        }
    }
}

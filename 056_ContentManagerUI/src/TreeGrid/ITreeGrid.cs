/*
 * Abstracts a hierarchical grid so callers work with ITreeGridNode rows instead of a concrete
 * control. Rows come both untyped as an IList and typed as node sequences, alongside selection,
 * hit testing, image index lookup and column settings. Begin and End pairs bracket initialization
 * and batched updates, and IsUpdating reports the latter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using ContentManager.DataModel;
using ContentManager.DataModel.Apps;
using ContentManager.Services;
using ContentManager.UI.Shared.Settings;

namespace ContentManager.UI.TreeGrid
{
    public interface ITreeGrid
    {
        int ColumnCount { get; }
        
        IList Rows { get; }
        IEnumerable<ITreeGridNode> TypedRows { get; }
        IEnumerable<ITreeGridNode> TypedSelectedRows { get; }
        
        bool IsEnabled { get; }
        bool IsUpdating { get; }
        
        object ParentControl { get; }
        string Name { get; }

        /// <summary>
        /// Called as a matched pair around initialization; BeginUpdate and EndUpdate likewise
        /// bracket batched changes.
        /// </summary>
        void BeginInit();
        void EndInit();

        void BeginUpdate();
        void EndUpdate();

        void ClearRows();
        void Select();
        void Sort();
        void Invalidate();
        void RecalculateGrid();

        void AddNode(ITreeGridNode node);
        void RemoveNode(ITreeGridNode node);
        void SelectNode(ITreeGridNode node);

        List<ColumnSettings> GetColumnSettings();
        /// <summary>
        /// Restores column order from a map of string keys to integers together with saved
        /// ColumnSettings.
        /// </summary>
        void RestoreColumnOrderForGrid(IDictionary<String, Int32> columnMap, IEnumerable<ColumnSettings> columnSettings);
        bool IsSelectedNode(ITreeGridNode node);
        int ImageIndexOfKey(String key);
        int ImageIndexForLevel(IDataLookupHelper helper, ILevel level);
        int ImageIndexForApp(SignApp app, IDataLookupHelper helper);
        int ImageIndexForApp(SignApp app, SignAppConfiguration appConfig, IDataLookupHelper helper);
        IDictionary<String, Boolean> GetSortColumns();
        
        /// <summary>
        /// Returns the node under the point and reports through isHeaderRow whether the point hit
        /// the header row.
        /// </summary>
        ITreeGridNode MouseClickHitTest(Point point, out bool isHeaderRow);
        /// <summary>
        /// Unlike MouseClickHitTest, this takes flags for including the hierarchy button and for
        /// converting the point to client coordinates.
        /// </summary>
        ITreeGridNode GeneralHitTest(Point point, bool includeHierarchyButton, bool convertPointToClient);
        
        IEnumerable<ITreeGridNode> GetSelectedNodes(ITreeGridNode selectedNode);
        void RefreshNodes();
        bool SelectRootNode();

        Rectangle GetEditableCellRectangle(int col, ITreeGridNode node);

        ITreeGridNode NodeForVisibleIndex(int visibleIndex);

        void RestoreColumnVisibilityForGrid(IEnumerable<ColumnSettings> columnSettings);
        void SetColumnVisible(string columnName, bool isVisible);
    }
}

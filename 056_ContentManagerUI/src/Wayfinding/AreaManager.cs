/*
 * Keeps a DataGridView of areas in step with the Topology of the selected floor. Each grid row
 * shows an area's one-based number in column 0, followed by its attribute values, and a committed
 * row carries its Area in the row Tag. Loading fills the grid from the floor's topology.
 * StoreCurrentFloorData writes edited cell values back into the areas and hands the topology back
 * to the floor data. A new area takes two steps: CreateArea adds an untagged row, then CommitArea
 * adds the area to the topology and tags the row, or CancelArea drops the row. Arc edits and hit
 * tests are passed to the topology, and hit tests compare distances in device units against pixel
 * radii.
 */
using ZalvaTro.Base;
using ZalvaTro.Wayfinding;
using static Logging;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace ContentManager.UI.Wayfinding;

class AreaManager : FeatureManager {
    #region Constructors

    /// <summary>
    /// The grid is loaded before the RowsRemoved and SelectionChanged handlers are attached, so the
    /// first load does not trigger them; later reloads from HandleSelectedFloorIndexChanged do.
    /// </summary>
    public AreaManager(DataGridView areaGrid, WayfindingDialogViewModel dialogViewModel, FloorPlanViewer floorPlanViewer)
        : base(dialogViewModel, floorPlanViewer) {
        _areaGrid = areaGrid;
        LoadAreaData();

        areaGrid.RowsRemoved += AreaGrid_RowsRemoved;
        areaGrid.SelectionChanged += AreaGrid_SelectionChanged;
    }

    #endregion

    /// <summary>
    /// This is the pixel radius for HitTestArcPoint; the test is strict, so a nearest point exactly
    /// 6 device units away is a miss.
    /// </summary>
    public int ArcPointSearchRadius { get; set; } = 6;

    /// <summary>
    /// This is the pixel radius for HitTestArcSegment, also compared strictly.
    /// </summary>
    public int ArcSegmentSearchRadius { get; set; } = 3;

    public string AttributeNameFromColumnIndex(int columnIndex) {
        return _areaGrid.Columns[columnIndex].HeaderText;
    }

    /// <summary>
    /// The column is added to the grid before the name is registered in the topology; because the
    /// new column is last, it is selected and scrolled into view.
    /// </summary>
    public void AddNewAttribute() {
        var attributeName = NewAttributeName();
        AddAttributeColumn(attributeName);
        _topology!.AddAreaAttribute(attributeName);

        int columnIndex = _areaGrid.Columns.Count - 1;
        _areaGrid.Columns[columnIndex].Selected = true;

        _areaGrid.FirstDisplayedScrollingColumnIndex = columnIndex;
    }

    /// <summary>
    /// Tries "Attribute n", starting from the column count minus one (at least 1), and raises n
    /// until the topology has no attribute of that name. Example: with the index column and two
    /// attribute columns, it starts at "Attribute 2" and returns "Attribute 3" if "Attribute 2" is
    /// taken.
    /// </summary>
    string NewAttributeName() {
        int i = Math.Max(_areaGrid.Columns.Count - 1, 1);
        string attributeName;
        do {
            attributeName = "Attribute " + i;
            i++;
        }
        while (AttributeNameExists(attributeName));
        return attributeName;
    }

    bool AttributeNameExists(string name) {
        return _topology!.IndexOfAreaAttribute(name) >= 0;
    }

    public IEnumerable<Arc> Arcs => _topology!.Arcs;

    public Arc ArcAt(int index) {
        return _topology!.ArcAt(index);
    }

    public int IndexOfArc(Arc arc) {
        return _topology!.IndexOfArc(arc);
    }

    public bool CanRemoveArcPointAt(Arc arc, int pointIndex) {
        return _topology!.CanRemoveArcPointAt(arc, pointIndex);
    }

    public void RemoveArcPoint(Arc arc, int pointIndex) {
        _topology!.RemoveArcPoint(arc, pointIndex);
    }

    public Arc? HitTestArcPoint(PointD actualPoint, out int pointIndex) {
        var arc = FindNearestArcPoint(actualPoint, out pointIndex, out double distance2);
        if (arc == null) {
            return null;
        }
        
        // The topology reports a squared distance, so its square root is taken before converting
        // to device units; a nearest point 4 device units away is hit with the default radius 6.
        double distance = Math.Sqrt(distance2);
        if (ActualToDevice(distance) >= ArcPointSearchRadius) {
            return null;
        }
        return arc;
    }

    public Arc? FindNearestArcPoint(PointD actualPoint, out int pointIndex, out double distance2) {
        return _topology.FindNearestArcPoint(actualPoint, out pointIndex, out distance2);
    }

    public Arc? HitTestArcSegment(PointD actualPoint, out int segmentIndex) {
        var arc = FindNearestArcSegment(actualPoint, out segmentIndex, out double distance);

        if (arc == null) {
            return null;
        }

        // The segment distance goes to device units without a square root, unlike HitTestArcPoint,
        // and must be below ArcSegmentSearchRadius.
        if (ActualToDevice(distance) >= ArcSegmentSearchRadius) {
            return null;
        }

        return arc;
    }

    public Arc? FindNearestArcSegment(PointD point, out int segmentIndex, out double distance) {
        return _topology.FindNearestArcSegment(point, out segmentIndex, out distance);
    }

    /// <summary>
    /// Keeps the current selection when the selected area already borders the arc on either side;
    /// otherwise selects the first area, in topology order, that borders it, and leaves the
    /// selection unchanged if none does.
    /// </summary>
    public void SelectAreaByArc(Arc arc) {
        int selectedAreaIndex = SelectedAreaIndex;

        if (selectedAreaIndex >= 0) {
            var selectedArea = _topology.AreaAt(selectedAreaIndex);
            if (arc.LeftArea == selectedArea || arc.RightArea == selectedArea) {
                return;
            }
        }

        for (int i = 0; i < _topology.AreaCount; i++) {
            var area = _topology.AreaAt(i);
            if (arc.LeftArea == area || arc.RightArea == area) {
                SelectedAreaIndex = i;
                break;
            }
        }
    }

    public Arc? FindIntersectionWith(Arc arc, int arcPointIndex) {
        return _topology.FindIntersectionWith(arc, arcPointIndex);
    }

    public int CreateArea() {
        // Only adds an untagged row numbered one past the row count, for example 4 when there are
        // 3 rows, and returns its index 3; the area reaches the topology in CommitArea.
        int uncommittedAreaIndex = AddUncommittedAreaGridRow(_areaGrid.RowCount + 1);
        Invalidate();
        return uncommittedAreaIndex;
    }

    public void CommitArea(int uncommittedAreaIndex, IEnumerable<PointD> points) {
        AssertRowIsUncommitted(uncommittedAreaIndex);
        // Storing the new area in the row's Tag is what marks the row as committed.
        var area = _topology.AddUnsharedArea(points);
        SetAreaForRow(uncommittedAreaIndex, area);
    }

    public void CancelArea(int uncommittedAreaIndex) {
        AssertRowIsUncommitted(uncommittedAreaIndex);
        // Removing the row raises RowsRemoved, which renumbers the remaining rows.
        _areaGrid.Rows.RemoveAt(uncommittedAreaIndex);
        Invalidate();
    }

    public void RemoveAreaAt(int areaIndex) {
        // An uncommitted row has no topology area to remove; the row index is passed to the
        // topology as the area index.
        if (IsRowCommitted(areaIndex)) {
            _topology.RemoveAreaAt(areaIndex);
        }
        _areaGrid.Rows.RemoveAt(areaIndex);
        Invalidate();
    }

    void AssertRowIsUncommitted(int rowIndex) {
        var row = _areaGrid.Rows[rowIndex];
        // Any non-null Tag counts as committed here, while IsRowCommitted requires the Tag to be
        // an Area.
        if (row.Tag != null) {
            throw new InvalidOperationException("AreaManager: row index " + rowIndex + " points to a row that has already been committed.");
        }
    }

    bool IsRowCommitted(int rowIndex) {
        var row = _areaGrid.Rows[rowIndex];
        return row.Tag is Area;
    }
    
    public int InsertArcPoint(Arc arc, int segmentIndex, PointD actualPoint) {
        return _topology.InsertArcPoint(arc, segmentIndex, actualPoint);
    }

    public void SetArcPoint(Arc arc, int pointIndex, PointD actualPoint) {
        _topology.SetArcPoint(arc, pointIndex, actualPoint);
    }
        
    void AddAttributeColumn(string attributeName) {
        var name = NewAttributeColumnName();
        var index = _areaGrid.Columns.Add(name, attributeName);
        // Sorting is turned off so clicking a header cannot reorder rows, whose positions serve as
        // area indexes.
        _areaGrid.Columns[index].SortMode = DataGridViewColumnSortMode.NotSortable;
    }

    string NewAttributeColumnName() {
        // Uses the same search as NewAttributeName, but checks the grid's column names, giving a
        // unique internal name such as areaGridAttribute2.
        int i = Math.Max(_areaGrid.Columns.Count - 1, 1);
        string name;
        do {
            name = AttributeColumnNamePrefix + i;
            i++;
        }
        while (_areaGrid.Columns.Contains(name));
        return name;
    }

    public void RemoveAttributeAt(int columnIndex) {
        // Grid column c holds topology attribute c - 1 because column 0 is the index column.
        _topology.RemoveAreaAttributeAt(columnIndex - 1);
        _areaGrid.Columns.RemoveAt(columnIndex);
    }

    public void SetAttributeName(int columnIndex, string attributeName) {
        // Both null and empty names throw ArgumentNullException.
        if (string.IsNullOrEmpty(attributeName)) {
            throw new ArgumentNullException(nameof(attributeName));
        }
        
        _topology.RenameAreaAttributeAt(columnIndex - 1, attributeName);
        _areaGrid.Columns[columnIndex].HeaderText = attributeName;
    }

    void AreaGrid_RowsRemoved(object? sender, DataGridViewRowsRemovedEventArgs e) {
        RecomputeAreaIndexes();
        Invalidate();
    }

    /// <summary>
    /// Numbers the rows 1, 2, 3 in grid order, so after row 2 of 4 is deleted the rows read 1, 2,
    /// 3.
    /// </summary>
    void RecomputeAreaIndexes() {
        int areaIndex = 1;
        foreach (DataGridViewRow row in _areaGrid.Rows) {
            row.Cells[AreaGridIndexColumnIndex].Value = areaIndex; 
            areaIndex++;
        }
    }

    void AreaGrid_SelectionChanged(object? sender, EventArgs e) {
        OnSelectionChanged(e);
    }

    protected override void HandleSelectedFloorIndexChanged() {
        LoadAreaData();
    }

    public void ClearSelectedArea() {
        _areaGrid.ClearSelection();
    }

    /// <summary>
    /// The getter returns the row of the first selected cell, or -1 when nothing is selected; the
    /// setter selects cell 0 of the given row only when it differs.
    /// </summary>
    public int SelectedAreaIndex {
        get {
            if (_areaGrid.SelectedCells.Count > 0) {
                return _areaGrid.SelectedCells[0].RowIndex;
            }

            return -1;
        }

        set {
            if (SelectedAreaIndex != value) {
                _areaGrid[0, value].Selected = true;
            }
        }
    }

    /// <summary>
    /// Rows are always cleared first. With a floor selected, the floor's topology (or a new empty
    /// one) supplies the attribute columns and one row per area, numbered from 1. With no floor
    /// selected, the topology is a new empty one.
    /// </summary>
    void LoadAreaData() {
        _areaGrid.Rows.Clear();

        if (SelectedFloorIndex >= 0) {
            _topology = FloorData.GetTopology(SelectedFloorIndex) ?? new Topology();
            LoadAttributeNames();

            int areaIndex = 1;
            foreach (var area in _topology.Areas) {
                AddAreaGridRow(area, areaIndex);
                areaIndex++;
            }
        }
        else {
            _topology = new Topology();
        }
    }

    void LoadAttributeNames() {
        // Drops every column after the system columns so attribute columns from an earlier floor
        // do not remain.
        while (_areaGrid.Columns.Count > SystemColumnCount) {
            _areaGrid.Columns.RemoveAt(SystemColumnCount);
        }
        foreach (var name in _topology.AreaAttributeNames) {
            AddAttributeColumn(name);
        }
    }

    int AddAreaGridRow(Area area, int areaIndex) {
        var cells = new List<object> { areaIndex }; // index cell
        int attributeValueCount = _areaGrid.ColumnCount - SystemColumnCount;
        var attributeValues = area.AttributeValues;
        // Example: with 2 attribute columns and an area holding 3 values, the error is logged and
        // only the first 2 values are added.
        if (area.AttributeValueCount > attributeValueCount) {
            // Exceeding the expected value count can cause a DataGridView to crash.
            Logger.ErrorFormat("AreaManager: area attribute value count {0} exceeds expected value count {1}. Possibly corrupt data.", area.AttributeValueCount, attributeValueCount);
            attributeValues = System.Linq.Enumerable.Take(attributeValues, attributeValueCount);
        }

        cells.AddRange(attributeValues);
        int rowIndex = _areaGrid.Rows.Add(cells.ToArray());
        SetAreaForRow(rowIndex, area);
        return rowIndex;
    }

    int AddUncommittedAreaGridRow(int areaIndex) {
        return _areaGrid.Rows.Add(new object[] { areaIndex });
    }

    Area AreaFromRow(DataGridViewRow row) {
        return (Area)row.Tag;
    }
        
    void SetAreaForRow(int rowIndex, Area area)  {
        _areaGrid.Rows[rowIndex].Tag = area;
    }

    /// <summary>
    /// Cell values are written into each row's Area before the topology is handed to the floor
    /// data; nothing happens when no floor is selected.
    /// </summary>
    public void StoreCurrentFloorData() {
        if (SelectedFloorIndex >= 0) {
            StoreAttributeValues();
            FloorData.SetTopology(SelectedFloorIndex, _topology);
        }
    }

    void StoreAttributeValues() {
        foreach (DataGridViewRow row in _areaGrid.Rows) {
            // A row without an Area (one created but not committed) throws here.
            Area area = AreaFromRow(row) ?? throw new InvalidOperationException("AreaManager: row had no associated area tag.");
            area.AttributeValues = AttributeValuesFromRow(row);
        }
    }

    string[] AttributeValuesFromRow(DataGridViewRow row) {
        // Reads every cell after the index column as a string, with null giving an empty string; a
        // row [1, "A", null] yields ["A", ""].
        int count = row.Cells.Count - 1;
        var values = new string[count];
        for (int i = 0; i < count; i++) {
            var value = row.Cells[i + SystemColumnCount].Value;
            string stringValue = value == null ? string.Empty : value.ToString()!;
            values[i] = stringValue;
        }

        return values;
    }

    public void TransformCoordinates(PointD scale, PointD translation) {
        // Maps each node location and inner arc point by p' = translation + scale * p per axis;
        // scale (2, 2) with translation (10, 0) moves (3, 4) to (16, 8).
        Func<PointD, PointD> translate = p =>
            new PointD(translation.X + scale.X * p.X, translation.Y + scale.Y * p.Y);
        new TopologyTransformer(_topology!) {
            NodeLocationVisited = translate,
            ArcInnerPointVisited = translate,
        }.Execute();
        Invalidate();
    }

    public void PreservePixelCoordinates(CoordinateSystem oldCoordSystem, CoordinateSystem newCoordSystem) {
        // Each node location and inner arc point is mapped by the old coordinate system against
        // the new one, then the view is redrawn.
        Func<PointD, PointD> preservePixelCoords = p => oldCoordSystem.PreservePointPixelCoordinates(p, newCoordSystem);
        new TopologyTransformer(_topology!) {
            NodeLocationVisited = preservePixelCoords,
            ArcInnerPointVisited = preservePixelCoords,
        }.Execute();
        Invalidate();
    }

    #region Data
        
    /// <summary>
    /// Column 0 holds the one-based area number and is the only system column; attribute columns
    /// start at SystemColumnCount.
    /// </summary>
    const int AreaGridIndexColumnIndex = 0;
    public const int MaxSystemColumnIndex = 0;
    public const int SystemColumnCount = 1;

    readonly DataGridView _areaGrid;

    /// <summary>
    /// Set by every LoadAreaData call, including the one in the constructor.
    /// </summary>
    Topology? _topology;

    const string AttributeColumnNamePrefix = "areaGridAttribute";

    #endregion
}

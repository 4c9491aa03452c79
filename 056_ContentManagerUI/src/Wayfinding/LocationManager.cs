/*
 * Keeps an editable grid of the selected floor's locations, where each row's Tag holds its
 * MapLocation and its cells hold X, Y, Zone, EgressId and then one column per asset attribute.
 * Rows and attribute columns are rebuilt from FloorData when the floor data or the selected floor
 * changes. Edits are read back by building fresh Asset objects from the cells and Tags, and
 * StoreCurrentFloorData writes them to FloorData. Adding, renaming and deleting attributes change
 * both the grid columns and FloorData, so the two keep matching column positions. Hit testing,
 * dragging and scaling work on the row Tags and keep the X and Y cells in step with them.
 */
using ContentManager.DataModel;
using ContentManager.DataModel.Wayfinding;
using ZalvaTro.Base;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace ContentManager.UI.Wayfinding
{
    /// <summary>
    /// LocationManager manages the data grid containing the list of locations for the current floor (attached to a FloorPlanViewer).
    /// ActualPoint denotes a point identified by plan pixel co-ordinates.
    /// The first 3 columns hold the X, Y, and Zone elements of the MapLocation.
    /// The 4th column holds the EgressId if the MapLocation is an egress location.
    /// Additional columns (any number) hold attribute values.
    /// Location grid row tags hold MapLocation data.
    /// </summary>
    class LocationManager : FeatureManager
    {
        /// <summary>
        /// Hit-test radius passed to HitTestPoints; by default a click within 6 plan pixels of a
        /// location can pick it.
        /// </summary>
        public int LocationSearchRadius { get; set; } = 6;  // plan pixels

        public LocationManager(DataGridView locationGrid, WayfindingDialogViewModel dialogViewModel, FloorPlanViewer floorPlanViewer) :
            base(dialogViewModel, floorPlanViewer)
        {
            // The grid is owned by the caller and must already contain the four system columns in
            // X, Y, Zone, EgressId order.
            _locationGrid = locationGrid;
            _locationGrid.SelectionChanged += new EventHandler(LocationGrid_SelectionChanged);
            // Columns must exist before rows are loaded, because each row is filled with one value
            // per attribute name.
            LoadAttributeNames();
            LoadLocationGrid();
        }

        public void ClearSelectedLocation()
        {
            _locationGrid.ClearSelection();
        }

        public int SelectedLocationIndex
        {
            get
            {
                // The row of the first selected cell counts as the selected location, so a
                // selected attribute cell also selects its row; -1 means nothing is selected.
                return (_locationGrid.SelectedCells.Count > 0) ? _locationGrid.SelectedCells[0].RowIndex : -1;
            }
            set
            {
                // Selecting only on change avoids raising a redundant SelectionChanged; the
                // selection is made through the row's column 0 cell.
                if (SelectedLocationIndex != value)
                    _locationGrid[0, value].Selected = true;
            }
        }

        protected override void HandleFloorDataChanged()
        {
            // Attribute columns are reset first so that the rows added next line up with the new
            // attribute names.
            LoadAttributeNames();
            LoadLocationGrid();
        }

        protected override void HandleSelectedFloorIndexChanged()
        {
            LoadLocationGrid();
        }

        private void LocationGrid_SelectionChanged(object sender, EventArgs e)
        {
            // Grid selection changes are forwarded through the base class's SelectionChanged
            // notification.
            OnSelectionChanged(e);
        }

        private void LoadLocationGrid()
        {
            // Every floor change discards the current rows, so unsaved grid edits must be stored
            // with StoreCurrentFloorData before this runs.
            _locationGrid.Rows.Clear();
            if (SelectedFloorIndex >= 0)
            {
                // Show locations in the same sequence they are in the source data
                foreach (Asset asset in FloorDataAssetImpls(SelectedFloorIndex))
                    AddLocationGridRow(asset);
            }
        }

        public void DeleteLocationAt(int locationIndex)
        {
            _locationGrid.Rows.RemoveAt(locationIndex);
        }

        //
        //  Attributes
        //
        private void LoadAttributeNames()
        {
            // Remove all but the 'system' columns
            while (_locationGrid.Columns.Count > SystemColumnCount)
                _locationGrid.Columns.RemoveAt(SystemColumnCount);

            // A floor with no attribute names keeps only the four system columns.
            if (FloorData.AssetAttributeNames != null)
            {
                foreach (string attributeName in FloorData.AssetAttributeNames)
                    AddAttributeColumn(attributeName);
            }
        }

        #region IEnumerables from current data

        public IEnumerable<Asset> AssetsOnFloor(int floorIndex)
        {
            // CurrentAssets can be expensive because it re-reads the location grid, and that grid won't change
            // when we enumerate OtherAssets. We use the cheaper FloorDataAssetImpls when possible.
            if (floorIndex < 0)
                throw new IndexOutOfRangeException("LocationManager: Floor index must be non-negative.");
            // For the selected floor the assets come from the grid so that unsaved edits are
            // included; other floors come straight from FloorData.
            return floorIndex != SelectedFloorIndex ? FloorDataAssetImpls(floorIndex) : CurrentAssets;
        }

        private IEnumerable<Asset> FloorDataAssetImpls(int floorIndex)
        {
            return FloorData.AssetsOnFloor(floorIndex);
        }

        /// <summary>
        /// Read data from grid.
        /// The MapLocation data is copied (Zone may have changed), and the Attribute data is read from the grid.
        /// </summary>
        public IEnumerable<Asset> CurrentAssets
        {
            get
            {
                // Lazily yields nothing when no floor is selected, and otherwise one Asset per
                // grid row in grid order.
                if (SelectedFloorIndex >= 0)
                {
                    foreach (DataGridViewRow row in _locationGrid.Rows)
                        yield return AssetFromRow(row);
                }
            }
        }

        private IEnumerable<MapLocation> CurrentMapLocations
        {
            get
            {
                // Yields the Tag objects themselves, so changes made to them show up in the grid's
                // stored locations.
                if (SelectedFloorIndex >= 0)
                {
                    foreach (DataGridViewRow row in _locationGrid.Rows)
                        yield return MapLocationFromRow(row);
                }
            }
        }

        #endregion
        #region Grid-to-MapLocation data

        public MapLocation MapLocationFromRow(int rowIndex)
        {
            return MapLocationFromRow(_locationGrid.Rows[rowIndex]);
        }

        private MapLocation MapLocationFromRow(DataGridViewRow row)
        {
            // The Tag is set when the row is added in AddLocationGridRow; a row that was not added
            // there has no MapLocation.
            return (MapLocation)row.Tag;
        }

        #endregion
        #region Grid-to-Asset data

        public Asset AssetFromRow(int rowIndex)
        {
            return AssetFromRow(_locationGrid.Rows[rowIndex]);
        }

        private Asset AssetFromRow(DataGridViewRow row)
        {
            // The new MapLocation takes the selected floor's index, so a row can only be turned
            // into an Asset while a floor is selected.
            if (SelectedFloorIndex < 0)
                throw new InvalidOperationException("AssetFromRow: SelectedFloorIndex must be non-negative.");
            MapLocation origLocation = MapLocationFromRow(row);

            // 2: Zone
            string zone = row.Cells[ZoneColumnIndex].Value as string;
            // An empty Zone cell is stored as null, so a cleared zone is the same as having none.
            if (zone == String.Empty)
                zone = null;

            // 0-1: X, Y
            PointD actualP = ActualPointFromLocationGridRow(row);
            // A new MapLocation is built from the cells rather than reusing the Tag, and its
            // Variables dictionary is a new copy using Event.Comparer, so the returned Asset does
            // not share the Tag's dictionary.
            MapLocation mapLocation = new(actualP.X, actualP.Y, SelectedFloorIndex) {
                Zone = zone,
                Variables = new Dictionary<String, String>(origLocation.Variables, Event.Comparer),
            };

            // Attributes
            int attributeColumns = row.Cells.Count - SystemColumnCount;
            List<String> attributes = new(attributeColumns);
            // Attribute values are taken by column position, so attribute i is column i + 4; an
            // empty cell gives an empty string rather than null.
            for (int icol = 0; icol < attributeColumns; icol++)
            {
                object attribValue = row.Cells[icol + SystemColumnCount].Value;
                string attribString = (attribValue == null) ? String.Empty : attribValue.ToString();
                attributes.Add(attribString);
            }
            return new Asset
            {
                Attributes = attributes,
                Location = mapLocation,
                EgressId = row.Cells[EgressIdColumnIndex].Value as string
            };
        }
        #endregion
        #region Grid-to-Actual data

        public PointD ActualPointFromLocationGridRow(int rowIndex)
        {
            return ActualPointFromLocationGridRow(_locationGrid.Rows[rowIndex]);
        }

        private PointD ActualPointFromLocationGridRow(DataGridViewRow row)
        {
            // The X and Y cells are cast straight to Double, so they must hold doubles, as written
            // by SetLocationGridRowPoint or by the row arguments in AddLocationGridRow.
            Double x = (Double)row.Cells[XColumnIndex].Value;
            Double y = (Double)row.Cells[YColumnIndex].Value;
            return new PointD(x, y);
        }

        public void SetLocationGridRowPoint(int rowIndex, PointD value)
        {
            DataGridViewRow row = _locationGrid.Rows[rowIndex];
            SetLocationGridRowPoint(row, value);
        }

        private void SetLocationGridRowPoint(DataGridViewRow row, PointD value)
        {
            MapLocation mapLocation = MapLocationFromRow(row);
            // The Tag's MapLocation and the cell are updated together so that hit testing, which
            // reads Tags, and the grid display always agree.
            row.Cells[XColumnIndex].Value = mapLocation.X = value.X;
            row.Cells[YColumnIndex].Value = mapLocation.Y = value.Y;
        }
        #endregion
        #region Locations to grid

        /// <summary>
        /// Add a location and select it.  Attribute values are set to Empty Strings.
        /// </summary>
        /// <remarks>
        /// This is not intended to handle arbitrary location attribute data.
        /// </remarks>
        public void AddLocationGridRow(PointD actualP)
        {
            // The new row starts with empty cells and a default MapLocation, and the point is then
            // written to both.
            DataGridViewRow newRow = AddLocationGridRow();
            SetLocationGridRowPoint(newRow, actualP);
            // Selecting the new row raises SelectionChanged, unlike the private overload.
            SelectedLocationIndex = newRow.Index;
        }

        /// <summary>
        /// Add a grid row, but don't change the selection.
        /// </summary>
        private DataGridViewRow AddLocationGridRow()
        {
            return AddLocationGridRow(null);
        }

        private DataGridViewRow AddLocationGridRow(Asset? asset)
        {
            int newRowIndex;
            MapLocation mapLocation;
            // A null asset produces an empty row with a default MapLocation, which is the path
            // used for newly added points.
            if (asset is not null)
            {
                // Args are for grid columns.
                // We store MapLocation (directly) on the contained row.Tag; but X, Y, Zone are also represented by grid cells.
                mapLocation = asset.Location;

                // MapLocation(now X, Y, Zone) + EgressId + Attributes
                int argCount = SystemColumnCount;
                if (FloorData.AssetAttributeNames != null)
                    argCount += FloorData.AssetAttributeNames.Count();
                // The argument array is sized to the current columns: 4 system values plus one per
                // attribute name.
                object[] args = new object[argCount];
                args[XColumnIndex] = mapLocation.X;
                args[YColumnIndex] = mapLocation.Y;
                args[ZoneColumnIndex] = mapLocation.Zone;
                args[EgressIdColumnIndex] = asset.EgressId;
                int iarg = SystemColumnCount;
                foreach (string attribValue in asset.Attributes)
                {
                    // Attributes beyond the known attribute names are dropped; if an asset has
                    // fewer attributes than names, the remaining cells stay null. For example,
                    // with 2 names an asset with 3 attributes fills columns 4 and 5 only.
                    if (iarg < argCount)
                        args[iarg++] = attribValue;
                }
                newRowIndex = _locationGrid.Rows.Add(args);
            }
            else
            {
                mapLocation = new();
                newRowIndex = _locationGrid.Rows.Add();
            }
            DataGridViewRow newRow = _locationGrid.Rows[newRowIndex];
            newRow.Tag = mapLocation;
            return newRow;
        }
        #endregion
        #region Attribute Column Change Handlers

        private void AddAttributeColumn(string attributeName)
        {
            // The internal column Name is generated separately from the header text, which shows
            // the attribute name, so renaming an attribute never changes the column Name.
            string columnName = NewAttributeColumnName();
            int index = _locationGrid.Columns.Add(columnName, attributeName);
            // Attribute columns are not sortable, so row order keeps matching the order of the
            // source data.
            _locationGrid.Columns[index].SortMode = DataGridViewColumnSortMode.NotSortable;
        }

        private string NewAttributeColumnName()
        {
            // The search starts at the number of attribute columns (at least 1) and counts up to
            // the first unused Name; for example, with 2 attribute columns it tries
            // "locationGridAttribute2" first.
            int kName = Math.Max(_locationGrid.Columns.Count - SystemColumnCount, 1);
            string columnName = String.Empty;
            for (; ; )
            {
                columnName = AttributeColumnNamePrefix + kName.ToString();
                if (!_locationGrid.Columns.Contains(columnName))
                    break;
                kName++;
            }
            return columnName;
        }
        #endregion
        #region Method called by FloorPlanViewer

        public void StoreCurrentFloorData()
        {
            if (SelectedFloorIndex >= 0)
                FloorData.SetAssetsOnFloor(SelectedFloorIndex, CurrentAssets);
        }
        #endregion
        #region Attribute Change Data Handlers

        public void AddNewAttribute()
        {
            string attributeName = NewAttributeName();
            AddAttributeColumn(attributeName);
            // The column is added to the grid before FloorData, so the new attribute is last in
            // both.
            FloorData.AddAssetAttribute(attributeName);

            // Highlight the new name and scroll it into view
            _locationGrid.Columns[_locationGrid.Columns.Count - 1].Selected = true;
            _locationGrid.FirstDisplayedScrollingColumnIndex = _locationGrid.Columns.Count - 1;
        }

        public void DeleteAttribute(int columnIndex)
        {
            // Grid column indexes are mapped to attribute indexes by subtracting the 4 system
            // columns; for example, column 5 is attribute 1.
            FloorData.DeleteAssetAttribute(columnIndex - SystemColumnCount);
            _locationGrid.Columns.RemoveAt(columnIndex);
        }

        public void SetAttributeName(int columnIndex, string attributeName)
        {
            // An empty name is rejected as well as null, both with ArgumentNullException.
            if (String.IsNullOrEmpty(attributeName))
                throw new ArgumentNullException(nameof(attributeName));

            // Adjust the display
            _locationGrid.Columns[columnIndex].HeaderText = attributeName;

            // Re-copy the column name to the data source
            FloorData.RenameAssetAttribute(columnIndex - SystemColumnCount, attributeName);
        }

        private string NewAttributeName()
        {
            // The starting number is the column count minus one (at least 1); for example, 4
            // system columns and no attributes gives "Attribute 3", which is then increased until
            // FloorData has no attribute with that name.
            int kName = Math.Max(_locationGrid.Columns.Count - 1, 1);
            string newName = String.Empty;
            for (; ; )
            {
                newName = "Attribute " + kName.ToString();
                if (!AttributeNameExists(newName))
                    break;
                kName++;
            }
            return newName;
        }

        private bool AttributeNameExists(string name)
        {
            bool exists = false;
            // With no attribute name list, no name can exist.
            if (FloorData.AssetAttributeNames != null)
                exists = FloorData.IndexOfAttribute(name) >= 0;
            return exists;
        }

        public string AttributeNameFromColumnIndex(int columnIndex)
        {
            return _locationGrid.Columns[columnIndex].HeaderText;
        }

        private IEnumerable<string> ColumnNames(int fromIndex, int count)
        {
            // The end is clamped to the real column count, so asking for too many columns returns
            // only those present.
            int toIndex = Math.Min(fromIndex + count, _locationGrid.ColumnCount);
            List<string> attributeNames = new(count);
            for (int icol = fromIndex; icol < toIndex; icol++)
                attributeNames.Add(AttributeNameFromColumnIndex(icol));
            return attributeNames;
        }

        public IEnumerable<string> SystemColumnNames
        {
            get
            {
                return ColumnNames(0, SystemColumnCount);
            }
        }

        public IEnumerable<string> UserColumnNames
        {
            get
            {
                // These are the attribute header texts in column order, which is also the
                // attribute order in FloorData.
                return ColumnNames(SystemColumnCount, _locationGrid.ColumnCount - SystemColumnCount);
            }
        }

        /// <summary>
        /// Columns at or below this index (3) are the system columns X, Y, Zone and EgressId.
        /// </summary>
        public const int MaxSystemColumnIndex = SystemColumnCount - 1;
        #endregion
        #region Properties and fields

        private readonly DataGridView _locationGrid;    // columns 0-3 must be X, Y, Zone, EgressId

        // prespecified column names
        private const int XColumnIndex = 0;
        private const int YColumnIndex = 1;
        private const int ZoneColumnIndex = 2;
        private const int EgressIdColumnIndex = 3;
        private const int SystemColumnCount = 4;
        private const string AttributeColumnNamePrefix = "locationGridAttribute";

        /// <summary>
        /// Counts grid rows, which is 0 after a reload with no floor selected.
        /// </summary>
        public int LocationCount => _locationGrid.RowCount;
        #endregion
        #region Hit Testing

        public int HitTestLocations(Point devicePoint)
        {
            return HitTestLocations(devicePoint, out _);
        }
        public int HitTestLocations(Point devicePoint, out double distance2)
        {
            // Positions come from the row Tags, so the hit test sees points moved by dragging or
            // scaling right away.
            IEnumerable<PointD> actualPoints = CurrentMapLocations.Select(mapLocation => mapLocation.Position);
            return HitTestPoints(actualPoints, devicePoint, LocationSearchRadius, out distance2);
        }
        #endregion
        #region Dragging and Scaling

        public void TransformCoordinates(PointD scale, PointD translation)
        {
            foreach (DataGridViewRow row in _locationGrid.Rows)
            {
                PointD location = MapLocationFromRow(row).Position;
                // Each coordinate becomes translation + scale × old; for example, scale (2, 2) and
                // translation (10, 0) move (5, 5) to (20, 10).
                location.X = translation.X + scale.X * location.X;
                location.Y = translation.Y + scale.Y * location.Y;
                // The result is written through SetLocationGridRowPoint so that both the Tag and
                // the cells change.
                SetLocationGridRowPoint(row, location);
            }
        }
        #endregion
    }
}

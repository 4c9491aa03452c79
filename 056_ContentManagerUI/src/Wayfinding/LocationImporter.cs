/*
 * Imports the rows of an analysed location CSV into floor data as assets, honouring the choices
 * made on the analysis's floors and columns. Execute first removes assets on floors marked Replace
 * and works out which selected columns become attributes or breadcrumbs. It then reopens the
 * analysis on a new reader and turns each record on a non-ignored floor into an asset on that
 * floor's destination index. Coordinates come from the X and Y columns when both exist. Otherwise
 * they come from a shared position generator, converted through a coordinate system that is cached
 * per floor.
 */
namespace ContentManager.UI.Wayfinding
{
    // The wayfinding editor works on the data model's map locations and assets (009 holds others of the same names).
    using MapLocation = ContentManager.DataModel.MapLocation;
    using Asset = ContentManager.DataModel.Wayfinding.Asset;
    using DataModel;
    using DataModel.Wayfinding;
    using ZalvaTro.Base;
    using ZalvaTro.Wayfinding;
    using static global::Logging;
    using Signage.Wayfinding;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using ViewModels.Wayfinding;

    internal class LocationImporter
    {
        private readonly LocationImportAnalysis _analysis;
        public int RecordCount { get; private set; }

        /// <summary>
        /// Coordinate systems cached by destination floor index for the importer's lifetime, so
        /// each floor's definition is parsed once across all Execute calls.
        /// </summary>
        private readonly Dictionary<int, CoordinateSystem> _coordinateSystems = new Dictionary<int, CoordinateSystem>();
        private readonly LocationImporterPositionGenerator _positionGenerator = new LocationImporterPositionGenerator();
        private IEnumerable<LocationImporterBreadcrumbColumn> _breadcrumbColumns;
        private LocationImporterUserColumn[] _userColumnsByFloorDataPosition;
        private readonly FloorData _floorData;

        public const string XColumnName = "X";
        public const string YColumnName = "Y";
        public const string FloorColumnName = "Floor";
        public const string ZoneColumnName = "Zone";
        public const string EgressColumnName = "Egress";
        public const string BreadcrumbColumnPrefix = "breadcrumb:";

        public LocationImporter(LocationImportAnalysis analysis, FloorData floorData)
        {
            if (analysis == null)
                throw new ArgumentNullException(nameof(analysis));
            if (floorData == null)
                throw new ArgumentNullException(nameof(floorData));

            _analysis = analysis;
            _floorData = floorData;
        }

        public void Execute(TextReader reader)
        {
            RecordCount = 0;
            // Runs before any record is read, so assets added by this import on a replaced floor
            // are not removed again.
            ClearFloorsMarkedReplace();
            ComputeColumns();

            _analysis.BeginReading(reader);

            try
            {
                // Needs the analysis to be closed from its constructor pass; BeginReading throws
                // if a reader is still open.
                while (_analysis.ReadNextRecord())
                    ProcessCurrentRecord();
            }
            finally
            {
                _analysis.EndReading();
            }
        }

        private void ClearFloorsMarkedReplace()
        {
            var floorsToReplace = _analysis.Floors.Where(f => f.ImportAction == FloorImportAction.Replace);

            foreach (var floorToReplace in floorsToReplace)
                _floorData.RemoveAssetsOnFloor(floorToReplace.DestinationIndex);
        }

        private void ComputeColumns()
        {
            // Deferred query: the breadcrumb list is built from it and re-reads IsSelected each
            // time a record is processed.
            var columnsToImport = _analysis.Columns.Where(col => col.IsSelected);

            _breadcrumbColumns = columnsToImport.OfType<LocationImporterBreadcrumbColumn>();

            var userColumns = columnsToImport.OfType<LocationImporterUserColumn>();
            ComputeColumnsByFloorDataPosition(userColumns);
        }

        private void ComputeColumnsByFloorDataPosition(IEnumerable<LocationImporterUserColumn> userColumns)
        {
            // Missing attributes are added first so the array below is sized to include them and
            // every lookup in the loop finds a slot.
            EnsureUserAttributesExist(userColumns);

            // Slot i holds the column feeding attribute i. For attributes [Name, Room, Notes] with
            // selected columns mapped to Name and Notes, it becomes [col, null, col]. Two columns
            // mapped to the same name leave the later one in the slot.
            _userColumnsByFloorDataPosition = new LocationImporterUserColumn[_floorData.AssetAttributeNames.Count()];

            foreach (var userColumn in userColumns)
            {
                string destinationName = DestinationName(userColumn);
                int floorDataPosition = _floorData.IndexOfAttribute(destinationName);
                _userColumnsByFloorDataPosition[floorDataPosition] = userColumn;
            }
        }

        private void EnsureUserAttributesExist(IEnumerable<LocationImporterUserColumn> userColumns)
        {
            foreach (var userColumn in userColumns)
            {
                string destinationName = DestinationName(userColumn);

                if (_floorData.IndexOfAttribute(destinationName) < 0)
                    _floorData.AddAssetAttribute(destinationName);
            }
        }

        private void ProcessCurrentRecord()
        {
            // Relies on the analysis having seen every floor value in this data; see
            // FloorFromCurrentRecord.
            var floorToImportFrom = _analysis.FloorFromCurrentRecord;

            if (floorToImportFrom.ImportAction != FloorImportAction.Ignore)
            {
                ImportCurrentRecord(floorToImportFrom.DestinationIndex);
                // Counts only records actually imported; rows on ignored floors are not counted.
                RecordCount++;
            }
        }

        private void ImportCurrentRecord(int destinationFloorIndex)
        {
            var newAsset = AssetFromCurrentRecord(destinationFloorIndex);
            _floorData.AddAsset(newAsset);
        }

        private Asset AssetFromCurrentRecord(int floorIndex)
        {
            var result = new Asset()
            {
                Attributes = UserAttributesFromCurrentRecord,
                Location = MapLocationFromCurrentRecord(floorIndex)
            };

            if (_analysis.HasEgressColumn)
                result.EgressId = _analysis.EgressFromCurrentRecord;

            return result;
        }

        private MapLocation MapLocationFromCurrentRecord(int floorIndex)
        {
            PointD mapLocationCoords = MapLocationCoordsFromCurrentRecord(floorIndex);
            var result = new MapLocation(mapLocationCoords.X, mapLocationCoords.Y, floorIndex);

            if (_analysis.HasZoneColumn)
                result.Zone = _analysis.ZoneFromCurrentRecord;

            WriteBreadcrumbs(result);

            return result;
        }

        private PointD MapLocationCoordsFromCurrentRecord(int floorIndex)
        {
            // Both columns are required; with only one present, positions are generated as if
            // neither were there.
            if (_analysis.HasXColumn && _analysis.HasYColumn)
            {
                double x = _analysis.XFromCurrentRecord;
                double y = _analysis.YFromCurrentRecord;
                return new PointD(x, y);
            }

            // One generator sequence is shared by all floors and is not reset per floor. Only the
            // conversion changes with each record's floor, and the boundaries come from
            // ConfigurePositionGenerator.
            _positionGenerator.CoordinateSystem = CoordinateSystemForFloor(floorIndex);
            var result = _positionGenerator.Current;
            _positionGenerator.Next();
            return result;
        }

        private CoordinateSystem CoordinateSystemForFloor(int floorIndex)
        {
            if (!_coordinateSystems.TryGetValue(floorIndex, out var result))
            {
                result = new CoordinateSystem(CoordinateSystemDefinitionForFloor(floorIndex));
                _coordinateSystems[floorIndex] = result;
            }

            return result;
        }

        private CoordinateSystemDefinition CoordinateSystemDefinitionForFloor(int floorIndex)
        {
            var definitionExpr = _floorData.GetCoordinateSystemExpr(floorIndex);

            try
            {
                return new CoordinateSystemExpression(definitionExpr).CreateDefinition();
            }
            catch (Exception ex)
            {
                Logger.Warn("Location importer: Error parsing coordinate system definition. Using default", ex);
                return new CoordinateSystemDefinition();
            }
        }

        private void WriteBreadcrumbs(MapLocation result)
        {
            foreach (var breadcrumbColumn in _breadcrumbColumns)
            {
                string name = DestinationName(breadcrumbColumn);
                string value = _analysis.ColumnValue(breadcrumbColumn);
                // Writes under the breadcrumb's name with the prefix removed; a repeated name
                // keeps the later column's value.
                result.Variables[name] = value;
            }
        }

        private string DestinationName(LocationImporterColumn column)
        {
            // User columns return true here and use their chosen destination name; columns that
            // return false keep their source name.
            if (!column.CanProvideDestination)
                return column.SourceName;

            return column.DestinationName;
        }

        /// <summary>
        /// Yields one value per floor-data attribute in attribute order, with an empty string where
        /// no selected column feeds that attribute.
        /// </summary>
        private IEnumerable<string> UserAttributesFromCurrentRecord =>
                _userColumnsByFloorDataPosition.Select(userColumn => userColumn == null ? string.Empty : _analysis.ColumnValue(userColumn));

        public void ConfigurePositionGenerator(SizeI floorImageSize)
        {
            _positionGenerator.ConfigureBoundaries(floorImageSize);
        }
    }
}

/*
 * Scans a location CSV once to learn its columns and how many records fall on each floor, then
 * serves as the field reader for the later import pass. The constructor reads every record, sorts
 * the headers into system, user and breadcrumb columns, and counts records per parsed floor value
 * before releasing the reader. An importer later calls BeginReading with a fresh reader over the
 * same data and pulls X, Y, floor, zone, egress and other column values from the current record.
 * Only one reader is open at a time, and the per-record getters throw unless a reader is open and
 * the needed column exists.
 */
namespace ContentManager.UI.Wayfinding
{
    using LumenWorks.Framework.IO.Csv;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using ViewModels.Wayfinding;
    using static LocationImporter;

    class LocationImportAnalysis
    {
        /// <summary>
        /// How a header was classified; CreateColumnFromHeader maps each kind to its own column
        /// class.
        /// </summary>
        private enum ColumnKind
        {
            System,
            User,
            Breadcrumb
        }

        private CsvReader _csvReader;
        private readonly List<LocationImporterFloor> _floors = new List<LocationImporterFloor>();
        /// <summary>
        /// Zero-based header positions of the recognised system columns, where -1 means the header
        /// is absent. If a header repeats, the later position overwrites the earlier one.
        /// </summary>
        private int _xColumnIndex = -1, _yColumnIndex = -1, _floorColumnIndex = -1,
                _zoneColumnIndex = -1, _egressColumnIndex = -1;

        public LocationImportAnalysis(TextReader sourceReader)
        {
            BeginReading(sourceReader);

            try
            {
                // The first ReadNextRecord also loads the header row, so the headers can only be
                // turned into columns after it returns true.
                if (ReadNextRecord())
                {
                    CreateColumns();
                    AnalyzeCurrentRecord();

                    while (ReadNextRecord())
                        AnalyzeCurrentRecord();
                }
                else
                {
                    // A file with no data records gets no columns, even when it has a header row.
                    Columns = Enumerable.Empty<LocationImporterColumn>();
                }

                // Floor 0 is always present after analysis, so FloorFromCurrentRecord can fall
                // back to the first floor when there is no floor column. It is added with a count
                // of zero if no record named it.
                FindOrCreateFloor(0);
            }
            finally
            {
                // Releases the reader even when a floor value fails to parse, so a later
                // BeginReading does not hit the already-reading check.
                EndReading();
            }
        }

        public IEnumerable<LocationImporterColumn> Columns { get; private set; }

        /// <summary>
        /// Matches on the column's source name through the column itself, unlike the Has…Column
        /// properties, which use the positions recorded while headers were classified.
        /// </summary>
        private bool HasColumn(string columnName)
        {
            return Columns.Any(column => column.SourceNameEquals(columnName));
        }

        public IEnumerable<LocationImporterFloor> Floors => _floors.AsReadOnly();

        public bool HasXColumn => _xColumnIndex >= 0;
        public bool HasYColumn => _yColumnIndex >= 0;
        public bool HasFloorColumn => _floorColumnIndex >= 0;
        public bool HasZoneColumn => _zoneColumnIndex >= 0;
        public bool HasEgressColumn => _egressColumnIndex >= 0;

        private void CreateColumns()
        {
            Columns = _csvReader.GetFieldHeaders()
                .Select((header, index) => CreateColumnFromHeader(header, index))
                .ToList();
        }

        /// <summary>
        /// Header checks are case-insensitive and run in order, so "x" becomes the X system column
        /// and records its position. "breadcrumb:Room" becomes a breadcrumb column named "Room".
        /// Any other header becomes a user column that keeps its text.
        /// </summary>
        private LocationImporterColumn CreateColumnFromHeader(string header, int index)
        {
            var columnKind = ColumnKind.User;

            if (ColumnHeaderEquals(header, XColumnName))
            {
                columnKind = ColumnKind.System;
                _xColumnIndex = index;
            }
            else if (ColumnHeaderEquals(header, YColumnName))
            {
                columnKind = ColumnKind.System;
                _yColumnIndex = index;
            }
            else if (ColumnHeaderEquals(header, FloorColumnName))
            {
                columnKind = ColumnKind.System;
                _floorColumnIndex = index;
            }
            else if (ColumnHeaderEquals(header, ZoneColumnName))
            {
                columnKind = ColumnKind.System;
                _zoneColumnIndex = index;
            }
            else if (ColumnHeaderEquals(header, EgressColumnName))
            {
                columnKind = ColumnKind.System;
                _egressColumnIndex = index;
            }
            else if (ColumnHeaderStartsWith(header, BreadcrumbColumnPrefix))
            {
                columnKind = ColumnKind.Breadcrumb;
                // Strips only the prefix's length, so the column keeps the rest of the header text
                // in its original casing.
                header = header.Substring(BreadcrumbColumnPrefix.Length);
            }

            switch (columnKind)
            {
                case ColumnKind.System:
                    return new LocationImporterSystemColumn(header, index);
                case ColumnKind.User:
                    return new LocationImporterUserColumn(header, index);
                case ColumnKind.Breadcrumb:
                    return new LocationImporterBreadcrumbColumn(header, index);

                default:
                    throw new InvalidOperationException($"Unexpected {nameof(columnKind)} value: {columnKind}");
            }
        }

        private bool ColumnHeaderEquals(string header, string value)
        {
            return header.Equals(value, StringComparison.InvariantCultureIgnoreCase);
        }

        private bool ColumnHeaderStartsWith(string header, string value)
        {
            return header.StartsWith(value, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// With no floor column, no floor counts are kept and floor 0 keeps a count of zero.
        /// </summary>
        private void AnalyzeCurrentRecord()
        {
            if (HasFloorColumn)
                IncreaseRecordCountForFloor(FloorIndexFromCurrentRecord);
        }

        /// <summary>
        /// Parses the floor cell as an integer with the current culture. An empty cell, such as one
        /// filled in for a short row, or a value like "2.5" throws, naming the reader's current
        /// record index.
        /// </summary>
        private int FloorIndexFromCurrentRecord
        {
            get
            {
                AssertIsReading();
                AssertHasFloorColumn();

                string stringValue = _csvReader[_floorColumnIndex];
                if (!int.TryParse(stringValue, out int value))
                    throw new InvalidOperationException($"Invalid floor value \"{stringValue}\" at record {_csvReader.CurrentRecordIndex}.");

                return value;
            }
        }

        private void AssertHasFloorColumn()
        {
            if (!HasFloorColumn)
                throw new InvalidOperationException($"Import file does not have {FloorColumnName} column.");
        }

        private void IncreaseRecordCountForFloor(int floorIndex)
        {
            FindOrCreateFloor(floorIndex).RecordCount++;
        }

        /// <summary>
        /// Looks floors up by a linear search on SourceIndex. New floors are added in the order
        /// they first appear, so Floors lists them in first-seen order.
        /// </summary>
        private LocationImporterFloor FindOrCreateFloor(int floorIndex)
        {
            var result = FindFloor(floorIndex);

            if (result == null)
            {
                result = new LocationImporterFloor(floorIndex);
                _floors.Add(result);
            }

            return result;
        }

        private LocationImporterFloor FindFloor(int floorIndex)
        {
            return _floors.FirstOrDefault(floor => floor.SourceIndex == floorIndex);
        }

        /// <summary>
        /// Throws when exactly one of X and Y is present. Both or neither pass, and neither leads
        /// the importer to generate positions.
        /// </summary>
        public void CheckSanity()
        {
            if (HasColumn(XColumnName) ^ HasColumn(YColumnName))
            {
                throw new InvalidOperationException(
                    "Import file had only one component of location coordinates. It must have either both coordinates or no coordinates.");
            }
        }

        /// <summary>
        /// With a floor column, the floor is found by its parsed value among the floors made during
        /// analysis. A value that analysis never saw gives null, so the data must match the
        /// analysed data.
        /// </summary>
        public LocationImporterFloor FloorFromCurrentRecord
        {
            get
            {
                if (!HasFloorColumn)
                    return _floors.First();

                int floorIndex = FloorIndexFromCurrentRecord;
                return FindFloor(floorIndex);
            }
        }

        /// <summary>
        /// Reads by the column's stored position; a short row yields an empty string because
        /// missing fields are replaced by empty.
        /// </summary>
        public string ColumnValue(LocationImporterColumn column)
        {
            AssertIsReading();
            return _csvReader[column.Index];
        }

        /// <summary>
        /// Parses with the current culture's number format; an empty or non-numeric cell throws
        /// with the record index.
        /// </summary>
        public double XFromCurrentRecord
        {
            get
            {
                AssertIsReading();

                AssertHasXColumn();
                string stringValue = _csvReader[_xColumnIndex];

                if (!double.TryParse(stringValue, out double result))
                    throw new InvalidOperationException($"Invalid {XColumnName} value \"{stringValue}\" at record {_csvReader.CurrentRecordIndex}.");

                return result;
            }
        }

        private void AssertHasXColumn()
        {
            if (!HasXColumn)
                throw new InvalidOperationException($"Import file does not have {XColumnName} column.");
        }

        public double YFromCurrentRecord
        {
            get
            {
                AssertIsReading();

                AssertHasYColumn();
                string stringValue = _csvReader[_yColumnIndex];

                if (!double.TryParse(stringValue, out double result))
                    throw new InvalidOperationException($"Invalid {YColumnName} value \"{stringValue}\" at record {_csvReader.CurrentRecordIndex}.");

                return result;
            }
        }

        private void AssertHasYColumn()
        {
            if (!HasYColumn)
                throw new InvalidOperationException($"Import file does not have {YColumnName} column.");
        }

        /// <summary>
        /// Returns the raw cell text without validation, possibly empty.
        /// </summary>
        public string ZoneFromCurrentRecord
        {
            get
            {
                AssertIsReading();
                AssertHasZoneColumn();

                return _csvReader[_zoneColumnIndex];
            }
        }

        private void AssertHasZoneColumn()
        {
            if (!HasZoneColumn)
                throw new InvalidOperationException($"Import file does not have {ZoneColumnName} column.");
        }

        public string EgressFromCurrentRecord
        {
            get
            {
                AssertIsReading();
                AssertHasEgressColumn();

                return _csvReader[_egressColumnIndex];
            }
        }

        private void AssertHasEgressColumn()
        {
            if (!HasEgressColumn)
                throw new InvalidOperationException($"Import file does not have {EgressColumnName} column.");
        }

        /// <summary>
        /// Throws if a reader is already open, so EndReading must run between passes.
        /// </summary>
        public void BeginReading(TextReader reader)
        {
            AssertIsNotReading();
            _csvReader = CreateCsvReader(reader);
        }

        private void AssertIsReading()
        {
            if (_csvReader == null)
                throw new InvalidOperationException("LocationImporterAnalysis is not currently reading a file.");
        }

        private void AssertIsNotReading()
        {
            if (_csvReader != null)
                throw new InvalidOperationException($"{nameof(LocationImportAnalysis)} is already reading a file.");
        }

        /// <summary>
        /// The first row is treated as headers, fields are comma-separated, and fields are quoted
        /// with double quotes, where a doubled quote stands for one quote.
        /// </summary>
        private CsvReader CreateCsvReader(TextReader reader)
        {
            var result = new CachedCsvReader(reader, true, ',', '"', '"', '\0', true);

            // Rows with fewer fields than headers read as empty strings instead of failing.
            result.MissingFieldAction = MissingFieldAction.ReplaceByEmpty;

            return result;
        }

        public bool ReadNextRecord()
        {
            AssertIsReading();
            return _csvReader.ReadNextRecord();
        }

        /// <summary>
        /// Clears the field before disposing, so the object counts as not reading even if Dispose
        /// throws. Calling it when nothing is open does nothing.
        /// </summary>
        public void EndReading()
        {
            var tmp = _csvReader;
            _csvReader = null;
            tmp?.Dispose();
        }
    }
}

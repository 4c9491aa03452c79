/*
 * Exports the locations on chosen floors to CSV. Each chosen attribute gives one or more columns.
 * A header row built from all attributes' header names comes first, then one row for each asset on
 * each floor. Write first lets every attribute Prepare against the floor data, which is where user
 * attributes find their position. It then writes through the given writer and counts the records.
 * Three attribute kinds follow the exporter: a breadcrumb variable of the asset's location, fixed
 * system fields, and user attributes looked up by name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ContentManager.DataModel;
using ContentManager.UI.ViewModels;
using ContentManager.UI.ViewModels.Wayfinding;
using ContentManager.DataModel.Wayfinding;

namespace ContentManager.UI.Wayfinding
{
    internal class LocationExporter
    {
        private readonly FloorData _floorData;
        private TextWriter _writer;

        public IEnumerable<LocationExporterAttribute> Attributes { get; set; }

        public IEnumerable<LocationExporterFloor> Floors { get; set; }

        public LocationExporter(FloorData floorData)
        {
            _floorData = floorData;
        }

        public int RecordCount { get; private set; }

        public void Write(TextWriter writer)
        {
            // RecordCount is reset before the empty check. With no attributes, nothing is written,
            // not even a header, and the count stays 0.
            RecordCount = 0;
            if (!Attributes.Any())
                return;
            // Every Prepare runs before any output, so an unknown user attribute throws before the
            // writer receives anything.
            foreach (LocationExporterAttribute attribute in Attributes)
                attribute.Prepare(_floorData);
            // The writer is kept in a field only for this call, and the finally block clears it
            // even if a row write throws.
            _writer = writer;
            try
            {
                WriteFieldNames();
                foreach (LocationExporterFloor floor in Floors)
                    WriteFloor(floor);
            }
            finally
            {
                _writer = null;
            }
        }

        private void WriteFieldNames()
        {
            ExportToCsv.WriteRow(Attributes.SelectMany(attribute => attribute.HeaderNames), _writer);
        }

        private void WriteFloor(LocationExporterFloor floor)
        {
            foreach(Asset asset in _floorData.AssetsOnFloor(floor.Index))
                WriteAsset(asset);
        }

        private void WriteAsset(Asset asset)
        {
            // The attributes' values are joined in attribute order, which is the same order as the
            // header. For example, Coordinates followed by Zone gives the columns X, Y and Zone.
            ExportToCsv.WriteRow(Attributes.SelectMany(attribute => attribute.Values(asset)), _writer);
            ++RecordCount;
        }
    }

    /// <summary>
    /// Exports one named variable of the asset's location as a single column headed "breadcrumb:"
    /// plus the name. A missing variable gives an empty cell.
    /// </summary>
    internal class LocationExporterBreadcrumb : LocationExporterAttribute
    {
        private readonly string _name;

        public LocationExporterBreadcrumb(string name)
        {
            // Null and empty names are both rejected with ArgumentNullException.
            if (string.IsNullOrEmpty(name))
                throw new ArgumentNullException("name");
            _name = name;
        }

        public override string DisplayName
        {
            get { return _name; }
        }

        public override string DisplayCategory
        {
            get { return "Breadcrumb"; }
        }

        public override IEnumerable<string> HeaderNames
        {
            get { return Enumerable.Repeat(HeaderName, 1); }
        }

        public string HeaderName
        {
            get { return "breadcrumb:" + _name; }
        }

        public override IEnumerable<string> Values(Asset asset)
        {
            string value;
            asset.Location.Variables.TryGetValue(_name, out value);
            return Enumerable.Repeat(value ?? string.Empty, 1);
        }
    }

    /// <summary>
    /// Exports built-in fields of an asset. Coordinates gives two columns, X and Y, and each other
    /// kind gives one. An unknown kind gives none, and HeaderNames and Values agree on this in
    /// every case.
    /// </summary>
    internal class LocationExporterSystemAttribute : LocationExporterAttribute
    {
        public LocationExporterSystemAttributeKind Kind { get; private set; }

        public LocationExporterSystemAttribute(LocationExporterSystemAttributeKind kind)
        {
            Kind = kind;
        }

        public override string DisplayName
        {
            get
            {
                switch (Kind)
                {
                    case LocationExporterSystemAttributeKind.Coordinates:
                        return "Coordinates";
                    case LocationExporterSystemAttributeKind.Egress:
                        return "Egress";
                    case LocationExporterSystemAttributeKind.Floor:
                        return "Floor";
                    case LocationExporterSystemAttributeKind.Zone:
                        return "Zone";
                    default:
                        return string.Empty;
                }
            }
        }

        public override string DisplayCategory
        {
            get { return "System"; }
        }

        public override IEnumerable<string> HeaderNames
        {
            get
            {
                switch (Kind)
                {
                    case LocationExporterSystemAttributeKind.Coordinates:
                        return new[] { "X", "Y" };
                    case LocationExporterSystemAttributeKind.Egress:
                        return Enumerable.Repeat("Egress", 1);
                    case LocationExporterSystemAttributeKind.Floor:
                        return Enumerable.Repeat("Floor", 1);
                    case LocationExporterSystemAttributeKind.Zone:
                        return Enumerable.Repeat("Zone", 1);
                    default:
                        return Enumerable.Empty<string>();
                }
            }
        }

        public override IEnumerable<string> Values(Asset asset)
        {
            switch (Kind)
            {
                case LocationExporterSystemAttributeKind.Coordinates:
                    var position = asset.Location.Position;
                    // The numbers are formatted with ToString's default culture-dependent format.
                    return new[] { position.X.ToString(), position.Y.ToString() };
                case LocationExporterSystemAttributeKind.Floor:
                    return Enumerable.Repeat(asset.Location.Floor.ToString(), 1);
                case LocationExporterSystemAttributeKind.Zone:
                    return Enumerable.Repeat(asset.Location.Zone ?? string.Empty, 1);
                case LocationExporterSystemAttributeKind.Egress:
                    return Enumerable.Repeat(asset.EgressId ?? string.Empty, 1);
                default:
                    return Enumerable.Empty<string>();
            }
        }
    }

    /// <summary>
    /// _index stays -1 until Prepare finds the name in the floor data. Before that, Values produces
    /// no cell.
    /// </summary>
    internal class LocationExporterUserAttribute : LocationExporterAttribute
    {
        private readonly string _name;
        private int _index = -1;

        public LocationExporterUserAttribute(string name)
        {
            if (string.IsNullOrEmpty(name))
                throw new ArgumentNullException("name");
            _name = name;
        }

        public override string DisplayName
        {
            get { return _name; }
        }

        public override string DisplayCategory
        {
            get { return "User"; }
        }

        public override IEnumerable<string> HeaderNames
        {
            get { return Enumerable.Repeat(_name, 1); }
        }

        public override void Prepare(FloorData floorData)
        {
            // An unknown name throws here, which stops Write before any row is written.
            _index = floorData.IndexOfAttribute(_name);
            if (_index < 0)
                throw new InvalidOperationException(string.Format("LocationExporter: unable to find attribute \"{0}\" in floor data.", _name));
        }

        public override IEnumerable<string> Values(Asset asset)
        {
            // The value is the asset's attribute at the position found in the floor data, and a
            // null value becomes an empty cell.
            return _index < 0 ? Enumerable.Empty<string>() : Enumerable.Repeat(asset.Attributes.ElementAt(_index) ?? string.Empty, 1);
        }
    }
}

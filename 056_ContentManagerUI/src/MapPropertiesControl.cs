using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ContentManager.DataModel;
using ContentManager.Services;
using ContentManager.UI.Wayfinding;

namespace ContentManager.UI
{
    /// <summary>
    /// A wayfinding map's floors, locations, paths and route settings, edited in the wayfinding dialog (from the "..."
    /// button, or straight from the wormhole to the map).
    /// </summary>
    public class MapPropertiesControl : EntityPropertiesControl, IWormholable
    {
        /// <summary>The settings the wayfinding dialog edits, under the same names in the map content and the dialog's view model.</summary>
        static readonly string[] WayfindingProperties =
        {
            "FloorUrls", "YouAreHereLocation", "YouAreHereVariableName", "XFieldName", "YFieldName", "FloorFieldName", "MarkerFieldName",
            "CanUserZoom", "ZoomControlLocation", "CanUserClose", "CloseControlLocation", "PathColor", "PathThickness", "EgressColor",
            "EgressThickness", "OptimizationMethod", "PathPointAppearance", "DrawAnnotatedPathPointsOnly", "YouAreHereMarkerImage",
            "RouteAnimation", "PathStyle", "EgressStyle",
        };

        readonly Label _label = new Label { Text = "&Wayfinding:", AutoSize = true, Location = new Point(0, 5) };
        readonly TextBox _floorsTextBox = new TextBox { ReadOnly = true, Location = new Point(110, 2), Width = 236 };
        readonly Button _editButton = new Button { Text = "&...", Location = new Point(348, 1), Size = new Size(30, 23) };
        MapContent _map;
        bool _mapUpdated;

        public MapPropertiesControl()
        {
            Size = new Size(382, 27);
            Controls.AddRange(new Control[] { _label, _floorsTextBox, _editButton });
            _editButton.Click += (s, e) =>
            {
                if (EditWayfinding(false))
                    RaiseStateChanged();
            };
        }

        public override string Caption => "Wayfinding";

        public override bool IsReadOnly
        {
            get => base.IsReadOnly;
            set
            {
                base.IsReadOnly = value;
                _editButton.Enabled = !value;
            }
        }

        public override void Read(object value, IDataProviderHelper provider)
        {
            base.Read(value, provider);
            _map = (MapContent)((MapContent)value).Clone();
            _mapUpdated = false;
            ShowFloors();
        }

        public override void Write(object value)
        {
            base.Write(value);
            if (_mapUpdated)
            {
                var map = (MapContent)value;
                CopyWayfindingProperties(_map, map);
                map.FloorData = _map.FloorData;
            }
        }

        public bool EditProperties(WormholePropertyType type)
        {
            return type == WormholePropertyType.Wayfinding && EditWayfinding(true);
        }

        /// <summary>Shows the wayfinding dialog (owned by the main form when wormholed); true when it was closed with OK.</summary>
        bool EditWayfinding(bool wormhole)
        {
            if (_map == null)
                return false;

            // The dialog edits the floor data in place: it gets a copy, so Cancel leaves the map as it was.
            var viewModel = new WayfindingDialogViewModel((FloorData)_map.FloorData?.Clone() ?? new FloorData(), Context);
            CopyWayfindingProperties(_map, viewModel);
            using var dialog = new WayfindingDialog(viewModel);
            if (dialog.ShowDialog(wormhole ? MainForm.Instance : this) != DialogResult.OK)
                return false;

            CopyWayfindingProperties(viewModel, _map);
            _map.FloorData = viewModel.FloorData;
            _mapUpdated = true;
            ShowFloors();
            return true;
        }

        void ShowFloors() => _floorsTextBox.Text = _map?.FloorUrls == null ? string.Empty : _map.FloorUrls.Count() + " floor(s)";

        static void CopyWayfindingProperties(object from, object to)
        {
            foreach (string name in WayfindingProperties)
            {
                var target = to.GetType().GetProperty(name);
                object value = from.GetType().GetProperty(name).GetValue(from);
                // The map's line styles (LineDashStyle) and the dialog's (DashStyle) number their styles alike.
                target.SetValue(to, value is Enum && target.PropertyType.IsEnum ? Enum.ToObject(target.PropertyType, value) : value);
            }
        }
    }
}

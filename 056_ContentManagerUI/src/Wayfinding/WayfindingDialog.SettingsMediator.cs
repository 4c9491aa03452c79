/*
 * Connects the settings descriptor shown in the property grid to SettingsEditor. When a value is
 * requested, one switch maps the descriptor's display name to the matching editor property. When a
 * value changes, a second switch unboxes it and assigns it through the editor, which writes it to
 * the view model. Both switches cover the same 28 display names. Only the path and egress dash
 * styles change type on the way, by numeric cast between RouteDashStyle and GDI+ DashStyle.
 */
using System;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using ContentManager.UI.Shared;
using ContentManager.UI.Shared.ComponentModel;
using ContentManager.DataModel;
using ContentManager.DataModel.Wayfinding;
using static ContentManager.DataModel.FloorData;

using ZalvaTro.Wayfinding;
using MapLocation = ContentManager.DataModel.MapLocation;

namespace ContentManager.UI.Wayfinding
{
    class SettingsMediator : CustomDescriptorMediator
    {
        /// <summary>
        /// Casts the base's _source back to SettingsEditor, the only editor type this constructor
        /// accepts. If _source held anything else, the cast would throw InvalidCastException.
        /// </summary>
        public SettingsEditor Editor
        {
            get { return (SettingsEditor)this._source; }
        }

        /// <summary>
        /// Only forwards to the base, so the descriptor, editor and grid are held there and not in
        /// fields of this class.
        /// </summary>
        public SettingsMediator(SettingsDescriptor descriptor, SettingsEditor editor, PropertyGrid grid) : base(descriptor, editor, grid)
		{
		}

        /// <summary>
        /// Sets value by reference for the given display name, and a name outside the switch leaves
        /// value as the caller passed it. Values come out boxed in their own types, except the dash
        /// styles, which leave the editor as DashStyle and reach the grid as RouteDashStyle.
        /// </summary>
        protected override void HandleDescriptorValueRequested(string propertyName, ref object value)
		{
			switch (propertyName)
			{
                case SettingsDescriptor.PathColorPropertyName:
                    value = this.Editor.PathColor;
					break;
                case SettingsDescriptor.PathStylePropertyName:
                    // The spec is typed RouteDashStyle, so the editor's DashStyle is converted
                    // here and converted back in HandleDescriptorValueChanged.
                    value = RouteDashStyleFromGdiDashStyle(this.Editor.PathStyle);
					break;
                case SettingsDescriptor.PathThicknessPropertyName:
                    value = this.Editor.PathThickness;
					break;
                case SettingsDescriptor.EgressColorPropertyName:
                    value = this.Editor.EgressColor;
					break;
                case SettingsDescriptor.EgressStylePropertyName:
                    value = RouteDashStyleFromGdiDashStyle(this.Editor.EgressStyle);
					break;
                case SettingsDescriptor.EgressThicknessPropertyName:
                    value = this.Editor.EgressThickness;
					break;
                case SettingsDescriptor.MultipleRouteBehaviorPropertyName:
                    value = this.Editor.PathDrawBehavior;
					break;
                case SettingsDescriptor.RouteOptimizationMethodPropertyName:
                    value = this.Editor.OptimizationMethod;
					break;
                case SettingsDescriptor.YouAreHereLocationPropertyName:
                    value = this.Editor.YouAreHereLocation;
					break;
                case SettingsDescriptor.YouAreHereVariableNamePropertyName:
                    value = this.Editor.YouAreHereVariableName;
					break;
                case SettingsDescriptor.XFieldNamePropertyName:
                    value = this.Editor.XFieldName;
					break;
                case SettingsDescriptor.YFieldNamePropertyName:
                    value = this.Editor.YFieldName;
					break;
                case SettingsDescriptor.FloorFieldNamePropertyName:
                    value = this.Editor.FloorFieldName;
					break;
                case SettingsDescriptor.MarkerFieldNamePropertyName:
                    value = this.Editor.MarkerFieldName;
					break;
                case SettingsDescriptor.IsMarkerFieldImagePropertyName:
                    value = this.Editor.IsMarkerFieldImage;
					break;
                case SettingsDescriptor.CanUserZoomPropertyName:
                    value = this.Editor.CanUserZoom;
					break;
                case SettingsDescriptor.ZoomControlLocationPropertyName:
                    value = this.Editor.ZoomControlLocation;
					break;
                case SettingsDescriptor.CanUserClosePropertyName:
                    value = this.Editor.CanUserClose;
					break;
                case SettingsDescriptor.CloseControlLocationPropertyName:
                    value = this.Editor.CloseControlLocation;
					break;
                case SettingsDescriptor.CoordinateSystemVariableNamePropertyName:
                    value = Editor.CoordinateSystemVariableName;
					break;
                // The editor already turns a null view model value into an item with the default
                // shape, so an object comes back here even when nothing is stored.
                case SettingsDescriptor.PathPointAppearancePropertyName:
                    value = this.Editor.PathPointAppearance;
					break;
                case SettingsDescriptor.DrawAnnotatedPathPointsOnlyPropertyName:
                    value = this.Editor.DrawAnnotatedPathPointsOnly;
					break;
                case SettingsDescriptor.YouAreHereMarkerImagePropertyName:
                    value = Editor.YouAreHereMarkerImage;
					break;
                case SettingsDescriptor.YouAreHereMarkerPropertiesPropertyName:
                    value = Editor.YouAreHereMarkerProperties;
					break;
                case SettingsDescriptor.DestinationMarkerPropertyName:
                    value = Editor.DestinationMarkerProperties;
					break;
                case SettingsDescriptor.FloorTransitionPropertyName:
                    value = this.Editor.FloorTransition;
					break;
                case SettingsDescriptor.FloorDurationPropertyName:
                    value = this.Editor.FloorDuration;
					break;
                case SettingsDescriptor.RouteAnimationPropertyName:
                    value = this.Editor.RouteAnimation;
					break;
			}
		}

        /// <summary>
        /// Both conversions are plain enum casts that keep the underlying number, so each
        /// RouteDashStyle member must carry the same number as the DashStyle member it stands for.
        /// For example, DashStyle.Dot has value 2 and becomes whichever RouteDashStyle member has
        /// value 2. A number with no named member passes through unchanged, since the cast does no
        /// range check.
        /// </summary>
        private static DashStyle GdiDashStyleFromRouteDashStyle(RouteDashStyle routeDashStyle)
        {
            return (DashStyle)routeDashStyle;
        }

        private static RouteDashStyle RouteDashStyleFromGdiDashStyle(DashStyle gdiDashStyle)
        {
            return (RouteDashStyle)gdiDashStyle;
        }

        /// <summary>
        /// Assigns an edited value through the editor property matching the display name, and names
        /// outside the switch are ignored. The casts to Color, float, bool, Point and TimeSpan are
        /// unboxing casts. They need a non-null value boxed as exactly that type: a boxed double
        /// for Path Thickness would throw InvalidCastException rather than convert.
        /// </summary>
        protected override void HandleDescriptorValueChanged(string propertyName, object value)
        {
            switch (propertyName)
            {
                case SettingsDescriptor.PathColorPropertyName:
                    this.Editor.PathColor = (System.Drawing.Color)value;
                    break;
                case SettingsDescriptor.PathStylePropertyName:
                    this.Editor.PathStyle = GdiDashStyleFromRouteDashStyle((RouteDashStyle)value);
                    break;
                case SettingsDescriptor.PathThicknessPropertyName:
                    // The spec declares Single, which is what this unboxing cast requires.
                    this.Editor.PathThickness = (float)value;
                    break;
                case SettingsDescriptor.EgressColorPropertyName:
                    this.Editor.EgressColor = (System.Drawing.Color)value;
                    break;
                case SettingsDescriptor.EgressStylePropertyName:
                    this.Editor.EgressStyle = GdiDashStyleFromRouteDashStyle((RouteDashStyle)value);
                    break;
                case SettingsDescriptor.EgressThicknessPropertyName:
                    this.Editor.EgressThickness = (float)value;
                    break;
                case SettingsDescriptor.MultipleRouteBehaviorPropertyName:
                    this.Editor.PathDrawBehavior = (MultiplePathDrawBehavior)value;
                    break;
                case SettingsDescriptor.RouteOptimizationMethodPropertyName:
                    this.Editor.OptimizationMethod = (RouteOptimizationMethod)value;
                    break;
                case SettingsDescriptor.YouAreHereLocationPropertyName:
                    this.Editor.YouAreHereLocation = (MapLocation)value;
                    break;
                case SettingsDescriptor.YouAreHereVariableNamePropertyName:
                    // A null string passes this cast and reaches the view model as null, as do the
                    // other string casts below.
                    this.Editor.YouAreHereVariableName = (String)value;
                    break;
                case SettingsDescriptor.XFieldNamePropertyName:
                    this.Editor.XFieldName = (String)value;
                    break;
                case SettingsDescriptor.YFieldNamePropertyName:
                    this.Editor.YFieldName = (String)value;
                    break;
                case SettingsDescriptor.FloorFieldNamePropertyName:
                    this.Editor.FloorFieldName = (String)value;
                    break;
                case SettingsDescriptor.MarkerFieldNamePropertyName:
                    this.Editor.MarkerFieldName = (String)value;
                    break;
                case SettingsDescriptor.IsMarkerFieldImagePropertyName:
                    this.Editor.IsMarkerFieldImage = (bool)value;
                    break;
                case SettingsDescriptor.CanUserZoomPropertyName:
                    this.Editor.CanUserZoom = (bool)value;
                    break;
                case SettingsDescriptor.ZoomControlLocationPropertyName:
                    this.Editor.ZoomControlLocation = (System.Drawing.Point)value;
                    break;
                case SettingsDescriptor.CanUserClosePropertyName:
                    this.Editor.CanUserClose = (bool)value;
                    break;
                case SettingsDescriptor.CloseControlLocationPropertyName:
                    this.Editor.CloseControlLocation = (System.Drawing.Point)value;
                    break;
                case SettingsDescriptor.CoordinateSystemVariableNamePropertyName:
                    this.Editor.CoordinateSystemVariableName = (string)value;
                    break;
                case SettingsDescriptor.PathPointAppearancePropertyName:
                    // The editor's setter calls ToPointAppearance on this item, so it needs a
                    // non-null value here.
                    this.Editor.PathPointAppearance = (PointAppearanceItem)value;
                    break;
                case SettingsDescriptor.DrawAnnotatedPathPointsOnlyPropertyName:
                    this.Editor.DrawAnnotatedPathPointsOnly = (bool)value;
                    break;
                case SettingsDescriptor.YouAreHereMarkerImagePropertyName:
                    this.Editor.YouAreHereMarkerImage = (MarkerImage)value;
                    break;
                case SettingsDescriptor.YouAreHereMarkerPropertiesPropertyName:
                    this.Editor.YouAreHereMarkerProperties = (YouAreHereMarkerProperties)value;
                    break;
                case SettingsDescriptor.DestinationMarkerPropertyName:
                    // The destination marker takes the same type as the You-Are-Here marker but
                    // lands in its own editor property.
                    this.Editor.DestinationMarkerProperties = (YouAreHereMarkerProperties)value;
                    break;
                case SettingsDescriptor.FloorTransitionPropertyName:
                    this.Editor.FloorTransition = (TransitionData)value;
                    break;
                case SettingsDescriptor.FloorDurationPropertyName:
                    // Must arrive as a boxed TimeSpan, because the spec gives no default and the
                    // cast does not convert from other types.
                    this.Editor.FloorDuration = (TimeSpan)value;
                    break;
                case SettingsDescriptor.RouteAnimationPropertyName:
                    this.Editor.RouteAnimation = (RouteAnimation)value;
                    break;
            }
        }
    }
}

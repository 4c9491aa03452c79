/*
 * Describes the wayfinding settings for a property grid: each setting is a PropertySpec giving its
 * display name, value type, category, optional default, and optional UI editor and type converter.
 * The class attribute points TypeDescriptor at a provider made for this type, so property lookups
 * on a SettingsDescriptor go through that provider rather than plain reflection over its members.
 * The constructor gathers every spec into one array that PropertySpecs hands out. SettingsMediator
 * switches on the public name constants to pull each value from SettingsEditor and to push each
 * edit back to it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using ContentManager.UI.Shared.ComponentModel;
using ContentManager.DataModel;
using ContentManager.DataModel.Wayfinding;
using static ContentManager.DataModel.FloorData;
using ContentManager.UI.Controls;
using ContentManager.UI.ViewModels;

using ZalvaTro.Download.Context;
using ZalvaTro.Wayfinding;
using MapLocation = ContentManager.DataModel.MapLocation;

namespace ContentManager.UI.Wayfinding
{
    /// <summary>
    /// This attribute is what routes a TypeDescriptor query on a SettingsDescriptor to
    /// PropertySpecCollectionTypeDescriptionProvider, with this class as its generic argument.
    /// Without it, and with no provider added elsewhere, TypeDescriptor would reflect over the
    /// class and see only its public members, such as PropertySpecs and ViewModel.
    /// </summary>
    [System.ComponentModel.TypeDescriptionProvider(typeof(PropertySpecCollectionTypeDescriptionProvider<SettingsDescriptor>))]
    class SettingsDescriptor : CustomDescriptor
    {
        /// <summary>
        /// Each spec is filed under one of these three category names, so renaming one changes the
        /// category of all its settings at once.
        /// </summary>
        private const string RouteCategoryName = "Route";
        private const string AppearanceCategoryName = "Appearance";
        private const string DataCategoryName = "Data";

        /// <summary>
        /// These display names double as lookup keys, because SettingsMediator compares the
        /// incoming property name against them in both of its switches. They must stay distinct,
        /// since duplicate case labels would not compile. They differ from SettingsEditor's own
        /// names, which have no spaces, and the mediator is where the two sets are matched up.
        /// </summary>
        public const string PathColorPropertyName = "Path Color";
        public const string PathStylePropertyName = "Path Style";
        public const string PathThicknessPropertyName = "Path Thickness";
        public const string EgressColorPropertyName = "Egress Color";
        public const string EgressStylePropertyName = "Egress Style";
        public const string EgressThicknessPropertyName = "Egress Thickness";
        public const string MultipleRouteBehaviorPropertyName = "Routes To Draw";
        public const string RouteOptimizationMethodPropertyName = "Route Optimization";
        public const string YouAreHereLocationPropertyName = "You-Are-Here Location";
        public const string YouAreHereVariableNamePropertyName = "You-Are-Here Variable Name";
        public const string FloorTransitionPropertyName = "Floor Transition";
        public const string FloorDurationPropertyName = "Floor Duration";
        public const string RouteAnimationPropertyName = "Route Animation";
        public const string XFieldNamePropertyName = "X Field Name";
        public const string YFieldNamePropertyName = "Y Field Name";
        public const string FloorFieldNamePropertyName = "Floor Field Name";
        public const string CanUserZoomPropertyName = "Show Zoom Control";
        public const string ZoomControlLocationPropertyName = "Zoom Control Location";
        public const string CanUserClosePropertyName = "Show Close Control";
        public const string CloseControlLocationPropertyName = "Close Control Location";
        public const string CoordinateSystemVariableNamePropertyName = "Coordinate System Variable Name";
        public const string PathPointAppearancePropertyName = "Path Point Appearance";
        public const string DrawAnnotatedPathPointsOnlyPropertyName = "Show Annotated Path Points Only";
        public const string YouAreHereMarkerImagePropertyName = "You-Are-Here Image";
        public const string YouAreHereMarkerPropertiesPropertyName = "You-Are-Here Properties";
        public const string DestinationMarkerPropertyName = "Destination Marker";
        public const string MarkerFieldNamePropertyName = "Marker Field Name";
        public const string IsMarkerFieldImagePropertyName = "Is Marker Image";

        /// <summary>
        /// Each spec passes name, value type and category by position, then passes description
        /// (null wherever it is given) and default by name. The colour specs add CustomColorEditor
        /// and CustomColorConverter. Path and egress share a thickness of 6.0f but differ in colour
        /// (Lime vs Yellow) and dash style (Dash vs Dot).
        /// </summary>
        private readonly PropertySpec _pathColorSpec = new PropertySpec(PathColorPropertyName, typeof(Color), AppearanceCategoryName, description: null, defaultValue: Color.Lime, editorType: typeof(CustomColorEditor), converterType: typeof(CustomColorConverter));
        private readonly PropertySpec _pathStyleSpec = new PropertySpec(PathStylePropertyName, typeof(RouteDashStyle), AppearanceCategoryName, description: null, defaultValue: RouteDashStyle.Dash);
        /// <summary>
        /// Typed Single so that the mediator's unboxing cast to float matches what the grid holds.
        /// </summary>
        private readonly PropertySpec _pathThicknessSpec = new PropertySpec(PathThicknessPropertyName, typeof(Single), AppearanceCategoryName, description: null, defaultValue: 6.0f);
        private readonly PropertySpec _egressColorSpec = new PropertySpec(EgressColorPropertyName, typeof(Color), AppearanceCategoryName, description: null, defaultValue: Color.Yellow, editorType: typeof(CustomColorEditor), converterType: typeof(CustomColorConverter));
        private readonly PropertySpec _egressStyleSpec = new PropertySpec(EgressStylePropertyName, typeof(RouteDashStyle), AppearanceCategoryName, description: null, defaultValue: RouteDashStyle.Dot);
        private readonly PropertySpec _egressThicknessSpec = new PropertySpec(EgressThicknessPropertyName, typeof(Single), AppearanceCategoryName, description: null, defaultValue: 6.0f);
        /// <summary>
        /// default(...) of an enum is its value 0, so these two settings start at whichever member
        /// has underlying value 0. Each gets its own converter and no editor type.
        /// </summary>
        private readonly PropertySpec _multipleRouteBehaviorSpec = new PropertySpec(MultipleRouteBehaviorPropertyName, typeof(MultiplePathDrawBehavior), RouteCategoryName, description: null, defaultValue: default(MultiplePathDrawBehavior), editorType: null, converterType: typeof(MultiplePathDrawBehaviorConverter));
        private readonly PropertySpec _routeOptimizationMethodSpec = new PropertySpec(RouteOptimizationMethodPropertyName, typeof(RouteOptimizationMethod), RouteCategoryName, description: null, defaultValue: default(RouteOptimizationMethod), editorType: null, converterType: typeof(RouteOptimizationMethodConverter));
        /// <summary>
        /// Defaults to null and is converted to and from text by MapLocationConverter. The type is
        /// the data model's MapLocation through the alias above.
        /// </summary>
        private readonly PropertySpec _youAreHereLocationSpec = new PropertySpec(YouAreHereLocationPropertyName, typeof(MapLocation), RouteCategoryName, description: null, defaultValue: null, editorType: null, converterType: typeof(MapLocationConverter));
        private readonly PropertySpec _youAreHereVariableNameSpec = new PropertySpec(YouAreHereVariableNamePropertyName, typeof(String), RouteCategoryName);
        private readonly PropertySpec _floorTransitionSpec = new PropertySpec(FloorTransitionPropertyName, typeof(TransitionData), RouteCategoryName, description: null, defaultValue: null, editorType: typeof(TransitionDataEditor), converterType: typeof(TransitionDataConverter));
        /// <summary>
        /// Only name, type and category are given here, so no default is supplied for the duration.
        /// </summary>
        private readonly PropertySpec _floorDurationSpec = new PropertySpec(FloorDurationPropertyName, typeof(TimeSpan), RouteCategoryName);
        private readonly PropertySpec _routeAnimationSpec = new PropertySpec(RouteAnimationPropertyName, typeof(RouteAnimation), RouteCategoryName, description: null, defaultValue: null, editorType: typeof(RouteAnimationEditor), converterType: typeof(RouteAnimationConverter));

        /// <summary>
        /// The three field-name settings sit under Data, together with the coordinate system
        /// variable name below. The marker field name goes under Appearance instead.
        /// </summary>
        private readonly PropertySpec _xFieldNamePropertyName = new PropertySpec(XFieldNamePropertyName, typeof(String), DataCategoryName);
        private readonly PropertySpec _yFieldNamePropertyName = new PropertySpec(YFieldNamePropertyName, typeof(String), DataCategoryName);
        private readonly PropertySpec _floorFieldNamePropertyName = new PropertySpec(FloorFieldNamePropertyName, typeof(String), DataCategoryName);
        
        private readonly PropertySpec _canUserZoomSpec = new PropertySpec(CanUserZoomPropertyName, typeof(bool), AppearanceCategoryName, description: null, defaultValue: true);
        /// <summary>
        /// The zoom control is shown by default at (4, 4). The close control below is hidden by
        /// default, with location (-4, 4).
        /// </summary>
        private readonly PropertySpec _zoomControlLocationSpec = new PropertySpec(ZoomControlLocationPropertyName, typeof(Point), AppearanceCategoryName, description: null, defaultValue: new Point(4, 4));

        private readonly PropertySpec _canUserCloseSpec = new PropertySpec(CanUserClosePropertyName, typeof(bool), AppearanceCategoryName, description: null, defaultValue: false);
        private readonly PropertySpec _closeControlLocationSpec = new PropertySpec(CloseControlLocationPropertyName, typeof(Point), AppearanceCategoryName, description: null, defaultValue: new Point(-4, 4));

        private readonly PropertySpec _coordinateSystemVariableNameSpec = new PropertySpec(CoordinateSystemVariableNamePropertyName, typeof(string), DataCategoryName);

        /// <summary>
        /// PointAppearanceItem is the type SettingsEditor.PathPointAppearance returns and accepts.
        /// That property converts it to and from the view model's PointAppearance itself.
        /// </summary>
        private readonly PropertySpec _pathPointAppearanceSpec = new PropertySpec(PathPointAppearancePropertyName, typeof(PointAppearanceItem), AppearanceCategoryName, description: null, defaultValue: new PointAppearanceItem());
        private readonly PropertySpec _drawAnnotatedPathPointsOnlySpec = new PropertySpec(DrawAnnotatedPathPointsOnlyPropertyName, typeof(bool), AppearanceCategoryName, description: null, defaultValue: true);

        /// <summary>
        /// The You-Are-Here image and both marker property sets have custom editors and converters.
        /// The destination marker reuses the YouAreHereMarkerProperties type and its editor and
        /// converter.
        /// </summary>
        private readonly PropertySpec _youAreHereMarkerImageSpec = new PropertySpec(YouAreHereMarkerImagePropertyName, typeof(MarkerImage), AppearanceCategoryName, description: null, defaultValue: null, editorType: typeof(MarkerImageEditor), converterType: typeof(MarkerImageConverter));
        private readonly PropertySpec _youAreHereMarkerPropertiesSpec = new PropertySpec(YouAreHereMarkerPropertiesPropertyName, typeof(YouAreHereMarkerProperties), AppearanceCategoryName, description: null, defaultValue: null, editorType: typeof(MarkerPropertiesEditor), converterType: typeof(MarkerPropertiesConverter));
        private readonly PropertySpec _destinationMarkerSpec = new PropertySpec(DestinationMarkerPropertyName, typeof(YouAreHereMarkerProperties), AppearanceCategoryName, description: null, defaultValue: null, editorType: typeof(MarkerPropertiesEditor), converterType: typeof(MarkerPropertiesConverter));
        private readonly PropertySpec _markerFieldNamePropertyName = new PropertySpec(MarkerFieldNamePropertyName, typeof(String), AppearanceCategoryName);
        private readonly PropertySpec _isMarkerFieldImagePropertyName = new PropertySpec(IsMarkerFieldImagePropertyName, typeof(bool), AppearanceCategoryName, description: null, defaultValue: false);

        /// <summary>
        /// Built once in the constructor and never changed afterward. Its order is the order in
        /// which PropertySpecs yields the specs.
        /// </summary>
        private readonly PropertySpec[] _specs;

        /// <summary>
        /// Returns the array itself rather than a copy. It is typed as IEnumerable, so callers need
        /// a cast to index into it or write to it.
        /// </summary>
        public override IEnumerable<PropertySpec> PropertySpecs
        {
            get { return _specs; }
        }

        /// <summary>
        /// Field initializers run before this body, and before the base constructor call, so every
        /// spec field is already set when the array is built. The player context only goes to the
        /// CustomDescriptor base.
        /// </summary>
        public SettingsDescriptor(IPlayerContext context) : base(context)
        {
            // A spec declared above but left out of this list is not exposed through
            // PropertySpecs. The list holds each of the 28 specs exactly once.
            this._specs = new PropertySpec[]
            {
                this._pathColorSpec,
                this._pathStyleSpec,
                this._pathThicknessSpec,
                this._egressColorSpec,
                this._egressStyleSpec,
                this._egressThicknessSpec,
                this._multipleRouteBehaviorSpec,
                this._routeOptimizationMethodSpec,
                this._youAreHereLocationSpec,
                this._youAreHereVariableNameSpec,
                this._floorTransitionSpec,
                this._floorDurationSpec,
                this._routeAnimationSpec,
                this._xFieldNamePropertyName,
                this._yFieldNamePropertyName,
                this._floorFieldNamePropertyName,
                this._canUserZoomSpec,
                this._zoomControlLocationSpec,
                this._canUserCloseSpec,
                this._closeControlLocationSpec,
                this._coordinateSystemVariableNameSpec,
                this._pathPointAppearanceSpec,
                this._drawAnnotatedPathPointsOnlySpec,
                this._youAreHereMarkerImageSpec,
                this._youAreHereMarkerPropertiesSpec,
                this._destinationMarkerSpec,
                this._markerFieldNamePropertyName,
                this._isMarkerFieldImagePropertyName
            };
        }

        /// <summary>
        /// SettingsEditor assigns this in an object initializer right after construction, so it is
        /// still null while the constructor runs.
        /// </summary>
        public WayfindingDialogViewModel ViewModel { get; set; }
    }
}

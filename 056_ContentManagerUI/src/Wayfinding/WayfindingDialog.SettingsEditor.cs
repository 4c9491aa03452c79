// The wayfinding editor works on the data model's map locations, paths and assets (009 holds others of the same names).
using MapLocation = ContentManager.DataModel.MapLocation;
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;

using ContentManager.UI.Shared;
using ContentManager.DataModel;
using ContentManager.DataModel.Wayfinding;
using static ContentManager.DataModel.FloorData;
using ContentManager.UI.ViewModels;

using ZalvaTro.Wayfinding;

namespace ContentManager.UI.Wayfinding
{
    /// <summary>
    /// Feature editor for the wayfinding settings. It exposes each setting as a property that reads
    /// or writes WayfindingDialogViewModel, and it owns the SettingsMediator that shows those
    /// settings in a PropertyGrid. View model change notifications are matched against this class's
    /// names, not the descriptor's display names. Adding a setting takes a constant and a property
    /// here, a constant, spec and array entry in SettingsDescriptor, and a case in each of the
    /// mediator's two switches.
    /// </summary>
    class SettingsEditor : FeatureEditor
    {
        /// <summary>
        /// Readonly, so the link between descriptor, editor and grid made in the constructor is
        /// never replaced.
        /// </summary>
        private readonly SettingsMediator _settingsMediator;

        /// <summary>
        /// These strings are matched against the names the view model reports and then raised again
        /// unchanged. Each must equal the view model's name for its setting, which for the
        /// properties below is also the editor property's own name.
        /// </summary>
        public const string PathColorPropertyName = "PathColor";
        public const string PathStylePropertyName = "PathStyle";
        public const string PathThicknessPropertyName = "PathThickness";
        public const string EgressColorPropertyName = "EgressColor";
        public const string EgressStylePropertyName = "EgressStyle";
        public const string EgressThicknessPropertyName = "EgressThickness";
        public const string PathDrawBehaviorPropertyName = "PathDrawBehavior";
        public const string OptimizationMethodPropertyName = "OptimizationMethod";
        public const string YouAreHereLocationPropertyName = "YouAreHereLocation";
        public const string YouAreHereVariableNamePropertyName = "YouAreHereVariableName";
        public const string XFieldNamePropertyName = "XFieldName";
        public const string YFieldNamePropertyName = "YFieldName";
        public const string FloorFieldNamePropertyName = "FloorFieldName";
        public const string MarkerFieldNamePropertyName = "MarkerFieldName";
        public const string IsMarkerFieldImagePropertyName = "IsMarkerFieldImage";
        public const string CanUserZoomPropertyName = "CanUserZoom";
        public const string ZoomControlLocationPropertyName = "ZoomControlLocation";
        public const string CanUserClosePropertyName = "CanUserClose";
        public const string CloseControlLocationPropertyName = "CloseControlLocation";
        public const string CoordinateSystemVariableNamePropertyName = "CoordinateSystemVariableName";
        public const string PathPointAppearancePropertyName = "PathPointAppearance";
        public const string DrawAnnotatedPathPointsOnlyPropertyName = "DrawAnnotatedPathPointsOnly";
        public const string YouAreHereMarkerImagePropertyName = "YouAreHereMarkerImage";
        public const string YouAreHereMarkerPropertiesPropertyName = "YouAreHereMarkerProperties";
        public const string DestinationMarkerPropertiesPropertyName = "DestinationMarkerProperties";
        public const string FloorTransitionPropertyName = "FloorTransition";
        public const string FloorDurationPropertyName = "FloorDuration";
        public const string RouteAnimationPropertyName = "RouteAnimation";

        /// <summary>
        /// The base constructor runs first, so DialogViewModel from FeatureEditor is already
        /// available for both the descriptor's context and its ViewModel.
        /// </summary>
        public SettingsEditor(PropertyGrid propertyGrid, LocationManager locationManager, PathManager pathManager, AreaManager areaManager, WayfindingDialogViewModel dialogViewModel, FloorPlanViewer floorPlanViewer)
            : base(locationManager, pathManager, areaManager, dialogViewModel, floorPlanViewer)
        {
            // The descriptor receives the view model's Context for its CustomDescriptor base and a
            // direct reference to the view model itself.
            SettingsDescriptor descriptor = new SettingsDescriptor(this.DialogViewModel.Context) { ViewModel = this.DialogViewModel };
            // This editor is handed over as the object whose properties the mediator reads and
            // writes. The mediator must exist before the grid can be filled.
            this._settingsMediator = new SettingsMediator(descriptor, this, propertyGrid);
            // Runs last, once the mediator is stored in its field.
            this._settingsMediator.SelectDescriptorIntoGrid();
        }

        /// <summary>
        /// Always returns the hand cursor; no state is consulted.
        /// </summary>
        public override Cursor Cursor
        {
            get
            {
                return Cursors.Hand;

            }
        }

        /// <summary>
        /// Runs the base handling first, then forwards each name in the switch as the editor's own
        /// property change under the same string. For example, if the view model reports
        /// "PathThickness", that matches PathThicknessPropertyName, so the editor raises
        /// "PathThickness". A name that matches no case gets only the base handling.
        /// </summary>
        protected override void HandleDialogViewModelPropertyChanged(string propertyName)
        {
            // Calling the base first means FeatureEditor has dealt with the change before
            // subscribers to the editor hear of it.
            base.HandleDialogViewModelPropertyChanged(propertyName);
            
            switch (propertyName)
            {
                case PathColorPropertyName:
                    this.RaisePropertyChanged(PathColorPropertyName);
                    break;
                case PathStylePropertyName:
                    this.RaisePropertyChanged(PathStylePropertyName);
                    break;
                case PathThicknessPropertyName:
                    this.RaisePropertyChanged(PathThicknessPropertyName);
                    break;
                case EgressColorPropertyName:
                    this.RaisePropertyChanged(EgressColorPropertyName);
                    break;
                case EgressStylePropertyName:
                    this.RaisePropertyChanged(EgressStylePropertyName);
                    break;
                case EgressThicknessPropertyName:
                    this.RaisePropertyChanged(EgressThicknessPropertyName);
                    break;
                case OptimizationMethodPropertyName:
                    this.RaisePropertyChanged(OptimizationMethodPropertyName);
                    break;
                case YouAreHereLocationPropertyName:
                    this.RaisePropertyChanged(YouAreHereLocationPropertyName);
                    break;
                case YouAreHereVariableNamePropertyName:
                    this.RaisePropertyChanged(YouAreHereVariableNamePropertyName);
                    break;
                case XFieldNamePropertyName:
                    this.RaisePropertyChanged(XFieldNamePropertyName);
                    break;
                case YFieldNamePropertyName:
                    this.RaisePropertyChanged(YFieldNamePropertyName);
                    break;
                case FloorFieldNamePropertyName:
                    this.RaisePropertyChanged(FloorFieldNamePropertyName);
                    break;
                case MarkerFieldNamePropertyName:
                    this.RaisePropertyChanged(MarkerFieldNamePropertyName);
                    break;
                case IsMarkerFieldImagePropertyName:
                    this.RaisePropertyChanged(IsMarkerFieldImagePropertyName);
                    break;
                case CanUserZoomPropertyName:
                    this.RaisePropertyChanged(CanUserZoomPropertyName);
                    break;
                case ZoomControlLocationPropertyName:
                    this.RaisePropertyChanged(ZoomControlLocationPropertyName);
                    break;
                case CanUserClosePropertyName:
                    this.RaisePropertyChanged(CanUserClosePropertyName);
                    break;
                case CloseControlLocationPropertyName:
                    this.RaisePropertyChanged(CloseControlLocationPropertyName);
                    break;
                case CoordinateSystemVariableNamePropertyName:
                    this.RaisePropertyChanged(CoordinateSystemVariableNamePropertyName);
                    break;
                case PathPointAppearancePropertyName:
                    this.RaisePropertyChanged(PathPointAppearancePropertyName);
                    break;
                case DrawAnnotatedPathPointsOnlyPropertyName:
                    this.RaisePropertyChanged(DrawAnnotatedPathPointsOnlyPropertyName);
                    break;
                case YouAreHereMarkerImagePropertyName:
                    this.RaisePropertyChanged(YouAreHereMarkerImagePropertyName);
                    break;
                case YouAreHereMarkerPropertiesPropertyName:
                    this.RaisePropertyChanged(YouAreHereMarkerPropertiesPropertyName);
                    break;
                case DestinationMarkerPropertiesPropertyName:
                    this.RaisePropertyChanged(DestinationMarkerPropertiesPropertyName);
                    break;
                case FloorTransitionPropertyName:
                    this.RaisePropertyChanged(FloorTransitionPropertyName);
                    break;
                case FloorDurationPropertyName:
                    this.RaisePropertyChanged(FloorDurationPropertyName);
                    break;
                case RouteAnimationPropertyName:
                    this.RaisePropertyChanged(RouteAnimationPropertyName);
                    break;
            }
        }

        /// <summary>
        /// From here on, every property except PathPointAppearance forwards straight to the view
        /// model property of the same name, with no check or conversion. A change reaches the
        /// editor's own notifications only through HandleDialogViewModelPropertyChanged.
        /// </summary>
        public System.Drawing.Color PathColor
        {
            get { return this.DialogViewModel.PathColor; }
            set { this.DialogViewModel.PathColor = value; }
        }


        /// <summary>
        /// Held as the GDI+ DashStyle that the view model stores. The grid works in RouteDashStyle,
        /// and SettingsMediator converts between the two by numeric cast.
        /// </summary>
        public DashStyle PathStyle
        {
            get { return this.DialogViewModel.PathStyle; }
            set { this.DialogViewModel.PathStyle = value; }
        }


        /// <summary>
        /// No range check happens here, so whatever float the grid hands over, 0 or negative
        /// included, reaches the view model as is.
        /// </summary>
        public float PathThickness
        {
            get { return this.DialogViewModel.PathThickness; }
            set { this.DialogViewModel.PathThickness = value; }
        }


        public System.Drawing.Color EgressColor
        {
            get { return this.DialogViewModel.EgressColor; }
            set { this.DialogViewModel.EgressColor = value; }
        }

        public DashStyle EgressStyle
        {
            get { return this.DialogViewModel.EgressStyle; }
            set { this.DialogViewModel.EgressStyle = value; }
        }

        public float EgressThickness
        {
            get { return this.DialogViewModel.EgressThickness; }
            set { this.DialogViewModel.EgressThickness = value; }
        }

        /// <summary>
        /// PathDrawBehavior shows in the grid under the display name "Routes To Draw".
        /// </summary>
        public MultiplePathDrawBehavior PathDrawBehavior
        {
            get { return this.DialogViewModel.PathDrawBehavior; }
            set { this.DialogViewModel.PathDrawBehavior = value; }
        }
            
        public RouteOptimizationMethod OptimizationMethod
        {
            get { return this.DialogViewModel.OptimizationMethod; }
            set { this.DialogViewModel.OptimizationMethod = value; }
        }

        /// <summary>
        /// The data model's MapLocation, through the alias above, which is the same type the
        /// descriptor spec and the mediator's cast use.
        /// </summary>
        public MapLocation YouAreHereLocation
        {
            get { return this.DialogViewModel.YouAreHereLocation; }
            set { this.DialogViewModel.YouAreHereLocation = value; }
        }

        public string YouAreHereVariableName
        {
            get { return this.DialogViewModel.YouAreHereVariableName; }
            set { this.DialogViewModel.YouAreHereVariableName = value; }
        }

        public string XFieldName
        {
            get { return this.DialogViewModel.XFieldName; }
            set { this.DialogViewModel.XFieldName = value; }
        }

        public string YFieldName
        {
            get { return this.DialogViewModel.YFieldName; }
            set { this.DialogViewModel.YFieldName = value; }
        }

        public string FloorFieldName
        {
            get { return this.DialogViewModel.FloorFieldName; }
            set { this.DialogViewModel.FloorFieldName = value; }
        }

        public string MarkerFieldName
        {
            get { return this.DialogViewModel.MarkerFieldName; }
            set { this.DialogViewModel.MarkerFieldName = value; }
        }

        public bool IsMarkerFieldImage
        {
            get { return this.DialogViewModel.IsMarkerFieldImage; }
            set { this.DialogViewModel.IsMarkerFieldImage = value; }
        }

        public bool CanUserZoom
        {
            get { return this.DialogViewModel.CanUserZoom; }
            set { this.DialogViewModel.CanUserZoom = value; }
        }

        public Point ZoomControlLocation
        {
            get { return this.DialogViewModel.ZoomControlLocation; }
            set { this.DialogViewModel.ZoomControlLocation = value; }
        }

        public bool CanUserClose
        {
            get { return this.DialogViewModel.CanUserClose; }
            set { this.DialogViewModel.CanUserClose = value; }
        }

        public Point CloseControlLocation
        {
            get { return this.DialogViewModel.CloseControlLocation; }
            set { this.DialogViewModel.CloseControlLocation = value; }
        }

        public string CoordinateSystemVariableName
        {
            get { return this.DialogViewModel.CoordinateSystemVariableName; }
            set { this.DialogViewModel.CoordinateSystemVariableName = value; }
        }

        /// <summary>
        /// Translates between two forms of "no appearance". The view model's PointAppearance uses
        /// null for it, and the grid's PointAppearanceItem uses a Shape of default(MarkerShape).
        /// </summary>
        public PointAppearanceItem PathPointAppearance
        {
            get
            {
                // When the view model holds null, this returns a fresh item with the default
                // shape, so the grid still gets an object. Otherwise the stored data is converted
                // with FromPointAppearance.
                PointAppearance appearanceData = this.DialogViewModel.PathPointAppearance;
                return (appearanceData == null ?
                            new PointAppearanceItem() { Shape = default(MarkerShape) } :
                            PointAppearanceItem.FromPointAppearance(appearanceData));
            }

            set
            {
                // value must not be null, because ToPointAppearance is called on it straight away.
                PointAppearance appearanceData = value.ToPointAppearance();
                // Any item whose Shape is still default(MarkerShape) is stored as null, whatever
                // its other fields hold. So a null setting read through the getter and written
                // back stays null instead of becoming an empty appearance.
                this.DialogViewModel.PathPointAppearance = (appearanceData.Shape == default(MarkerShape) ? null : appearanceData);
            }
        }

        public bool DrawAnnotatedPathPointsOnly
        {
            get { return this.DialogViewModel.DrawAnnotatedPathPointsOnly; }
            set { this.DialogViewModel.DrawAnnotatedPathPointsOnly = value; }
        }

        public MarkerImage YouAreHereMarkerImage
        {
            get { return this.DialogViewModel.YouAreHereMarkerImage; }
            set { this.DialogViewModel.YouAreHereMarkerImage = value; }
        }

        public YouAreHereMarkerProperties YouAreHereMarkerProperties
        {
            get { return this.DialogViewModel.YouAreHereMarkerProperties; }
            set { this.DialogViewModel.YouAreHereMarkerProperties = value; }
        }

        /// <summary>
        /// Uses the same YouAreHereMarkerProperties type as the You-Are-Here marker but is a
        /// separate view model property.
        /// </summary>
        public YouAreHereMarkerProperties DestinationMarkerProperties
        {
            get { return this.DialogViewModel.DestinationMarkerProperties; }
            set { this.DialogViewModel.DestinationMarkerProperties = value; }
        }

        /// <summary>
        /// FloorTransition, FloorDuration and RouteAnimation are forwarded unchanged. The grid
        /// edits the first and last with the editors declared on their descriptor specs.
        /// </summary>
        public TransitionData FloorTransition
        {
            get { return this.DialogViewModel.FloorTransition; }
            set { this.DialogViewModel.FloorTransition = value; }
        }

        /// <summary>
        /// TimeSpan is a value type, so this setter never receives null; the mediator unboxes the
        /// grid's value before calling it.
        /// </summary>
        public TimeSpan FloorDuration
        {
            get { return this.DialogViewModel.FloorDuration; }
            set { this.DialogViewModel.FloorDuration = value; }
        }

        public RouteAnimation RouteAnimation
        {
            get { return this.DialogViewModel.RouteAnimation; }
            set { this.DialogViewModel.RouteAnimation = value; }
        }
    }
}

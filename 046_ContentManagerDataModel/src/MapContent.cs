/*
 * Holds the editable, XML-serializable settings of a map content item: floor plans, a you-are-here
 * location and marker, destination marker fields, path and egress drawing styles, interactive
 * controls and viewer bounds. Most property setters route through the inherited ProcessChange,
 * ProcessListChange or ProcessAssociationChange. Several Serializable* properties convert enums,
 * lists and rectangles to XML-friendly forms, and some of them write fields directly. Assign
 * copies every setting from another MapContent and deep-clones reference members when Cloning is
 * set. Urls and DependentPersistentItems expose the nested URLs and child objects to the base
 * class.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Linq;
using System.Resources;
using System.Text;
using System.Xml.Serialization;
using ContentManager.DataModel.Wayfinding;
using ContentManager.Util;
using ZalvaTro.Base;
using ZalvaTro.Wayfinding;
using PointP = ZalvaTro.Base.PointP;
using SizeP = ZalvaTro.Base.SizeP;

namespace ContentManager.DataModel;

#region Map

/// <summary>
/// Map content whose state lives in private fields behind virtual properties; nested objects such
/// as FloorData, the marker properties and the URLs are shared or cloned through Assign and listed
/// in DependentPersistentItems.
/// </summary>
[SuppressMessage ("Design", "CA1001: Types that own disposable fields should be disposable", Justification = "Calls subclasses to dispose")]
public class MapContent : InteractiveContent, IAssociatedContentProvider, IDimensional
{
    #region Fields

    bool _animateMarkers;
    bool _canUserClose;
    bool _canUserZoom;
    string _floorFieldName;
    PaddingI _floorPlanPadding;
    Color _interactiveControlBackColor;
    bool _isInteractive;
    MapLocation _youAreHereLocation;
    /// <summary>
    /// Readonly, so the list instance created in the constructor is kept for the object's lifetime
    /// and FloorUrls assignments hand it to ProcessListChange together with the new items.
    /// </summary>
    readonly IList<DynamicUrl> _floorUrls;
    /// <summary>
    /// Readonly for the same reason as _floorUrls; Converters assignments pass this list and the
    /// new items to ProcessListChange.
    /// </summary>
    readonly IList<TextConverter> _converters;
    string _markerFieldName;
    /// <summary>
    /// Fallback text format, built once in the constructor, that FindMarkerTextFormat returns when
    /// MarkerProperties supplies none.
    /// </summary>
    readonly TextFormat _markerTextFormat;
    YouAreHereMarkerProperties _markerProperties;
    string _xFieldName;
    string _yFieldName;
    YouAreHereMarkerProperties _youAreHereProperties;
    string _youAreHereVariableName;
    Point _zoomControlLocation;
    Point _closeControlLocation;
    FloorData _floorData;
    TransitionData _inTransition;
    RouteAnimation _routeAnimation;
    /// <summary>
    /// Path color kept as text produced by Forms.ColorToText; PathColor converts to and from Color
    /// on every access.
    /// </summary>
    string _pathColorHtml;
    float _pathThickness;
    LineDashStyle _pathStyle;
    string _egressColorHtml;
    float _egressThickness;
    LineDashStyle _egressStyle;
    /// <summary>
    /// Inter-floor duration kept as raw ticks so it serializes as a plain long; InterFloorDuration
    /// wraps it as a TimeSpan.
    /// </summary>
    long _interFloorDurationTicks;
    string _scaleSystemVariableName;
    RouteOptimizationMethod _optimizationMethod;
    bool _useCustomViewerBounds;
    Rectangle _customViewerBounds;
    DynamicUrl _busyBackgroundUrl;
    DynamicUrl _floorPlanBackgroundUrl;
    PointAppearance _pathPointAppearance;
    bool _drawAnnotatedPathPointsOnly;
    MarkerImage _youAreHereMarkerImage;

    #endregion

    #region Public

    /// <summary>
    /// Sets the defaults: interactive with zoom but no close control, a lime dashed path and a
    /// yellow dotted egress line, both 6 thick, a 5 second inter-floor duration, and background
    /// URLs deployed with CopySource.
    /// </summary>
    public MapContent ()

    {
        // Default values
        _animateMarkers = true;
        _canUserZoom = true;
        _floorPlanPadding = PaddingI.Empty;
        _interactiveControlBackColor = Color.White;
        _isInteractive = true;
        _floorUrls = new List<DynamicUrl> ();
        _converters = new List<TextConverter> ();
        _markerTextFormat = new TextFormat ("Arial", 12f, ZalvaTro.Base.FontStyle.Bold, Color.White, ZalvaTro.Base.ContentAlignment.MiddleCenter);
        _zoomControlLocation = new Point (4, 4);
        // Same offset as the zoom control but with a negative X value.
        _closeControlLocation = new Point (-4, 4);
        _floorData = new FloorData ();
        _pathColorHtml = Forms.ColorToText (Color.Lime);
        _pathThickness = 6;
        _pathStyle = LineDashStyle.Dash;
        _egressColorHtml = Forms.ColorToText (Color.Yellow);
        _egressThickness = 6;
        _egressStyle = LineDashStyle.Dot;
        // Five seconds is 50,000,000 ticks, since one tick is 100 nanoseconds.
        _interFloorDurationTicks = TimeSpan.FromSeconds (5).Ticks;
        _customViewerBounds = Rectangle.Empty;
        _busyBackgroundUrl = new DynamicUrl (DeploymentBehavior.CopySource);
        _floorPlanBackgroundUrl = new DynamicUrl (DeploymentBehavior.CopySource);
        // Attaches a green circle frame with a black border to the default marker format, so
        // markers drawn without MarkerProperties get white bold 12pt Arial text centred in that
        // circle.
        _drawAnnotatedPathPointsOnly = true;
        var textFrame = new CircleLabelFrame ();
        textFrame.BackColor = Color.Green;
        textFrame.BorderColor = Color.Black;
        _markerTextFormat.Frame = textFrame;
    }

    /// <summary>
    /// Remaps the associated event list id through idMapping, keyed by old id with the new id as
    /// value. For a mapping {A → B} and a current id of A, the id becomes B. If the current id is
    /// null or not a GUID, or is absent from the mapping, nothing changes.
    /// </summary>
    public virtual void UpdateReferences (IDictionary<Guid, Guid> idMapping)
    {
        if (Guid.TryParse (AssociatedEventListUniqueId, out Guid contentCvUid) && idMapping.TryGetValue (contentCvUid, out Guid updatedUid))
        {
            AssociatedEventListUniqueId = updatedUid.ToString ();
        }
    }

    #endregion

    #region Properties

    [XmlIgnore]
    public override TimeSpan DefaultDuration
    {
        // A map shows for ten minutes by default.
        get { return TimeSpan.FromMinutes (10); }
    }

    /// <summary>
    /// Forwards to the base unchanged; the override exists to attach XmlIgnore, so this value is
    /// left out of the XML form.
    /// </summary>
    [XmlIgnore]
    public override DynamicUrl DynamicUrl
    {
        set { base.DynamicUrl = value; }
        get { return base.DynamicUrl; }
    }

    /// <summary>
    /// Forwards to the base unchanged; the override only adds XmlIgnore.
    /// </summary>
    [XmlIgnore]
    public override TimeSpan IdleTimerDuration
    {
        set { base.IdleTimerDuration = value; }
        get { return base.IdleTimerDuration; }
    }

    [ExternalProperty ("property_wayfindingYouAreHereLocation",
            ExternalPropertyAttribute.TabType.General, at: 100, category: "youAreHere")]
    public virtual MapLocation YouAreHereLocation
    {
        get { return _youAreHereLocation; }
        // Nested objects such as the location pass BaseLevel.Changed to ProcessChange, which the
        // scalar and string setters do not.
        set { ProcessChange (ref _youAreHereLocation, value, "You Are Here location", BaseLevel.Changed); }
    }

    [ExternalProperty ("property_youAreHereVariable",
            ExternalPropertyAttribute.TabType.General, at: 110, category: "youAreHere")]
    public virtual string YouAreHereVariableName
    {
        get { return _youAreHereVariableName; }
        set { ProcessChange (ref _youAreHereVariableName, value, "You Are Here variable"); }
    }

    [ExternalProperty ("property_busyImageLocation")]
    public virtual DynamicUrl BusyBackgroundUrl
    {
        get { return _busyBackgroundUrl; }
        set { ProcessChange (ref _busyBackgroundUrl, value, "Busy background", BaseLevel.Changed); }
    }

    /// <summary>
    /// Runtime view of the floor plan URLs; XmlIgnore keeps it out of XML, and
    /// SerializableFloorUrls carries the same data under the element name FloorUrls.
    /// </summary>
    [XmlIgnore]
    [ExternalProperty ("property_floorPlanLocations",
            ExternalPropertyAttribute.TabType.General, isCollectionEditor: true)]
    public virtual System.Collections.Generic.IEnumerable<DynamicUrl> FloorUrls
    {
        get { return _floorUrls; }
        set
        {
            // Null is turned into an empty list, so assigning null clears the floor plans instead
            // of storing null.
            var newValue = value ?? new List<DynamicUrl> ();
            ProcessListChange (_floorUrls, newValue, "Floor plans");
        }
    }

    /// <summary>
    /// XML bridge for FloorUrls. The getter returns a new array, so changes to the array don't
    /// reach the list. The setter copies the array into a new list and assigns it through
    /// FloorUrls, so change tracking still runs. A null array makes the List constructor throw
    /// ArgumentNullException.
    /// </summary>
    [XmlArray ("FloorUrls")]
    public virtual DynamicUrl[] SerializableFloorUrls
    {
        get { return new List<DynamicUrl> (FloorUrls).ToArray (); }
        set { FloorUrls = new List<DynamicUrl> (value); }
    }

    [XmlIgnore]
    public virtual IEnumerable<TextConverter> Converters
    {
        get { return _converters; }
        set
        {
            // Null becomes an empty list, which clears the converters.
            var list = value ?? new List<TextConverter> ();
            ProcessListChange (_converters, list, "Map converters");
        }
    }

    /// <summary>
    /// XML bridge for Converters, built the same way as SerializableFloorUrls.
    /// </summary>
    [XmlArray ("Converters")]
    public virtual TextConverter[] SerializableConverters
    {
        get { return new List<TextConverter> (Converters).ToArray (); }
        set { Converters = new List<TextConverter> (value); }
    }

    public virtual YouAreHereMarkerProperties YouAreHereProperties
    {
        get { return _youAreHereProperties; }
        set { ProcessChange (ref _youAreHereProperties, value, "You Are Here properties", BaseLevel.Changed); }
    }

    public virtual YouAreHereMarkerProperties MarkerProperties
    {
        get { return _markerProperties; }
        set { ProcessChange (ref _markerProperties, value, "Destination marker properties", BaseLevel.Changed); }
    }

    [ExternalProperty ("property_animateMarkers")]
    public virtual bool AnimateMarkers
    {
        get { return _animateMarkers; }
        set { ProcessChange (ref _animateMarkers, value, "Animate markers"); }
    }

    /// <summary>
    /// Stored in the base Contents dictionary under the key "Event List" rather than in a field of
    /// this class.
    /// </summary>
    [ExternalProperty ("property_associatedContent")]
    public virtual string? AssociatedEventListUniqueId
    {
        get
        {
            // If the key is missing, TryGetValue leaves the out value as Guid.Empty, which the
            // next check reports as null.
            Contents.TryGetValue ("Event List", out Guid eventUniqueID);

            if (Guid.Empty == eventUniqueID)
            {
                return null;
            }
            else
            {
                return eventUniqueID.ToString ();
            }
        }
        set
        {
            // The empty GUID's text is normalized to null, so it and null mean "no association".
            // Comparing against the current getter value skips SetContent when nothing changes;
            // for example, setting null while no list is associated does nothing.
            var newId = value == Guid.Empty.ToString () ? null : value;
            if (newId != this.AssociatedEventListUniqueId)
            {
                // A non-empty value must parse as a GUID, otherwise new Guid throws
                // FormatException; an empty string is stored as Guid.Empty.
                SetContent ("Event List", string.IsNullOrEmpty (newId) ? Guid.Empty : new Guid (newId), newId);
            }
        }
    }

    /// <summary>
    /// Returns MarkerProperties.TextFormat when both it and MarkerProperties are non-null;
    /// otherwise it returns the default format built in the constructor.
    /// </summary>
    public virtual TextFormat FindMarkerTextFormat ()
    {
        return MarkerProperties?.TextFormat ?? _markerTextFormat;
    }

    [ExternalProperty ("property_markerFieldName",
            ExternalPropertyAttribute.TabType.General, at: 100, category: "marker")]
    public virtual string MarkerFieldName
    {
        get { return _markerFieldName; }
        set { ProcessChange (ref _markerFieldName, value, "Marker Field"); }
    }

    [ExternalProperty ("property_xFieldName",
            ExternalPropertyAttribute.TabType.General, at: 110, category: "marker")]
    public virtual string XFieldName
    {
        get { return _xFieldName; }
        set { ProcessChange (ref _xFieldName, value, "X field"); }
    }

    [ExternalProperty ("property_yFieldName",
            ExternalPropertyAttribute.TabType.General, at: 120, category: "marker")]
    public virtual string YFieldName
    {
        get { return _yFieldName; }
        set { ProcessChange (ref _yFieldName, value, "Y field"); }
    }

    [ExternalProperty ("property_floorFieldName",
            ExternalPropertyAttribute.TabType.General, at: 130, category: "fieldName")]
    public virtual string FloorFieldName
    {
        get { return _floorFieldName; }
        set { ProcessChange (ref _floorFieldName, value, "Floor field"); }
    }

    [ExternalProperty ("property_isInteractive")]
    public virtual bool IsInteractive
    {
        get { return _isInteractive; }
        set { ProcessChange (ref _isInteractive, value, "Map interactive"); }
    }

    [ExternalProperty ("property_canUserZoom",
            ExternalPropertyAttribute.TabType.General, at: 100, category: "interactiveControl")]
    public virtual bool CanUserZoom
    {
        get { return _canUserZoom; }
        set { ProcessChange (ref _canUserZoom, value, "User may zoom"); }
    }

    [ExternalProperty ("property_canUserClose",
            ExternalPropertyAttribute.TabType.General, at: 120, category: "interactiveControl")]
    public virtual bool CanUserClose
    {
        get { return _canUserClose; }
        set { ProcessChange (ref _canUserClose, value, "User may close"); }
    }

    [ExternalProperty ("property_floorPlanPadding",
            ExternalPropertyAttribute.TabType.General, at: 110, category: "floorPlan")]
    public virtual PaddingI FloorPlanPadding
    {
        get { return _floorPlanPadding; }
        set { ProcessChange (ref _floorPlanPadding, value, "Floor plan padding"); }
    }

    [ExternalProperty ("property_floorPlanImageLocation",
            ExternalPropertyAttribute.TabType.General, at: 100, category: "floorPlan")]
    public virtual DynamicUrl FloorPlanBackgroundUrl
    {
        get { return _floorPlanBackgroundUrl; }
        set { ProcessChange (ref _floorPlanBackgroundUrl, value, "Floor plan background URL", BaseLevel.Changed); }
    }

    [ExternalProperty ("property_zoomControlLocation",
            ExternalPropertyAttribute.TabType.General, at: 110, category: "interactiveControl")]
    public virtual Point ZoomControlLocation
    {
        get { return _zoomControlLocation; }
        set { ProcessChange (ref _zoomControlLocation, value, "Zoom control location"); }
    }

    [ExternalProperty ("property_closeControlLocation",
            ExternalPropertyAttribute.TabType.General, at: 130, category: "interactiveControl")]
    public virtual Point CloseControlLocation
    {
        get { return _closeControlLocation; }
        set { ProcessChange (ref _closeControlLocation, value, "Close control location"); }
    }

    [ExternalProperty ("property_floorData")]
    public virtual FloorData FloorData
    {
        get { return _floorData; }
        set
        {
            // Floor data goes through ProcessAssociationChange instead of ProcessChange, unlike
            // the other nested objects.
            ProcessAssociationChange (ref _floorData, value, "Floor data");
        }
    }

    public virtual TransitionData InTransition
    {
        get { return _inTransition;}
        set { ProcessChange (ref _inTransition, value, "In transistion data", BaseLevel.Changed); }
    }

    [ExternalProperty ("property_routeAnimation",
            ExternalPropertyAttribute.TabType.Advanced)]
    public virtual RouteAnimation RouteAnimation
    {
        get { return _routeAnimation; }
        set { ProcessChange (ref _routeAnimation, value, "Route animation", BaseLevel.Changed); }
    }

    /// <summary>
    /// Color view of PathColorHtml. It is not serialized itself, and setting it goes through
    /// PathColorHtml's change tracking.
    /// </summary>
    [XmlIgnore]
    public virtual Color PathColor
    {
        set { PathColorHtml = Forms.ColorToText (value); }
        get { return Forms.ColorFromText (PathColorHtml); }
    }

    [ExternalProperty ("property_pathColor",
            ExternalPropertyAttribute.TabType.General, at: 100, category: "path")]
    public virtual string PathColorHtml
    {
        get { return _pathColorHtml; }
        set { ProcessChange (ref _pathColorHtml, value, "Path color"); }
    }

    [ExternalProperty ("property_pathThickness",
            ExternalPropertyAttribute.TabType.General, at: 100, category: "path")]
    public virtual float PathThickness
    {
        get { return _pathThickness; }
        set
        {
            // The allowed range is 1 to 100, both ends included. For example, 0.5 or 101 throws
            // ArgumentException naming PathThickness, and the stored value stays as it was.
            if (value < 1f || value > 100f)
            {
                throw new ArgumentException ("Invalid path thickness value " + value.ToString () + ". The value must be between 1 and 100.",
                        nameof (PathThickness));
            }

            ProcessChange (ref _pathThickness, value, "Path thickness");
        }
    }

    /// <summary>
    /// The enum is kept out of XML; SerializablePathStyle writes it as its name instead.
    /// </summary>
    [XmlIgnore]
    [ExternalProperty ("property_pathStyle",
            ExternalPropertyAttribute.TabType.General, at: 100, category: "path")]
    public virtual LineDashStyle PathStyle
    {
        set { ProcessChange (ref _pathStyle, value, "Path style"); }
        get { return _pathStyle; }
    }

    [XmlElement ("PathStyle")]
    public virtual string SerializablePathStyle
    {
        get { return PathStyle.ToString (); }
        // Deserialization writes the field directly and bypasses ProcessChange. Dash is passed to
        // EnumUtils.Convert as the fallback, which matches the constructor default.
        set { _pathStyle = EnumUtils.Convert (this, value, LineDashStyle.Dash); }
    }

    /// <summary>
    /// Color view of EgressColorHtml, built the same way as PathColor.
    /// </summary>
    [XmlIgnore]
    public virtual Color EgressColor
    {
        set { EgressColorHtml = Forms.ColorToText (value); }
        get { return Forms.ColorFromText (EgressColorHtml); }
    }

    [ExternalProperty ("property_egressColor",
            ExternalPropertyAttribute.TabType.General, at: 100, category: "egress")]
    public virtual string EgressColorHtml
    {
        get { return _egressColorHtml; }
        set { ProcessChange (ref _egressColorHtml, value, "Egress color"); }
    }

    [ExternalProperty ("property_egressThickness",
            ExternalPropertyAttribute.TabType.General, at: 100, category: "egress")]
    public virtual float EgressThickness
    {
        get { return _egressThickness; }
        set { ProcessChange (ref _egressThickness, value, "Egress thickness"); }
    }

    [ExternalProperty ("property_egressStyle",
            ExternalPropertyAttribute.TabType.General, at: 100, category: "egress")]
    [XmlIgnore]
    public virtual LineDashStyle EgressStyle
    {
        set { ProcessChange (ref _egressStyle, value, "Egress style"); }
        get { return _egressStyle; }
    }

    [XmlElement ("EgressStyle")]
    public virtual string SerializableEgressStyle
    {
        get { return EgressStyle.ToString (); }
        // Writes the field directly, like SerializablePathStyle, with Dot as the fallback that
        // matches the constructor default.
        set { _egressStyle = EnumUtils.Convert (this, value, LineDashStyle.Dot); }
    }

    /// <summary>
    /// Only the tick count is serialized; this TimeSpan view is XmlIgnore.
    /// </summary>
    [XmlIgnore]
    [ExternalProperty ("property_interFloorDuration",
            ExternalPropertyAttribute.TabType.Advanced)]
    public virtual TimeSpan InterFloorDuration
    {
        get { return TimeSpan.FromTicks (InterFloorDurationTicks); }
        // Duration() takes the absolute value, so a negative span is stored as positive; for
        // example, -3 seconds becomes 30,000,000 ticks.
        set { InterFloorDurationTicks = value.Duration ().Ticks; }
    }

    public virtual long InterFloorDurationTicks
    {
        get { return _interFloorDurationTicks; }
        set { ProcessChange (ref _interFloorDurationTicks, value, "Inter-floor duration"); }
    }

    [ExternalProperty ("property_routeOptimizationMethod")]
    public virtual RouteOptimizationMethod OptimizationMethod
    {
        get { return _optimizationMethod; }
        set { ProcessChange (ref _optimizationMethod, value, "Route optimization method"); }
    }

    [ExternalProperty ("property_coordinateSystemVariableName",
            ExternalPropertyAttribute.TabType.Advanced)]
    public virtual string ScaleSystemVariableName
    {
        get { return _scaleSystemVariableName; }
        set { ProcessChange (ref _scaleSystemVariableName, value, "Coordinate system variable"); }
    }

    public virtual PointAppearance PathPointAppearance
    {
        get { return _pathPointAppearance;}
        set { ProcessChange (ref _pathPointAppearance, value, "Path point appearance", BaseLevel.Changed); }
    }

    public virtual bool DrawAnnotatedPathPointsOnly
    {
        get { return _drawAnnotatedPathPointsOnly; }
        set { ProcessChange (ref _drawAnnotatedPathPointsOnly, value, "Show annotated path points only"); }
    }

    public virtual MarkerImage YouAreHereMarkerImage
    {
        get { return _youAreHereMarkerImage; }
        set { ProcessChange (ref _youAreHereMarkerImage, value, "You-are-here marker image", BaseLevel.Changed); }
    }

    [ExternalProperty ("property_useCustomViewerBounds",
            ExternalPropertyAttribute.TabType.Advanced, at: 100, category: "customViewerBounds")]
    public virtual bool UseCustomViewerBounds
    {
        get { return _useCustomViewerBounds; }
        set { ProcessChange (ref _useCustomViewerBounds, value, "Use custom viewer bounds"); }
    }

    /// <summary>
    /// Serialized as a Rectangle under its own name; SerializableCustomViewerBounds is an XmlIgnore
    /// text view used by the external property editor.
    /// </summary>
    public virtual Rectangle CustomViewerBounds
    {
        get { return _customViewerBounds; }
        set { ProcessChange (ref _customViewerBounds, value, "Custom viewer bounds"); }
    }

    [XmlIgnore]
    [ExternalProperty ("property_customViewerBounds",
            ExternalPropertyAttribute.TabType.Advanced, at: 110, category: "customViewerBounds")]
    public virtual string SerializableCustomViewerBounds
    {
        set
        {
            // Text that Forms.TryRectangleFromText can't parse with ";" as the separator leaves
            // the current bounds unchanged. A successful parse writes the field directly, without
            // ProcessChange.
            Rectangle temp = Rectangle.Empty;
            if (Forms.TryRectangleFromText (value, ";", out temp))
            {
                _customViewerBounds = temp;
            }
        }
        get
        {
            // Formats the current bounds with the same ";" separator the setter parses, so the
            // text round-trips.
            return Forms.RectangleToText (CustomViewerBounds, ";");
        }
    }
    #endregion

    /// <summary>
    /// Adds the busy and floor plan background URLs to the base list when they are set; null URLs
    /// are skipped.
    /// </summary>
    public override ICollection<DynamicUrl> Urls
    {
        get
        {
            var result = base.Urls;
            if (BusyBackgroundUrl != null)
            {
                result.Add (BusyBackgroundUrl);
            }
            if (FloorPlanBackgroundUrl != null)
            {
                result.Add (FloorPlanBackgroundUrl);
            }
            return result;
        }
    }

    /// <summary>
    /// Copies every setting from another MapContent, base settings first. Assigning an object to
    /// itself does nothing, and a source that isn't a MapContent makes the cast throw
    /// InvalidCastException.
    /// </summary>
    public override void Assign (object source)
    {
        if (this != source)
        {
            base.Assign (source);

            MapContent other = (MapContent) source;

            AnimateMarkers                    = other.AnimateMarkers;
            AssociatedEventListUniqueId       = other.AssociatedEventListUniqueId;
            CanUserClose                      = other.CanUserClose;
            CanUserZoom                       = other.CanUserZoom;
            FloorFieldName                    = other.FloorFieldName;
            FloorPlanPadding                  = other.FloorPlanPadding;
            // With Cloning set, lists and reference-type members get their own copies through
            // CloneEnumerable or Clone; otherwise the source's instances are shared. Value types
            // and strings are always copied directly.
            FloorUrls                         = Cloning ? CloneEnumerable(other.FloorUrls) : other.FloorUrls;
            Converters                        = Cloning ? CloneEnumerable(other.Converters) : other.Converters;
            IsInteractive                     = other.IsInteractive;
            MarkerFieldName                   = other.MarkerFieldName;
            MarkerProperties                  = Cloning ? Clone(other.MarkerProperties) : other.MarkerProperties;
            XFieldName                        = other.XFieldName;
            YFieldName                        = other.YFieldName;
            YouAreHereProperties              = Cloning ? Clone(other.YouAreHereProperties) : other.YouAreHereProperties;
            YouAreHereLocation                = Cloning ? Clone(other.YouAreHereLocation) : other.YouAreHereLocation;
            YouAreHereVariableName            = other.YouAreHereVariableName;
            ScaleSystemVariableName           = other.ScaleSystemVariableName;
            ZoomControlLocation               = other.ZoomControlLocation;
            CloseControlLocation              = other.CloseControlLocation;
            FloorData                         = Cloning ? Clone(other.FloorData) : other.FloorData;
            // Color goes through PathColor, so the source's HTML text is converted to a Color and
            // back before it is stored.
            PathColor                         = other.PathColor;
            PathThickness                     = other.PathThickness;
            PathStyle                         = other.PathStyle;
            // Copied through the TimeSpan view; since the stored ticks are never negative,
            // Duration() leaves them unchanged.
            InterFloorDuration                = other.InterFloorDuration;
            InTransition                      = Cloning ? Clone(other.InTransition) : other.InTransition;
            RouteAnimation                    = Cloning ? Clone(other.RouteAnimation) : other.RouteAnimation;
            UseCustomViewerBounds             = other.UseCustomViewerBounds;
            CustomViewerBounds                = other.CustomViewerBounds;
            EgressColor                       = other.EgressColor;
            EgressThickness                   = other.EgressThickness;
            EgressColor                       = other.EgressColor;
            EgressThickness                   = other.EgressThickness;
            EgressStyle                       = other.EgressStyle;
            OptimizationMethod                = other.OptimizationMethod;
            BusyBackgroundUrl                 = Cloning ? Clone(other.BusyBackgroundUrl) : other.BusyBackgroundUrl;
            FloorPlanBackgroundUrl            = Cloning ? Clone(other.FloorPlanBackgroundUrl) : other.FloorPlanBackgroundUrl;
            PathPointAppearance               = Cloning ? Clone(other.PathPointAppearance) : other.PathPointAppearance;
            DrawAnnotatedPathPointsOnly       = other.DrawAnnotatedPathPointsOnly;
            YouAreHereMarkerImage             = Cloning ? Clone(other.YouAreHereMarkerImage) : other.YouAreHereMarkerImage;
        }
    }

    #region Internal

    /// <summary>
    /// Builds a new list from the base items, then adds each non-null nested object: floor data,
    /// you-are-here location and properties, marker properties, transition, route animation, both
    /// background URLs, path point appearance and marker image. Every floor URL and converter
    /// follows.
    /// </summary>
    protected override IList<ILevel> DependentPersistentItems
    {
        get
        {
            var list = new List<ILevel> (base.DependentPersistentItems);
            if (FloorData != null)
            {
                list.Add (FloorData);
            }
            if (YouAreHereLocation != null)
            {
                list.Add (YouAreHereLocation);
            }
            if (MarkerProperties != null)
            {
                list.Add (MarkerProperties);
            }
            if (YouAreHereProperties != null)
            {
                list.Add (YouAreHereProperties);
            }
            if (InTransition != null)
            {
                list.Add (InTransition);
            }
            if (RouteAnimation != null)
            {
                list.Add (RouteAnimation);
            }
            if (BusyBackgroundUrl != null)
            {
                list.Add (BusyBackgroundUrl);
            }
            if (FloorPlanBackgroundUrl != null)
            {
                list.Add (FloorPlanBackgroundUrl);
            }
            if (PathPointAppearance != null)
            {
                list.Add (PathPointAppearance);
            }
            if (YouAreHereMarkerImage != null)
            {
                list.Add (YouAreHereMarkerImage);
            }
            // Floor URLs and converters are added without a null check; the setters never store a
            // null list, but a null entry in either list would still be added.
            list.AddRange (FloorUrls);
            list.AddRange (Converters);
            return list;
        }
    }

    #endregion
}
#endregion

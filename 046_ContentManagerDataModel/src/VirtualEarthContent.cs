/*
 * Holds the settings of a web map content item: map type, key, zoom, a "you are here" point with
 * its address, title, description and icon, marker title, description and icon markup, latitude
 * and longitude field names, and an associated event list kept by Guid. Most setters pass the
 * backing field by reference to ProcessChange together with a text label; ZoomLevel,
 * DbSerializableYouAreHereLocation and the SerializableMapType setter write their fields directly.
 * The "you are here" point lives in one nullable field that three properties expose in different
 * forms. UpdateReferences remaps the event list Guid, and Assign copies every property after the
 * base data.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using ContentManager.Util;
using ZalvaTro.Base;

namespace ContentManager.DataModel
{
   public class VirtualEarthContent : InteractiveContent, IUpdatable, IAssociatedContentProvider
   {
      #region Fields

      /// <summary>
      /// These six markup and field-name strings start as empty strings, while the other string
      /// settings start as null.
      /// </summary>
      private string _markerTitleMarkupText = string.Empty;
      private string _markerDescriptionMarkupText = string.Empty;
      private string _markerIconMarkupText = string.Empty;
      private string _addressMarkupText = string.Empty;
      private string _latitudeFieldName = string.Empty;
      private string _longitudeFieldName = string.Empty;
      private string _youAreHereAddress;
      private PointD? _youAreHereLocation;
      private string _youAreHereLocationVariableName;
      private string _youAreHereTitle;
      private string _youAreHereTitleVariableName;
      private string _youAreHereIcon = string.Empty;
      private string _youAreHereDescription;
      private string _youAreHereDescriptionVariableName;
      /// <summary>
      /// The ending info box is on unless turned off.
      /// </summary>
      private bool _wantEndingInfoBox = true;
      private BrowserKind _preferredBrowser;
      private MapType _mapType;
      private string _keyVariableName;
      private string _key;
      private string _zoomLevelVariableName;

      /// <summary>
      /// Default zoom; because ZoomLevel is XmlIgnore, XmlSerializer neither writes it nor reads it
      /// back, so an XML-loaded instance keeps this value.
      /// </summary>
      private int _zoomLevel = 15;

      #endregion

      #region Constructors
      public VirtualEarthContent()
      {
         // Sets the 30 second idle timer default. The DynamicUrl goes through the overridden
         // property, which forwards to the base.
         _idleTimerDuration = TimeSpan.FromSeconds(30);
         DynamicUrl = new DynamicUrl(DeploymentBehavior.CopySource);
      }

      #endregion

      #region Overrides of IUpdatable

      /// <summary>
      /// New instances update once a day unless UpdateInterval is changed.
      /// </summary>
      protected override TimeSpan GetDefaultUpdateInterval()
      {
         return TimeSpan.FromDays(1);
      }

      #endregion

      #region Properties

      /// <summary>
      /// Overridden only to attach attributes; the value is the base one.
      /// </summary>
      [XmlIgnore]
      [ExternalProperty("property_updateInterval")]
      public override TimeSpan UpdateInterval
      {
         get { return base.UpdateInterval; }
         set { base.UpdateInterval = value; }
      }

      [ExternalProperty("property_preferredBrowser", ExternalPropertyAttribute.TabType.General, false, 100, "browserSettings", false, false, false)]
      public virtual BrowserKind PreferredBrowser
      {
         get { return _preferredBrowser; }
         set
         {
            // Unlike the other setters, this also passes a display string for the new value.
            ProcessChange(ref _preferredBrowser, value, "Browser to use", value.ToFriendlyString());
         }
      }

      [ExternalProperty("property_customFileLocation", ExternalPropertyAttribute.TabType.Advanced, false, 1, "", false, false, false)]
      public override DynamicUrl DynamicUrl
      {
         get { return base.DynamicUrl; }
         set { base.DynamicUrl = value; }
      }

      /// <inherit-doc />
      public override bool CanUrlBeEmpty()
      {
         // Lets the dynamic URL stay empty for this content type.
         return true;
      }

      #region InteractiveContent Members

      /// <inherit-doc />
      [XmlIgnore]
      public override TimeSpan DefaultDuration => TimeSpan.FromMinutes(10);

      #endregion InteractiveContent Members

      [ExternalProperty("property_keyVariable", ExternalPropertyAttribute.TabType.General, false, 100, "key", false, false, false)]
      public virtual string KeyVariableName
      {
         get { return _keyVariableName; }
         // The key and the key variable name are kept as two independent settings; neither setter
         // touches the other.
         set { ProcessChange(ref _keyVariableName, value, "Web Maps key variable"); }
      }

      [ExternalProperty("property_key", ExternalPropertyAttribute.TabType.General, false, 100, "key", false, false, false)]
      public virtual string Key
      {
         get { return _key; }
         set { ProcessChange(ref _key, value, "Web Maps key"); }
      }

      [ExternalProperty("property_zoomLevelVariable", ExternalPropertyAttribute.TabType.General, false, 100, "zoom", false, false, false)]
      public virtual string ZoomLevelVariableName
      {
         get { return _zoomLevelVariableName; }
         set { ProcessChange(ref _zoomLevelVariableName, value, "Zoom level variable"); }
      }

      [ExternalProperty("property_youAreHereAddress", ExternalPropertyAttribute.TabType.General, false, 100, "youAreHere", false, false, false)]
      public virtual string YouAreHereAddress
      {
         get { return _youAreHereAddress; }
         set { ProcessChange(ref _youAreHereAddress, value, "You Are Here address"); }
      }

      /// <summary>
      /// The single backing field behind SerializableYouAreHereLocation and
      /// DbSerializableYouAreHereLocation. PointD? is a value type, so it is copied on every get
      /// and set.
      /// </summary>
      public virtual PointD? YouAreHereLocation
      {
         get { return _youAreHereLocation; }
         set { ProcessChange(ref _youAreHereLocation, value, "You Are Here location"); }
      }

      /// <summary>
      /// XML uses SerializableMapType instead, which stores the enum as text.
      /// </summary>
      [XmlIgnore]
      [ExternalProperty("property_webMapsType")]
      public virtual MapType MapType
      {
         get { return _mapType; }
         set { ProcessChange(ref _mapType, value, "Map type"); }
      }
      /// <summary>
      /// For xml serialization.
      /// </summary>
      [XmlElement("MapType")]
      public virtual string SerializableMapType
      {
         // Writes the enum member name.
         get { return MapType.ToString(); }
         // Writes the field directly, so ProcessChange is not called on load. MapType.Bing is
         // passed along with the text to EnumUtils.Convert.
         set { _mapType = EnumUtils.Convert<MapType>(this, value, MapType.Bing); }
      }

      [XmlIgnore]
      [ExternalProperty("property_virtualEarthYouAreHereLocation", ExternalPropertyAttribute.TabType.General, false, 100, "youAreHere", false, false, false)]
      public virtual MapLocation SerializableYouAreHereLocation
      {
         get
         {
            // Builds a new MapLocation on every read, so changes made to the returned object are
            // not stored; only assigning the property is.
            return YouAreHereLocation == null
               ? null
               : new MapLocation(YouAreHereLocation.Value.X, YouAreHereLocation.Value.Y);
         }
         set
         {
            // Only X and Y are kept. Assigning a MapLocation at (3.5, 7) with floor 2 and a zone
            // stores PointD(3.5, 7); the floor, zone and variables are dropped.
            YouAreHereLocation = value == null
               ? (PointD?)null
               : new PointD(value.X, value.Y);
         }
      }

      /// <summary>
      /// Gets/sets the serializable <see cref="YouAreHereLocation"/>.
      /// </summary>
      [XmlIgnore]
      public virtual PointD DbSerializableYouAreHereLocation
      {
         // No location reads as default(PointD).
         get => _youAreHereLocation ?? default;
         set
         {
            // A default PointD is stored as null, so null round-trips as default and back to null.
            // Both directions bypass ProcessChange.
            if (value == (default))
               _youAreHereLocation = null;
            else
               _youAreHereLocation = value;
         }
      }

      [ExternalProperty("property_youAreHereLocationVariable", ExternalPropertyAttribute.TabType.General, false, 100, "youAreHere", false, false, false)]
      public virtual string YouAreHereLocationVariableName
      {
         get
         {
            return _youAreHereLocationVariableName;
         }
         set
         {
            ProcessChange(ref _youAreHereLocationVariableName, value, "You Are Here location variable");
         }
      }

      [ExternalProperty("property_youAreHereTitle", ExternalPropertyAttribute.TabType.General, false, 100, "youAreHere", false, false, false)]
      public virtual string YouAreHereTitle
      {
         get
         {
            return _youAreHereTitle;
         }
         set
         {
            ProcessChange(ref _youAreHereTitle, value, "You Are Here title");
         }
      }

      [ExternalProperty("property_youAreHereTitleVariable", ExternalPropertyAttribute.TabType.General, false, 100, "youAreHere", false, false, false)]
      public virtual string YouAreHereTitleVariableName
      {
         get
         {
            return _youAreHereTitleVariableName;
         }
         set
         {
            ProcessChange(
               ref _youAreHereTitleVariableName,
               value,
               "You Are Here title variable");
         }
      }

      [ExternalProperty("property_youAreHereDescription", ExternalPropertyAttribute.TabType.General, false, 100, "youAreHere", false, false, false)]
      public virtual string YouAreHereDescription
      {
         get
         {
            return _youAreHereDescription;
         }
         set
         {
            ProcessChange(ref _youAreHereDescription, value, "You Are Here description");
         }
      }

      [ExternalProperty("property_youAreHereDescriptionVariable", ExternalPropertyAttribute.TabType.General, false, 100, "youAreHere", false, false, false)]
      public virtual string YouAreHereDescriptionVariableName
      {
         get
         {
            return _youAreHereDescriptionVariableName;
         }
         set
         {
            ProcessChange(
               ref _youAreHereDescriptionVariableName,
               value,
               "You Are Here description variable");
         }
      }

      [ExternalProperty("property_associatedContent")]
      public virtual string AssociatedEventListUniqueId
      {
         get
         {
            // TryGetValue leaves uid as Guid.Empty when there is no "Event List" entry, and an
            // empty Guid is reported as null.
            Guid uid;
            Contents.TryGetValue("Event List", out uid);
            return uid == Guid.Empty ? null : uid.ToString();
         }
         set
         {
            // The string form of Guid.Empty is treated as null. SetContent is only called when the
            // normalized value differs from the current one; null or empty passes Guid.Empty. Text
            // that is not a Guid makes new Guid throw FormatException.
            string normalizedValue = value == Guid.Empty.ToString() ? null : value;
            if (AssociatedEventListUniqueId != normalizedValue)
            {
               SetContent(
                  "Event List",
                  string.IsNullOrEmpty(normalizedValue) ? Guid.Empty : new Guid(normalizedValue),
                  normalizedValue);
            }
         }
      }

      [ExternalProperty("property_markerTitleMarkupText", ExternalPropertyAttribute.TabType.General, false, 100, "marker", false, false, false)]
      public virtual string MarkerTitleMarkupText
      {
         get
         {
            return _markerTitleMarkupText;
         }
         set
         {
            ProcessChange(ref _markerTitleMarkupText, value, "Marker title markup text");
         }
      }

      [ExternalProperty("property_markerDescriptionMarkupText", ExternalPropertyAttribute.TabType.General, false, 100, "marker", false, false, false)]
      public virtual string MarkerDescriptionMarkupText
      {
         get { return _markerDescriptionMarkupText; }
         set { ProcessChange(ref _markerDescriptionMarkupText, value, "Marker description markup text"); }
      }

      [ExternalProperty("property_markerIconMarkupText", ExternalPropertyAttribute.TabType.General, false, 100, "marker", false, false, false)]
      public virtual string MarkerIconMarkupText
      {
         get { return _markerIconMarkupText; }
         set { ProcessChange(ref _markerIconMarkupText, value, "Marker icon markup text"); }
      }

      [ExternalProperty("property_addressMarkupText")]
      public virtual string AddressMarkupText
      {
         get { return _addressMarkupText; }
         set { ProcessChange(ref _addressMarkupText, value, "Address markup text"); }
      }

      [ExternalProperty("property_latitudeFieldName", ExternalPropertyAttribute.TabType.General, false, 100, "marker", false, false, false)]
      public virtual string LatitudeFieldName
      {
         get { return _latitudeFieldName; }
         set { ProcessChange(ref _latitudeFieldName, value, "Latitude field"); }
      }

      [ExternalProperty("property_longitudeFieldName", ExternalPropertyAttribute.TabType.General, false, 100, "marker", false, false, false)]
      public virtual string LongitudeFieldName
      {
         get { return _longitudeFieldName; }
         set { ProcessChange(ref _longitudeFieldName, value, "Longitude field"); }
      }

      [ExternalProperty("property_youAreHereIcon", ExternalPropertyAttribute.TabType.General, false, 100, "youAreHere", false, false, false)]
      public virtual string YouAreHereIcon
      {
         get { return _youAreHereIcon; }
         set { ProcessChange(ref _youAreHereIcon, value, "You Are Here icon markup text"); }
      }

      [ExternalProperty("property_showEndingInfoBox")]
      public virtual bool WantEndingInfoBox
      {
         get { return _wantEndingInfoBox; }
         set { ProcessChange(ref _wantEndingInfoBox, value, "Show ending info box"); }
      }

      /// <summary>
      /// Set directly without ProcessChange, and not part of XML serialization.
      /// </summary>
      [XmlIgnore]
      public virtual int ZoomLevel
      {

         get { return _zoomLevel; }
         set { _zoomLevel = value; }
      }

      #endregion Properties

      #region IUpdatableElement Members

      public virtual void UpdateReferences(IDictionary<Guid, Guid> idMapping)
      {
         // With no associated event list, Guid.TryParse gets null and fails, so nothing changes. A
         // Guid missing from idMapping is left as it is. A mapped Guid is written through the
         // property setter, which calls SetContent.
         if (Guid.TryParse(AssociatedEventListUniqueId, out Guid associatedEventListGuid)
            && idMapping.TryGetValue(associatedEventListGuid, out Guid newLinkUid))
         {
            AssociatedEventListUniqueId = newLinkUid.ToString();
         }
      }

      #endregion IUpdatableElement Members

      #region Overrides of Content

      /// <inherit-doc />
      public override void Assign(object source)
      {
         if (this != source)
         {
            // The base data is copied first. Each later line goes through a setter, so
            // ProcessChange runs for every value except ZoomLevel. The cast throws
            // InvalidCastException when source is another type.
            base.Assign(source);
            var srcDataFile = (VirtualEarthContent)source;

            MapType = srcDataFile.MapType;
            // Goes through the Guid-normalizing setter, so SetContent runs only when the event
            // list differs.
            AssociatedEventListUniqueId = srcDataFile.AssociatedEventListUniqueId;
            AddressMarkupText = srcDataFile.AddressMarkupText;
            Key = srcDataFile.Key;
            KeyVariableName = srcDataFile.KeyVariableName;
            LatitudeFieldName = srcDataFile.LatitudeFieldName;
            LongitudeFieldName = srcDataFile.LongitudeFieldName;
            MarkerTitleMarkupText = srcDataFile.MarkerTitleMarkupText;
            MarkerDescriptionMarkupText = srcDataFile.MarkerDescriptionMarkupText;
            MarkerIconMarkupText = srcDataFile.MarkerIconMarkupText;
            PreferredBrowser = srcDataFile.PreferredBrowser;
            YouAreHereAddress = srcDataFile.YouAreHereAddress;
            // Copies the nullable point by value, so the two instances do not share it.
            YouAreHereLocation = srcDataFile.YouAreHereLocation;
            YouAreHereTitle = srcDataFile.YouAreHereTitle;
            YouAreHereTitleVariableName = srcDataFile.YouAreHereTitleVariableName;
            YouAreHereLocationVariableName = srcDataFile.YouAreHereLocationVariableName;
            YouAreHereDescription = srcDataFile.YouAreHereDescription;
            YouAreHereDescriptionVariableName = srcDataFile.YouAreHereDescriptionVariableName;
            YouAreHereIcon = srcDataFile.YouAreHereIcon;
            WantEndingInfoBox = srcDataFile.WantEndingInfoBox;
            ZoomLevelVariableName = srcDataFile.ZoomLevelVariableName;
            ZoomLevel = srcDataFile.ZoomLevel;
         }
      }

      #endregion

   }
}

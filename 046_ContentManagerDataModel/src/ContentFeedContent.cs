/*
 * A serializable content item built on EventListContent, with a free-form event list layout by
 * default, that re-declares many inherited properties mainly to change their XML serialization and
 * property-grid visibility. Its own state is an image scale mode, a content-conditions flag, a
 * remember-position flag and a duration with a migration step. A value given to DurationTicks
 * becomes the duration only once HasDurationMigrated is true. Setting HasDurationMigrated to true
 * afterwards applies a tick count that was held back. The Duration, DbDurationTicks and
 * DurationTicks setters all mark the duration as migrated. Assign copies this class's members
 * after the base class's.
 */
using ContentManager.Util;
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace ContentManager.DataModel;

[Serializable]
public class ContentFeedContent : EventListContent
{
    /// <summary>
    /// _duration is the effective duration, while _durationTicks keeps the raw value last passed to
    /// DurationTicks so that the HasDurationMigrated setter can apply it later.
    /// </summary>
    private TimeSpan          _duration;
    private long?             _durationTicks;
    private bool              _hasDurationMigrated;
    /// <summary>
    /// Center is also the value SerializableScaleMode passes to EnumUtils.Convert as its default.
    /// </summary>
    private ImageScaleMode    _scaleMode = ImageScaleMode.Center;
    private bool              _useContentConditions;


    public ContentFeedContent()
    {
        Layout = new FreeFormEventListLayout();
    }


        /// <summary>
        /// Not written to XML itself; SerializableScaleMode carries the value as a string under the
        /// ScaleMode element.
        /// </summary>
        [ExternalProperty("property_defaultScaleMode", ExternalPropertyAttribute.TabType.Advanced, 130, "imageScaling" )]
        [XmlIgnore]
        public virtual ImageScaleMode ScaleMode
        {
            get => _scaleMode;

            set => ProcessChange(ref _scaleMode, value, "Scale mode");
        }

        [XmlElement("ScaleMode")]
        public virtual string SerializableScaleMode
        {
            get => ScaleMode.ToString();

            // Writes the field directly instead of going through ProcessChange, so loading a value
            // does not run change processing.
            set => _scaleMode = EnumUtils.Convert( this, value, ImageScaleMode.Center );
        }

        [ExternalProperty("property_useContentConditions", ExternalPropertyAttribute.TabType.Advanced )]
        public virtual bool UseContentConditions
        {
            get => _useContentConditions;

            set => ProcessChange(ref _useContentConditions, value, "Content conditions");
        }


    /// <summary>
    /// Together with DefaultDuration being zero, this lets a feed exist without any duration set.
    /// </summary>
    public override bool RequiresDuration()
    {
        return false;
    }


    [XmlIgnore]
    public override string PageDurationVariableName
    {
      get => base.PageDurationVariableName;
      set => base.PageDurationVariableName = value;
    }

    [XmlIgnore]
    [ExternalProperty("property_updateInterval", ExternalPropertyAttribute.TabType.General )]
    public override TimeSpan UpdateInterval
    {
      get => base.UpdateInterval;
      set => base.UpdateInterval = value;
    }

    public virtual bool    RememberPosition { get; set; }

    [XmlIgnore]
    [ExternalProperty("property_dataSelection" )]
    public override EventListLayout Layout
    {
      get => base.Layout;
      
      set => base.Layout = value;
    }

    [ExternalProperty( "property_alternateContent",    ExternalPropertyAttribute.TabType.General, 100, "alternate" )]
    public override string AlternateContentUniqueId
    {
      get => base.AlternateContentUniqueId;

      set => base.AlternateContentUniqueId = value;
    }

    [ExternalProperty("property_forwardPlayBehaviors", ExternalPropertyAttribute.TabType.General, 110, "alternate")]
    public override bool ForwardPlayBehaviors
    {
      get => base.ForwardPlayBehaviors;
      set => base.ForwardPlayBehaviors = value;
    }

    /// <summary>
    /// Maps onto AlternateContentUniqueId, so both names read and write one value, and only the
    /// alternate name is serialized.
    /// </summary>
    [XmlIgnore]
    public override string FallbackContentUniqueId
    {
      get => AlternateContentUniqueId;
      set => AlternateContentUniqueId = value;
    }

    [XmlIgnore]
    public override TimeSpan StaleDuration
    {
      get => base.StaleDuration;
      set => base.StaleDuration = value;
    }

    [XmlIgnore]
    [Browsable( false )]
    public override long StaleDurationTicks
    {
      get => base.StaleDurationTicks;
      set => base.StaleDurationTicks = value;
    }

    /// <summary>
    /// Maps onto ForwardPlayBehaviors in the same way FallbackContentUniqueId maps onto the
    /// alternate id.
    /// </summary>
    [XmlIgnore]
    public override bool ForwardFallbackPlayBehaviors
    {
      get => ForwardPlayBehaviors;
      set => ForwardPlayBehaviors = value;
    }

    public virtual bool HasDurationMigrated
    {
      get => _hasDurationMigrated;

      set
      {
        // The held-back tick count is applied only when turning the flag on and only if it differs
        // from the current duration. Example: DurationTicks=5 arrives first, which gives a
        // duration of 0 and holds 5. HasDurationMigrated=true then makes the duration 5. If the
        // flag arrives as false, the duration stays 0.
        if( value && _durationTicks.HasValue && _durationTicks.Value != _duration.Ticks )
        {
          _duration = TimeSpan.FromTicks( _durationTicks.Value );
        }
        _hasDurationMigrated = value;
      }
    }

    [Browsable( false )]
    public override long DurationTicks
    {
      get => _duration.Ticks;

      set
      {
        // Before migration the incoming ticks are held back and the duration is zeroed. Example:
        // flag already true, value 5, gives a duration of 5 ticks.
        long ticks = _hasDurationMigrated ? value : 0;
        _duration = TimeSpan.FromTicks(ticks);   
        _durationTicks = value;
        // Setting the flag here means a later HasDurationMigrated=true can restore _durationTicks
        // when it differs from the zeroed duration.
        _hasDurationMigrated = true;
      }
    }

    [XmlIgnore]
    public override long DbDurationTicks
    {
      get => _duration.Ticks;

      // Takes the value as is, whatever the migration state, and marks the duration migrated
      // without touching _durationTicks.
      set
      {
        _duration = TimeSpan.FromTicks( value );
        _hasDurationMigrated = true;
      }
    }

    [ExternalProperty("property_duration", ExternalPropertyAttribute.TabType.General, false, 100, "duration", false, false, false )]
    [XmlIgnore]
    public override TimeSpan Duration
    {
      get => _duration;

      set
      {
        // Only negative durations are rejected; zero is accepted.
        if (value < TimeSpan.Zero)
        {
          throw new ArgumentException("Duration value must be greater than zero, not " + value.ToString());
        }

        // The flag is set before ProcessChange, so it is on even when the value is unchanged.
        _hasDurationMigrated = true;

        ProcessChange( ref _duration, value, "Duration" );
      }
    }

    [XmlIgnore]
    public override TimeSpan DefaultDuration => TimeSpan.Zero;

    [XmlIgnore]
    [Browsable( false )]
    public override bool UsePageDuration
    {
      get => base.UsePageDuration;
      set => base.UsePageDuration = value;
    }

    [XmlIgnore]
    [Browsable( false )]
    public override TimeSpan PageDuration
    {
      get => base.PageDuration;
      set => base.PageDuration = value;
    }

    [XmlIgnore]
    [Browsable( false )]
    public override long PageDurationTicks
    {
      get => base.PageDurationTicks;
      set => base.PageDurationTicks = value;
    }

    [XmlIgnore]
    public override bool PaginateOnHorizontalSwipe
    {
      get => base.PaginateOnHorizontalSwipe;
      set => base.PaginateOnHorizontalSwipe = value;
    }

    [XmlIgnore]
    public override bool PaginateOnVerticalSwipe
    {
      get => base.PaginateOnVerticalSwipe;
      set => base.PaginateOnVerticalSwipe = value;
    }

    [XmlIgnore]
    public override PagingType PagingStyle
    {
      get => base.PagingStyle;
      set => base.PagingStyle = value;
    }

    [XmlIgnore]
    public override bool IsPaginationContinuous
    {
      get => base.IsPaginationContinuous;
      set => base.IsPaginationContinuous = value;
    }

    public override void Assign( object source )
    {
      // Skipped on self-assignment; the cast below throws InvalidCastException if source is not a
      // ContentFeedContent.
      if( this != source )
      {
        base.Assign( source );

        var s = (ContentFeedContent)source;
        UseContentConditions   = s.UseContentConditions;
        ScaleMode              = s.ScaleMode;
        HasDurationMigrated    = s.HasDurationMigrated;
        RememberPosition       = s.RememberPosition;
      }
    }
}

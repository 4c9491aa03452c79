/*
 * Shared data model for list-style click behaviors, holding the popup direction and orientation,
 * text format, background colour, background image and label. Assign, Equals, Urls and
 * DependentPersistentItems each extend the InteractiveClickBehavior versions with these fields.
 * Derived list behaviors therefore get copying, comparison and persistence of them without extra
 * code. Direction and orientation are enums written to XML as strings, and the background image
 * can also be set from a plain path through BackgroundPath.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml.Serialization;
using ContentManager.DataModel;

namespace ContentManager.DataModel {
    /// <summary>
    /// Provides the common base data model for the ImageListClickBehavior and ListClickBehavior;
    /// </summary>
    public abstract class ListClickBehavior : InteractiveClickBehavior, IBackground, ITextFormatted
    {
        #region Member Variables

        private PopupListDirection _direction;
        private PopupListOrientation _orientation;
        private TextFormat _textFormat;
        private DynamicUrl _background;
        private Nullable<Color> _backgroundColor;
        private string _label;

		#endregion

		#region Default Behavior Implementation

		#region Background Color

		/// <summary>
		/// Nullable so that "no colour" stays distinct from every real colour. Equals compares this
		/// value including the null case.
		/// </summary>
		[XmlIgnore]
		public virtual Nullable<Color> BackColor {
			get {
				return _backgroundColor;
			}
			set {
				_backgroundColor = value;
			}
		}

        #endregion

        #region Direction

		/// <summary>
		/// Specifies the direction of the popup list, left or right.  This property is ignored by the slot machine behaviors.
		/// </summary>
        [XmlIgnore]
        [ExternalProperty("property_listDirection", ExternalPropertyAttribute.TabType.General, false, 110, "directionOrientation")]
        public virtual PopupListDirection Direction
        {
            get
            {
                return _direction;
            }
            set
            {
                _direction = value;
            }
        }

        [XmlElement("Direction")]
        public virtual string SerializableDirection
        {
            get
            {
                return Direction.ToString();
            }
            set
            {
                // Passes PopupListDirection.Horizontal to EnumUtils.Convert as the fallback value
                // when the direction is read back from its XML string.
                Direction = ContentManager.Util.EnumUtils.Convert(this, value, PopupListDirection.Horizontal);
            }
        }

        #endregion
        #region Orientation

        /// <summary>
        /// Specifies the orientation of the popup list, such as 
        /// above, below, etc.  This property is ignored by the slot machine behaviors.
        /// </summary>
        [XmlIgnore]
        [ExternalProperty("property_listOrientation", ExternalPropertyAttribute.TabType.General, false, 120, "directionOrientation")]
        public virtual PopupListOrientation Orientation
        {
            get
            {
                return _orientation;
            }

            set
            {
                _orientation = value;
            }
        }

        [XmlElement("Orientation")]
        public virtual string SerializableOrientation
        {
            get
            {
                return Orientation.ToString();
            }
            set
            {
                // Same conversion as SerializableDirection, with PopupListOrientation.Above passed
                // as the fallback value.
                Orientation = ContentManager.Util.EnumUtils.Convert(this, value, PopupListOrientation.Above);
            }
        }

        #endregion

        #region Text Format

        [ExternalProperty("property_textFormat", ExternalPropertyAttribute.TabType.General, false, 100, "background")]
        public virtual TextFormat TextFormat
        {
            get {
				return _textFormat;
			}
            set {
				ProcessChange( ref _textFormat, value );
			}
        }

		#endregion
		#region Background

        public virtual string BackgroundPath
        {
            get
            {
                var url = Background;
                // Only a file URL yields a path. A null Background and a non-file URL both read
                // back as an empty string.
                return url == null || !url.IsFile() ? string.Empty : url.Path;
            }
            set
            {
                // A path is only applied while no Background exists, so it never overwrites one
                // that is already set. An empty or null path leaves Background null.
                if (Background == null)
                {
                    Background = string.IsNullOrEmpty(value) ? null : new DynamicUrl(value);
                }
            }
        }

        [ExternalProperty("property_backgroundLocation", ExternalPropertyAttribute.TabType.General, false, 120, "background")]
        public virtual DynamicUrl Background
        {
			get {
				return _background;
			}
			set {
				ProcessChange( ref _background, value, "Pop-up background", BaseLevel.Changed );
			}
        }

		#endregion

        [ExternalProperty("property_label")]
        public virtual string Label 
        {
            get { return _label; }   
            set { ProcessChange(ref _label, value, "Label"); }
        }

        #endregion

        #region Base Class Overrides

        /// <summary>
        /// TextFormat and Background are deep-cloned when Cloning is set, so the copy does not
        /// share those objects with the source. The colour, enums and label are values or immutable
        /// strings and are copied directly.
        /// </summary>
        public override void Assign(object source)
        {
            if (this != source)
            {
                base.Assign(source);
                var behavior = (ListClickBehavior) source;

            	BackColor = behavior.BackColor;
                TextFormat = Cloning ? Clone(behavior.TextFormat) : behavior.TextFormat;
                Direction = behavior.Direction;
                Orientation = behavior.Orientation;
                Background = Cloning ? Clone(behavior.Background) : behavior.Background;
                Label = behavior.Label;
            }
        }

        public override bool Equals(object obj)
        {
            if (!base.Equals(obj))
                return false;

            var listClickBehavior = (ListClickBehavior)obj;
            if (TextFormat == null ? listClickBehavior.TextFormat != null : !TextFormat.Equals(listClickBehavior.TextFormat))
                return false;

			if( BackColor != listClickBehavior.BackColor )
				return false;

            if (Direction != listClickBehavior.Direction || Orientation != listClickBehavior.Orientation)
                return false;

            // Compares the background fields directly. A null background equals only another null
            // background.
            if (_background == null ? listClickBehavior._background != null : !_background.Equals(listClickBehavior._background))
                return false;

            if (Label != listClickBehavior.Label)
                return false;

            return true;
        }

        /// <summary>
        /// A type-only hash, which stays consistent with Equals because the base Equals requires
        /// matching runtime types.
        /// </summary>
        public override int GetHashCode()
        {
            return GetType().GetHashCode();
        }

        /// <summary>
        /// Adds the background image to the URL collection built by the base class, so callers of
        /// Urls see it alongside the base URLs.
        /// </summary>
        public override ICollection<DynamicUrl> Urls
        {
            get
            {
                var urls = base.Urls;

                if ( Background != null ) 
                    urls.Add( Background );

                return urls;
            }
        }

        /// <summary>
        /// Extends the base list of dependent items with the text format and the background,
        /// skipping whichever of them is null.
        /// </summary>
        protected override IList<ILevel> DependentPersistentItems
        {
            get 
            {
                var dependentItems = new List<ILevel>( base.DependentPersistentItems );
                if( TextFormat != null )
                    dependentItems.Add( TextFormat );

                if ( Background != null )
                    dependentItems.Add( Background );


                return dependentItems;
            }
        }
        #endregion
    }
}

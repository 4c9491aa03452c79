/*
 * Player command holding one or more hot-spot rectangles as one text attribute under "HotSpots".
 * Rectangles are written and read through Forms helpers with the invariant culture, "," between
 * coordinates and "|" between rectangles. SerializableHotSpots exposes that same text form, and
 * the command is profile-specific.
 */
using ContentManager.Util;
using System.Drawing;
using System.Xml.Serialization;
using Util = ContentManager.Util;

namespace ContentManager.DataModel
{
    public class PlayerCommandSetConfigurationHotSpot : PlayerCommand
    {
        /// <summary>
        /// Name used for "hotSpots" attribute key.
        /// </summary>
        public const string PropertyNameHotSpots = "HotSpots";

        #region Constructors and Destructors ...

        public PlayerCommandSetConfigurationHotSpot()
        {
        }

        public PlayerCommandSetConfigurationHotSpot(Rectangle[] hotSpots)
        {
            HotSpots = hotSpots;
        }

        #endregion

        #region Public props ...

        /// <summary>
        /// Gets or sets Hot Spot rectangle(s).
        /// </summary>
        public virtual Rectangle[] HotSpots
        {
            // With no stored text the getter returns a single 50 by 50 rectangle at the origin
            // rather than an empty array.
            get => Attributes.TryGetValue(PropertyNameHotSpots, out
                string hotSpotText)
                ? Forms.RectangleListFromText(hotSpotText, Util.I18n.InvariantCulture, CoordSeparator, RectSeparator)
                : new Rectangle[] { new Rectangle(0, 0, 50, 50) };
            set => Attributes[PropertyNameHotSpots] = Forms.RectangleListToText(value, Util.I18n.InvariantCulture, CoordSeparator, RectSeparator);
        }

        /// <summary>
        /// Gets or sets serializable Hot Spot rectangles.
        /// </summary>
        [XmlIgnore]
        public virtual string SerializableHotSpots
        {
            get => Forms.RectangleListToText(HotSpots, Util.I18n.InvariantCulture, CoordSeparator, RectSeparator);

            // Parses the text and then assigns through HotSpots, so the stored attribute is the
            // text produced again from the parsed rectangles.
            set => HotSpots = Forms.RectangleListFromText(value, Util.I18n.InvariantCulture, CoordSeparator, RectSeparator);
        }

        protected override bool IsProfileSpecific => true;

        /// <summary>
        /// Static readonly fields are set before any instance is built, so the separators are ready
        /// for the property accessors.
        /// </summary>
        private static readonly string CoordSeparator = ",";
        private static readonly string RectSeparator = "|";

        #endregion
    }
}

/*
 * Represents a scheduled content container that delegates expiry collection to the inherited check
 * and reports content when it holds any child scheduled contents. It also carries a play order
 * that XML persists as a string.
 */
using ContentManager.Util;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace ContentManager.DataModel
{
    /// <summary>
    ///   Container of scheduled event content within a time bounded period.
    /// </summary>
    /// <seealso cref="EventSchedulePart" />
    public class ScheduledCategory : ScheduledContent
    {
        #region Methods

        #region ScheduledContent overrides

        public override void AddExpiredScheduledContent(
            System.DateTime expireDate, IList<ScheduledContent> expiredContent)
        {
            // Hands the date and output list straight to the inherited check-and-add helper.
            CheckAndAddExpiredScheduledContent(expireDate, expiredContent);
        }

        public override bool HasContent
        {
            // True as soon as one child exists, regardless of that child's own content.
            get { return ScheduledContents.Any(); }
        }

        #endregion

        #endregion

        #region Properties
        #region PlayOrder

        private PlayOrder _playOrder;

        /// <summary>
        /// Excluded from XML directly; SerializableTimingBasis persists it instead.
        /// </summary>
        [XmlIgnore]
        public virtual PlayOrder PlayOrder
        {
            get { return _playOrder; }
            set { this._playOrder = value; }
        }

        #region XmlSerialization helpers

        [XmlElement("PlayOrder")]
        public virtual string SerializableTimingBasis
        {
            get { return PlayOrder.ToString(); }
            // Reads are written with the enum's name, e.g. "Sequential". Parsing passes
            // PlayOrder.Sequential to EnumUtils.Convert as the default value.
            set { PlayOrder = EnumUtils.Convert<PlayOrder>(this, value, PlayOrder.Sequential); }
        }

        #endregion

        #endregion
        #endregion
    }
}

using ContentManager.Util;
using System;
using System.Xml.Serialization;

using Util = ContentManager.Util;

namespace ContentManager.DataModel
{
    /// <summary>
    /// This PlayerCommand is used to override the current channel on the player.
    /// </summary>
    [Serializable]
    public class PlayerCommandOverrideChannel : PlayerCommand
    {
        /// <summary>
        /// Name used for "channelId" attribute key.
        /// </summary>
        public const string PropertyNameChannelId = "ChannelId";

        /// <summary>
        /// Name used for "endTime" attribute key.
        /// </summary>
        public const string PropertyNameEndTime = "EndTime";

        /// <summary>
        /// Name used for "duration" attribute key.
        /// </summary>
        public const string PropertyNameDuration = "Duration";

        /// <summary>
        /// Default end time (DateTime.MinValue).
        /// </summary>
        public static readonly DateTime EmptyEndTime = DateTime.MinValue;

        /// <summary>
        /// The keys below are the attribute names stored in the command's Attributes.
        /// </summary>
        public PlayerCommandOverrideChannel()
        {
        }

        /// <summary>
        /// Gets or sets channel Id.
        /// </summary>
        public string ChannelId
        {
            get => (Attributes.TryGetValue(PropertyNameChannelId, out var channelId) ? channelId : null);
            set => Attributes[PropertyNameChannelId] = value;
        }

        /// <summary>
        /// Gets nullable end time.
        /// </summary>
        [XmlIgnore]
        public DateTime? EndTimeOrNull => EndTime == EmptyEndTime ? null : EndTime;

        /// <summary>
        /// A missing or unparsable value reads as EmptyEndTime, which EndTimeOrNull turns into
        /// null.
        /// </summary>
        public virtual DateTime EndTime
        {
            get => (!Attributes.TryGetValue(PropertyNameEndTime, out string endTimeText)
                    || !DateTime.TryParse(endTimeText, out DateTime endTime))
                    ? EmptyEndTime
                    : endTime;
            set
            {
                if (value != EndTime)
                {
                    // Written with the current culture and parsed the same way, so text written
                    // under one culture may fail to parse under another and fall back to
                    // EmptyEndTime.
                    Attributes[PropertyNameEndTime] = value.ToString();
                }
            }
        }

        /// <summary>
        /// Excluded from XML; DurationTicks carries the value. Bad or missing text reads as zero.
        /// </summary>
        [XmlIgnore]
        public TimeSpan Duration
        {
            get => !Attributes.TryGetValue(PropertyNameDuration, out string durationText) || !TimeSpan.TryParse(durationText, out TimeSpan durationValue) ? TimeSpan.Zero : durationValue;
            set => Attributes[PropertyNameDuration] = value.ToString();
        }

        public virtual long DurationTicks
        {
            get => Duration.Ticks;
            set => Duration = new TimeSpan(value);
        }

        /// <summary>
        /// Channel overrides are always profile-specific.
        /// </summary>
        protected override bool IsProfileSpecific => true;
    }
}

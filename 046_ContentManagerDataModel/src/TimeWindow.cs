/*
 * Represents a daily time window by its start and end times of day. The date parts of FromTime and
 * ToTime are stored but ignored for equality, hashing and duration. A window whose end is earlier
 * than its start runs past midnight, and Duration and TimeFromFraction allow for that wrap.
 */
using System;
using System.Text.Json.Serialization;
using ContentManager.DataModel.Serialization;
using ContentManager.Util;
using ZalvaTro.Base;

namespace ContentManager.DataModel
{
    [Serializable]
    public class TimeWindow : ICloneable
    {
        DateTime _fromTime;
        [JsonConverter(typeof(TimeOfDayConverter))]
        public DateTime FromTime
        {
            get { return _fromTime; }
            set
            {
                // The assignment is skipped when only the date differs, so in that case the stored
                // date part is kept.
                if (_fromTime.TimeOfDay != value.TimeOfDay)
                {
                    _fromTime = value;
                }
            }
        }
        DateTime _toTime;
        [JsonConverter(typeof(TimeOfDayConverter))]
        public DateTime ToTime
        {
            get { return _toTime; }
            set
            {
                if (_toTime.TimeOfDay != value.TimeOfDay)
                {
                    _toTime = value;
                }
            }
        }


        [JsonIgnore]
        public TimeSpan Duration
        {
            get
            {
                // For 22:00 to 02:00 the difference is -20 hours, and adding one day gives 4
                // hours; equal times give zero.
                TimeSpan duration = this.ToTime.TimeOfDay - this.FromTime.TimeOfDay;
                if (duration < TimeSpan.Zero)
                    duration += TimeSpan.FromDays(1);

                return duration;
            }
        }

        public override string ToString()
        {
            return FromTime.TimeOfDay.ToString() + " - " + ToTime.TimeOfDay.ToString();
        }

        #region "Equality + hashcode methods"

        /// <summary>
        /// Ignores dates and compares the time of day at both ends.
        /// </summary>
        public override bool Equals(object obj)
        {
            TimeWindow tw = obj as TimeWindow;
            if (tw != null)
            {
                if (FromTime.TimeOfDay == tw.FromTime.TimeOfDay)
                {
                    return (ToTime.TimeOfDay == tw.ToTime.TimeOfDay);
                }
            }
            return false;
        }

        public override int GetHashCode()
        {
            return HashHelper.GetHashCode(FromTime.TimeOfDay, ToTime.TimeOfDay);
        }

        #endregion

        #region ICloneable Members
        /// <summary>
        /// Copies through the setters. A time of exactly midnight is not assigned, because a new
        /// window already holds time of day 00:00, so the clone still equals the source.
        /// </summary>
        public object Clone()
        {
            TimeWindow clone = new TimeWindow();
            clone.FromTime = FromTime;
            clone.ToTime = ToTime;
            return clone;
        }
        #endregion

        #region "General util functions"

        /// <summary>
        /// Given a fraction from 0.0-1.0, computes an appropriate time span within the time window
        /// to correspond to that fraction (so that if you were to pass in 0.5, you'd get the time window's halfway mark).
        /// </summary>
        public TimeSpan TimeFromFraction(double fraction)
        {
            // Adds the scaled duration to FromTime and keeps only the time of day, so the result
            // wraps past midnight. For 22:00 to 02:00 and 0.5, two hours past 22:00 gives 00:00.
            TimeSpan fractionalSpan = TimeUtil.TimeSpanMultiply(this.Duration, fraction);
            return (FromTime + fractionalSpan).TimeOfDay;
        }

        #endregion
    }
}

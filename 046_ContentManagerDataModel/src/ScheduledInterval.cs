/*
 * Holds a time window within a day, or within an hour when IsHourly is set, together with a
 * priority. Start and End are trimmed to the time of day, or to minutes and seconds, through their
 * setters. The XML tick properties set the fields without trimming. IsInEffect decides whether the
 * window applies at a time against another priority, where a lower number wins. ComputeDuration
 * gives the time left until End, and hourly windows may wrap past the top of the hour.
 */
using System;
using System.Xml.Serialization;
using ZalvaTro.Base;

namespace ContentManager.DataModel
{
    public class ScheduledInterval : BaseLevel
    {
        #region Fields

        private TimeSpan _start;
        private TimeSpan _end;
        /// <summary>
        /// Starts at 3. Only values above zero are accepted later.
        /// </summary>
        private int _priority = 3;
        private bool _isHourly;
  
        #endregion Fields

        //--------------------------------------------------

        #region Properties

        [XmlIgnore]
        public override bool NameSpecified => false;

        [XmlIgnore]
        public virtual TimeSpan Start
        {
            get => _start;
            // With IsHourly, 1.02:35:00 is stored as 00:35:00. Without it, it is stored as
            // 02:35:00.
            set => _start = IsHourly ? RemoveDaysAndHours(value) : RemoveDays(value);
        }

        [XmlElement("Start")]
        public virtual long SerializableStart
        {
            get => _start.Ticks;
            // Bypasses trimming, so a stored tick value is taken as it is.
            set => _start = TimeSpan.FromTicks(value);
        }

        [XmlIgnore]
        public virtual TimeSpan End
        {
            get => _end;
            set => _end = IsHourly ? RemoveDaysAndHours(value) : RemoveDays(value);
        }

        [XmlElement("End")]
        public virtual long SerializableEnd
        {
            get => _end.Ticks;
            set => _end = TimeSpan.FromTicks(value);
        }

        public virtual int Priority
        {
            get => _priority;
            set
            {
                // Zero and negative values are ignored silently, and the previous priority stays.
                if (value > 0)
                {
                    _priority = value;
                }
            }
        }

        public virtual bool IsHourly
        {
            get => _isHourly;
            set
            {
                _isHourly = value;
                // Turning hourly on re-trims the stored Start and End. Turning it off leaves them
                // as they are.
                if (value)
                {
                    Start = RemoveDaysAndHours(Start);
                    End = RemoveDaysAndHours(End);
                }
            }
        }

        /// <summary>
        /// Hourly windows may wrap, so only equal ends are rejected. Daily windows need End after
        /// Start.
        /// </summary>
        public virtual bool IsValid => IsHourly ? End != Start : End > Start;

        #endregion Properties

        //--------------------------------------------------

        #region Methods

        public virtual bool IsInEffect(int otherPriority, TimeSpan timeOfDay)
        {
            // A lower priority number wins. With Priority 3, the window can be in effect against 4
            // but not against 3.
            bool result = Priority < otherPriority;
            if (result)
            {
                if (IsHourly)
                {
                    var time = RemoveDaysAndHours(timeOfDay);

                    // A wrapped hourly window, for example Start 00:50 and End 00:10, is in effect
                    // from 00:50 to the hour's end and from 00:00 up to 00:10. At 00:30 it is not.
                    if (Start > End)
                    {
                        result = (Start <= time || time < End);
                    }
                    else
                    {
                        result = Start <= time && time < End;
                    }
                }
                else
                {
                    // Daily windows never wrap, so a window that would cross midnight is never in
                    // effect.
                    var time = RemoveDays(timeOfDay);
                    result = (Start <= time && time < End);
                }
            }

            return result;
        }

        private static TimeSpan RemoveDays(TimeSpan timeSpan)
        {
            // Subtracts the whole days. For 1.02:30:00 this gives 02:30:00.
            return timeSpan - TimeSpan.FromDays(timeSpan.Days);
        }

        private static TimeSpan RemoveDaysAndHours(TimeSpan timeSpan)
        {
            // Also subtracts the whole hours. For 1.02:30:00 this gives 00:30:00.
            return timeSpan - TimeSpan.FromDays(timeSpan.Days) - TimeSpan.FromHours(timeSpan.Hours);
        }


        public virtual TimeSpan ComputeDuration(TimeSpan timeOfDay)
        {
            TimeSpan result;

            if (IsHourly)
            {
                var time = RemoveDaysAndHours(timeOfDay);
                if (Start > End)
                {
                    // Time left until End. For Start 00:50, End 00:10 at 00:55: 60 - 55 + 10 = 15
                    // min. At exactly Start, the full wrapped span remains.
                    result = time >= Start ? TimeSpan.FromHours(1) - time + End : End - time;
                }
                else
                {
                    // When time is already past End, the result is negative.
                    result = End - time;
                }
            }
            else
            {
                var time = RemoveDays(timeOfDay);
                result = End - time;
            }

            return result;
        }

        public override void Assign(object source)
        {
            if (this != source)
            {
                base.Assign(source);

                ScheduledInterval that = (ScheduledInterval)source;
                // IsHourly is set before Start and End, so they are trimmed by the source's mode.
                IsHourly = that.IsHourly;
                Start = that.Start;
                End = that.End;
                // Goes through the setter, so a non-positive source priority would leave this one
                // unchanged.
                Priority = that.Priority;
            }
        }

        public override bool Equals(object obj)
        {
            var that = obj as ScheduledInterval;
            // Compares only the four schedule fields. BaseLevel state such as the name does not
            // count, and GetHashCode uses the same four fields.
            return that != null
                   && (ReferenceEquals(this, obj) ||
                       (Start == that.Start &&
                        End == that.End &&
                        Priority == that.Priority &&
                        IsHourly == that.IsHourly));
        }

        public override int GetHashCode()
        {
            return HashHelper.GetHashCode(Start, End, Priority, IsHourly);
        }

        public override string ToString()
        {
            return $"Schedule starts {Start} ends {End} priority {Priority}";
        }

        #endregion Methods
    }
}

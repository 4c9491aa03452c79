/*
 * Abstract base for how long a recurrence runs. It holds a date-only start date and a
 * back-reference to its owner, and subclasses supply which dates fall inside the range. The base
 * methods find nothing: IterateDates visits no dates and Contains returns false, so Dates,
 * LastDate and the owner's checks depend on overrides. Dates collects every date IterateDates
 * reports and LastDate takes the final one, while equality, hashing and ordering here use only the
 * start date.
 */
using System;
using System.Collections.Generic;

namespace ContentManager.DataModel
{
    [Serializable]
    [System.Xml.Serialization.XmlInclude(typeof(NoRange))]
    [System.Xml.Serialization.XmlInclude(typeof(EternalRange))]
    [System.Xml.Serialization.XmlInclude(typeof(OccurrenceCountRange))]
    [System.Xml.Serialization.XmlInclude(typeof(EndDateRange))]
    public abstract class RecurrenceRange : BaseLevel, IComparable
    {
        private RangePattern _owner = null;
        /// <summary>
        /// Defaults to today's date at construction.
        /// </summary>
        private DateTime _startDate = DateTime.Today;

        [System.Xml.Serialization.XmlIgnore]
        public override bool NameSpecified
        {
            get
            {
                return false;
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public virtual RangePattern Owner
        {
            get { return _owner; }
            set { _owner = value; }
        }

        [System.Xml.Serialization.XmlIgnore]
        public virtual Recurrence Recurrence
        {
            // A hard cast, so reading this with an owner that is not a Recurrence throws
            // InvalidCastException.
            get { return (Recurrence)Owner; }
            set { Owner = value; }
        }

        [System.Xml.Serialization.XmlIgnore]
        public virtual DateTime StartDate 
        {
            get { return _startDate; }
            // Only the date part is kept, so 14:00 on a day is stored as midnight of that day.
            set { _startDate = value.Date; }
        }

        [System.Xml.Serialization.XmlElement(ElementName = "StartDate")]
        public virtual string XmlStartDate
        {
            // Written in round-trip form, so the DateTime's kind is carried in the text.
            get { return System.Xml.XmlConvert.ToString(_startDate, System.Xml.XmlDateTimeSerializationMode.RoundtripKind); }
            // Parsing through DateTimeOffset keeps the clock date as written in the text, ignoring
            // the offset instead of converting to local time.
            set { _startDate = DateTimeOffset.Parse(value).DateTime.Date; }
        }

        public virtual string ToString(RecurrencePattern pattern)
        {
            return "";
        }

        protected static string ToString(DateTime date)
        {
            return date.ToLongDateString();
        }

        public virtual bool Contains(DateTime date, RecurrencePattern pattern)
        {
            return false;
        }

        public virtual void IterateDates(DateTime start, RecurrencePattern pattern, DateIteration callback)
        {
        }

        public virtual void IterateDates(RecurrencePattern pattern, DateIteration callback)
        {
            // Walks from the range's own start date.
            IterateDates(StartDate, pattern, callback);
        }

        public virtual IList<DateTime> Dates(RecurrencePattern pattern)
        {
            var result = new List<DateTime>();

            // keepGoing is always true, so collection runs until the range's own iteration ends.
            IterateDates(pattern, delegate(DateTime dt, out bool keepGoing)
            {
                result.Add(dt);
                keepGoing = true;
            });

            return result;
        }

        public virtual DateTime? LastDate(RecurrencePattern pattern)
        {
            DateTime? result = null;

            var dates = Dates(pattern);
            if (dates.Count > 0)
            {
                result = dates[dates.Count - 1];
            }
            
            return result;
        }

        public override string ToString()
        {
            // The null pattern selects the overload that describes the range alone.
            return ToString((RecurrencePattern)null);
        }

        /// <summary>Assign properties from another instance of this type.</summary>
        public override void Assign(object source)
        {
            if (this != source)
            {
                base.Assign(source);

                var value = (RecurrenceRange)source;
                StartDate = value.StartDate;
            }
        }

        public override bool Equals(object obj)
        {
            RecurrenceRange range = obj as RecurrenceRange;

            if (range == null)
            {
                return false;
            }
            else if (this == obj)
            {
                return true;
            }
            else
            {
                // Ranges of different subclasses are equal here when their start dates match.
                return DateTime.Equals(this.StartDate, range.StartDate);
            }
        }

        public override int GetHashCode()
        {
            return this.StartDate.GetHashCode();
        }

        public virtual int CompareTo(object obj)
        {
            // Orders by start date only; a null argument or another type throws.
            var r = (RecurrenceRange)obj;

            return StartDate.CompareTo(r.StartDate);
        }
    }
}

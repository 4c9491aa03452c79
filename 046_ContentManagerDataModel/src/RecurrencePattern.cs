/*
 * Abstract base for the repeating rules a recurrence can use; the XmlInclude attributes let the
 * serializer write and read the listed subclasses through this type. Each pattern keeps a
 * back-reference to its owning RangePattern, and subclasses answer OccursOn and NextOccurrence
 * relative to a start date.
 */
using System;

namespace ContentManager.DataModel
{
    [Serializable]
    [System.Xml.Serialization.XmlInclude(typeof(DailyRecurrencePattern))]
    [System.Xml.Serialization.XmlInclude(typeof(WeeklyRecurrencePattern))]
    [System.Xml.Serialization.XmlInclude(typeof(MonthlyRecurrencePattern))]
    [System.Xml.Serialization.XmlInclude(typeof(YearlyRecurrencePattern))]
    [System.Xml.Serialization.XmlInclude(typeof(CustomRecurrencePattern))]
    [System.Xml.Serialization.XmlInclude(typeof(HourlyRecurrencePattern))]
    public abstract class RecurrencePattern : BaseLevel
    {
        private RangePattern _owner = null;

        [System.Xml.Serialization.XmlIgnore]
        public override bool NameSpecified
        {
            get
            {
                // Always false, so XmlSerializer leaves Name out of a pattern's XML.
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
            // Null when the owner is not a Recurrence.
            get { return Owner as Recurrence; }
            set { Owner = value; }
        }

        public virtual int CompareTo(object obj)
        {
            RecurrencePattern pattern = (RecurrencePattern)obj;

            // Patterns are ordered by their ToString text under invariant culture; a null argument
            // sorts before this.
            if (pattern != null)
                return String.Compare(ToString(), pattern.ToString(), StringComparison.InvariantCulture);
            else
                return 1;
        }

        public abstract DateTime NextOccurrence(DateTime after, DateTime startDate);
        public abstract bool OccursOn(DateTime date, DateTime startDate);
    }
}

/*
 * Weekly repeating rule stored as a list of day names, with an interval of 1 to 52 weeks counted
 * from the range's start date. The same list backs the parsed Days view, the XML array and a JSON
 * string for the database, so every form reads and writes one shared list. OccursOn checks the
 * weekday and the week interval, and NextOccurrence steps day by day until OccursOn agrees.
 * ToString, Equals and GetHashCode treat the days as an unordered set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using ContentManager.Util;
using ZalvaTro.Base;

namespace ContentManager.DataModel
{
    [Serializable]
    public class WeeklyRecurrencePattern : RecurrencePattern
    {
        private int _frequency = 1;
        private readonly List<string> _humanReadableDays = new List<string>();

        public virtual int Frequency
        {
            get { return _frequency; }
            set
            {
                if (value < 1 || value > 52)
                    throw new ArgumentOutOfRangeException("Frequency", value, "Frequency value must be in the range 1-52 (incl).");

                _frequency = value;
            }
        }

        [XmlIgnore]
        public virtual IEnumerable<DayOfWeek> Days
        {
            // Parsed on every read; names must match DayOfWeek names exactly, and an unknown name
            // throws when enumerated.
            get { return HumanReadableDays.Select(hrd => (DayOfWeek)Enum.Parse(typeof(DayOfWeek), hrd)); }
        }

        [XmlIgnore]
        public virtual string DbSerializableHumanReadableDays
        {
            get { return JsonListSerializer.Serialize(_humanReadableDays); }
            // Deserializes into the existing list rather than replacing it.
            set { JsonListSerializer.Deserialize(value, _humanReadableDays); }
        }
        
        [XmlElement("Days")]
        public virtual string[] SerializableDays
        {
            // Returns a copy, so changing the array does not change the pattern.
            get { return new List<string>(HumanReadableDays).ToArray(); }

            set
            {
                HumanReadableDays =
                    (value == null) ?
                    new List<string>() : new List<string>(value);
            }
        }

        [XmlIgnore]
        public virtual IList<string> HumanReadableDays
        {
            // The live list is returned, so edits to it change the pattern directly.
            get { return _humanReadableDays; }
            
            set
            {
                _humanReadableDays.Clear();

                if (value != null)
                    _humanReadableDays.AddRange(value);
            }
        }

        public override string ToString()
        {
            string result;
            // Example: Sunday, Monday and Wednesday every 2 weeks sort as Sunday, Monday,
            // Wednesday, then Sunday moves last, giving "every 2 weeks on Monday, Wednesday and
            // Sunday". With frequency 1 the text is "every Monday, Wednesday and Sunday". A lone
            // Sunday stays as it is.
            var selectedDays = Days.OrderBy(d => d).ToList();

            if (selectedDays.Any())
            {
                StringBuilder builder = new StringBuilder("every ");
                builder.Append(Frequency == 1 ? "" : $"{Frequency} weeks on ");
                
                // Sunday is equal to 0 so it gets reordered to the end
                if (selectedDays.Count > 1 && selectedDays[0] == DayOfWeek.Sunday)
                {
                    selectedDays.RemoveAt(0);
                    selectedDays.Add(DayOfWeek.Sunday);
                }

                var first = selectedDays.Take(selectedDays.Count - 1).ToList();
                var last = selectedDays.Last();

                if (first.Any())
                {
                    builder.Append(string.Join(", ", first));
                    builder.Append(" and ");
                }

                builder.Append(last);

                result = builder.ToString();
            }
            else
            {
                result = "(no days)";
            }

            return result;
        }

        public override DateTime NextOccurrence(DateTime after, DateTime startDate)
        {
            var result = DateTime.MaxValue;

            if (Days.Any())
            {	// if no days are selected, then to avoid an endless loop we just want to bail out now
                // The search starts the day after the date part of after, so a date is never its
                // own next occurrence, and OccursOn applies the frequency as well.
                result = after.Date;

                do
                {
                    result = result.AddDays(1);
                }
                while (!OccursOn(result, startDate));
            }

            return result;
        }

        public override bool OccursOn(DateTime date, DateTime startDate)
        {
            var result = Days.Contains(date.DayOfWeek);

            if (result && Frequency > 1)
            {
                // Weeks are whole 7-day blocks since startDate, not calendar weeks. Take startDate
                // on a Wednesday, frequency 2 and Monday selected. A Monday 5 days later is block
                // 0 and occurs, 12 days later is block 1 and does not, and 19 days later is block
                // 2 and occurs.
                var weeks = Math.Floor((date.Date - startDate.Date).TotalDays / 7);
                result = weeks % Frequency == 0d;
            }

            return result;
        }

        public override void Assign(object source)
        {
            if (this != source)
            {
                base.Assign(source);

                var value = (WeeklyRecurrencePattern)source;
                // Frequency goes through its range check, and the days are copied through an array
                // so the two patterns do not share a list.
                Frequency = value.Frequency;
                SerializableDays = value.SerializableDays;
            }
        }

        public override bool Equals(object obj)
        {
            WeeklyRecurrencePattern pat = obj as WeeklyRecurrencePattern;

            // Days compare as sets, so order and repeats do not matter.
            return 
                pat != null &&
                this.Frequency == pat.Frequency && 
                new HashSet<DayOfWeek>(Days).SetEquals(pat.Days);
        }

        public override int GetHashCode()
        {
            // Days are sorted before hashing, so the order in which they were stored does not
            // change the hash.
            return HashHelper.GetHashCode(Frequency, HashHelper.GetHashCode(Days.OrderBy(d => d)));
        }
    }
}

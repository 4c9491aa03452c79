/*
 * Merges events that have equal values in a chosen list of fields. The first event seen for each
 * combination of values is kept. Every later event with the same values has its other fields
 * appended onto that kept event, so the input events are modified in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ContentManager.DataModel;

namespace ZalvaTro.Download.LiveData
{
    public class DistinctEventCalculator
    {
        /// <summary>
        /// Field order matters, because position i of each key holds the value of field i.
        /// </summary>
        private readonly List<string> _distinctFields;
        
        public DistinctEventCalculator(IEnumerable<string> distinctFields)
        {
            _distinctFields = new List<string>(distinctFields);
        }

        private void PopulateKey(Event ev, string[] key)
        {
            for (int i = 0; i < key.Length; i++)
            {
                var fieldName = _distinctFields[i];
                var value = ev.Value(fieldName);
                key[i] = value;
            }
        }

        public List<Event> Calculated(IEnumerable<Event> events)
        {
            // The same key array is reused for every event, but a copy of it is stored as a dictionary key
            // only when a new entry is added.
            var distinctEvents = new Dictionary<string[], Event>(DistinctEventComparer.Instance);
            // The key length matches the field count, so PopulateKey fills every slot.
            var key = new string[_distinctFields.Count];
            foreach (var ev in events)
            {
                PopulateKey(ev, key);
                // The lookup compares keys element by element through DistinctEventComparer, not
                // by array reference.
                if (distinctEvents.TryGetValue(key, out var existingEvent))
                {
                    AppendValues(existingEvent, ev);
                }
                else
                {
                    // A copy of the reused key array is stored so that the next PopulateKey call
                    // does not change the key the dictionary holds.
                    distinctEvents[(string[])key.Clone()] = ev;
                }
            }
            
            // Holds one event per distinct key, and each one has gathered the values of its
            // duplicates.
            return new List<Event>(distinctEvents.Values);
        }

        private void AppendValues(Event existingEvent, Event newEvent)
        {
            var eventFieldNames = newEvent.FieldNames;

            foreach (var fieldName in eventFieldNames)
            {
                // Distinct fields are equal by definition, so only the other fields are appended.
                if (!_distinctFields.Contains(fieldName, Event.Comparer))
                {
                    // A null value is stored as an empty string.
                    var value = newEvent.Value(fieldName) ?? string.Empty;

                    existingEvent.AddValue(fieldName, value);
                }
            }
        }
    }

    internal class DistinctEventComparer : EqualityComparer<string[]>
    {
        public static readonly DistinctEventComparer Instance = new DistinctEventComparer();

        /// <summary>
        /// Arrays of different lengths are never equal.
        /// </summary>
        public override bool Equals(string[] x, string[] y)
        {
            if (x.Length != y.Length)
            {
                return false;
            }

            for (int i = 0; i < x.Length; i++)
            {
                if (!string.Equals(x[i], y[i], Event.Comparison))
                {
                    return false;
                }
            }

            return true;
        }

        public override int GetHashCode(string[] obj)
        {
            // Starts at 1 and, for each element, multiplies by 31 and adds the hash of the
            // lowercased element; a null element adds 0. For example, ["a", null] gives (31 +
            // h("a")) * 31.
            var hash = 1;
            foreach (var elem in obj)
            {
                hash = hash * 31 + (elem == null ? 0 : elem.ToLower().GetHashCode());
            }

            return hash;
        }
    }
}

/*
 * Holds one event as field-name/value pairs, with names matched case-insensitively under the
 * current culture. _values keeps the first value of each field, and _allValues, created only when
 * AddValue meets a second, different value, keeps every value of such a field in order. Reads with
 * an index above zero go to _allValues, while all other reads, Equals, hashing, ToString and XML
 * serialization use only the first values. The static helpers gather field names and values across
 * many events.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

namespace ContentManager.DataModel
{
	[Serializable]
	public class Event : ICloneable
	{
		public static readonly StringComparer Comparer = StringComparer.CurrentCultureIgnoreCase;
		public static readonly StringComparison Comparison = StringComparison.CurrentCultureIgnoreCase;
		/// <summary>
		/// First value per field. All single-value reads, Equals and the serialized form use only
		/// this dictionary.
		/// </summary>
		private readonly IDictionary<string, string> _values = new ConcurrentDictionary<string, string>(Comparer);
		/// <summary>
		/// Stays null until some field receives a second, different value; each array starts with
		/// the first value from _values.
		/// </summary>
		private Dictionary<String, String[]> _allValues;

		public string Value(String fieldName)
		{
			var i = -1;
			return Value(fieldName, ref i);
		}

		public int? Row { get; set; }

		public int? OriginalRow { get; set; }

		public string Value(String fieldName, ref int index)
		{
			if ( string.IsNullOrEmpty(fieldName) )
			{
				return null;
			}

			string value;
			// An index of zero or below always reads the first value. Above zero, an index past
			// the end wraps to 0: with values ["a","b","c"], index 3 becomes 0 and returns "a". A
			// field with no extra values also resets index to 0.
			if ( index > 0 )
			{
				String[] tmpValue;
				if ( _allValues != null && _allValues.TryGetValue(fieldName, out tmpValue) )
				{
					if ( tmpValue.Length == 0 )
					{
						index = 0;
						value = null;
					}
					else
					{
						if ( index >= tmpValue.Length )
						{
							index = 0;
						}

						value = tmpValue[index];
					}
				}
				else
				{
					index = 0;
					_values.TryGetValue(fieldName, out value);
				}
			}
			else
			{
				_values.TryGetValue(fieldName, out value);
			}

			return value;
		}

		public bool TryGetValue(String fieldName, out string value)
		{
			var i = -1;
			return TryGetValue(fieldName, out value, ref i);
		}

		public bool TryGetValue(String fieldName, out string value, ref int index)
		{
			if ( string.IsNullOrEmpty(fieldName) )
			{
				value = null;
				return false;
			}

			// Unlike Value, an out-of-range index does not wrap here: it returns false with a null
			// value.
			if ( index > 0 )
			{
				if ( _allValues != null &&
					 _allValues.TryGetValue(fieldName, out String[] values) &&
					 index < values.Length )
				{
					value = values[index];
					return true;
				}

				value = null;
				return false;
			}

			return _values.TryGetValue(fieldName, out value);
		}

		public void SetValue(String fieldName, String value)
		{
			if ( !string.IsNullOrEmpty(fieldName) )
			{
				_values[fieldName] = value;
			}
		}

		public override bool Equals(object obj)
		{
			if ( obj is not Event e )
			{
				return false;
			}

			// Only first values are compared; extra values, Row and OriginalRow do not affect
			// equality. Keys are looked up case-insensitively, while values are compared
			// ordinally.
			if ( _values.Count != e._values.Count )
			{
				return false;
			}

			//Note there is no guarantee that they loop in the same order
			foreach ( var kvp in _values ) //Check all values are the same
			{
				if ( !e._values.TryGetValue(kvp.Key, out var value) ||
					 !string.Equals(kvp.Value, value) )
				{
					return false;
				}
			}

			return true;
		}

		public int GetHashCodeWithRow()
		{
			return GetHashCodeInternal(true);
		}

		public override int GetHashCode()
		{
			return GetHashCodeInternal(false);
		}

		private int GetHashCodeInternal(bool includeRow)
		{
			// Field terms are summed, so the hash does not depend on enumeration order, matching
			// Equals. Keys are lowered so names differing only in case hash alike.
			int hashCode = 0;
			int prime = 63689;

			if ( includeRow ) 
			{
				if ( OriginalRow != null )
				{
					// Starting from 0, this makes the row's hash the seed that the field terms are
					// then added to.
					hashCode = hashCode * prime + OriginalRow.Value.GetHashCode();
				}
			}
			
			foreach ( var kvp in _values )
			{
				var key = kvp.Key;
				int entryHash = (key?.ToLower().GetHashCode() ?? 0) * 378551;

				var value = kvp.Value;
				entryHash += value?.GetHashCode() ?? 0;
				hashCode += entryHash;
			}

			return hashCode;
		}

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			bool first = true;
			foreach ( var kvp in _values )
			{
				if ( first )
				{
					first = false;
				}
				else
				{
					sb.Append(", ");
				}
				// For example, two fields give: [Name] = "Bob", [City] = "Oslo".
				sb.Append("[" + kvp.Key + "] = \"" + kvp.Value + "\"");
			}
			return sb.ToString();
		}

		public IEnumerable<string> AllValues(String fieldName)
		{
			if (_allValues == null ||
				!_allValues.TryGetValue(fieldName, out String[] values))
			{
				// A field without extra values yields exactly one element, which is null when the
				// field is absent.
				return Enumerable.Repeat(Value(fieldName), 1);
			}

			return values;
		}

		public void AddValue(string fieldName, string value)
		{
			AddValue(fieldName, value, false);
		}

		public void AddDistinctValue(string fieldName, String value)
		{
			AddValue(fieldName, value, true);
		}

		private void AddValue(String fieldName, String value, bool requireDistinct)
		{
			if ( _values.ContainsKey(fieldName) )
			{
				// A value equal to the current first value is never added. Trace: adding "x" then
				// "y" to field c gives [x, y]; adding "y" again gives [x, y, y], or leaves [x, y]
				// unchanged in the distinct variant; adding "x" changes nothing.
				if ( _values[fieldName] != value )
				{
					if ( _allValues == null )
					{
						_allValues = new Dictionary<string, string[]>(Comparer)
						{
							{ fieldName, new[] { _values[fieldName] } }
						};
					}

					if ( _allValues.TryGetValue(fieldName, out string[] values) )
					{
						if ( !requireDistinct || !Array.Exists(values, testValue => testValue == value) )
						{
							// Array.Resize creates a new array, so it must be stored back into the
							// dictionary for the change to be kept.
							System.Array.Resize(ref values, values.Length + 1);
							values[values.Length - 1] = value;
							_allValues[fieldName] = values;
						}
					}

					else
					{
						// _allValues exists for other fields but not yet this one, so the array is
						// seeded with the first value before the new one.
						_allValues[fieldName] = new[] { _values[fieldName], value };
					}
				}
			}
			else
			{
				// A new field only sets the first value. An empty field name is dropped by
				// SetValue.
				SetValue(fieldName, value);
			}
		}

		public bool HasFieldName(string fieldName)
		{
			return _values.ContainsKey(fieldName);
		}

		public ICollection<string> FieldNames
		{
			get
			{
				return _values.Keys;
			}
		}

		public static IEnumerable<string> UniqueFieldNames(IEnumerable<Event> events)
		{
			if ( events != null )
			{
				// Names differing only in case count once, and the result is sorted with the same
				// case-insensitive comparer. A null input gives an empty sequence.
				var result = events.SelectMany(ev => ev.FieldNames)
								   .Distinct(Comparer)
								   .OrderBy(f => f, Comparer)
								   .ToList();
				return result;
			}
			return Enumerable.Empty<string>();
		}

		public static IEnumerable<String> UniquePublicFieldNames(IEnumerable<Event> events)
		{
			// Fields starting with "_zalvatro", in any case, are left out.
			var result = UniqueFieldNames(events).Where(field => !field.StartsWith("_zalvatro", Comparison))
												 .ToList();
			return result;
		}

		public static List<string> UniqueValues(IEnumerable<Event> events, String fieldName)
		{
			List<string> res = new List<string>();
			if ( events != null && !String.IsNullOrEmpty(fieldName) )
			{
				foreach ( var ev in events )
				{
					var v = ev.Value(fieldName);
					// Only first values are gathered. Empty ones are skipped, duplicates are
					// matched case-sensitively, and order follows the first occurrence.
					if ( !String.IsNullOrEmpty(v) && !res.Contains(v) )
					{
						res.Add(v);
					}
				}
			}
			return res;
		}

		[XmlArray("Values")]
		public virtual SerializableKeyValuePair<string, string>[] SerializableValues
		{
			get
			{
				var result = new SerializableKeyValuePair<string, String>[_values.Count];
				int i = 0;
				foreach ( var kvp in _values )
				{
					result[i++] = new SerializableKeyValuePair<string, string>(kvp.Key, kvp.Value);
				}
				return result;
			}
			set
			{
				// Replaces all first values. A null array leaves the event empty, and _allValues
				// is left as it was.
				_values.Clear();
				if ( value != null )
				{
					foreach ( var v in value )
					{
						_values[v.Key] = v.Value;
					}
				}
			}
		}

		protected virtual void Assign(Event source)
		{
			if ( this != source )
			{
				Row = source.Row;
				OriginalRow = source.OriginalRow;
				_values.Clear();
				foreach ( String fieldName in source.FieldNames )
				{
					SetValue(fieldName, source.Value(fieldName));
				}
				// The dictionary is new, but its value arrays are the same instances as in the
				// source.
				_allValues = source._allValues == null ? null : new Dictionary<string, string[]>(source._allValues, source._allValues.Comparer);
			}
		}

		public object Clone()
		{
			Event clone = new Event();
			clone.Assign(this);
			return clone;
		}
	}
}

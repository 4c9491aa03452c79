/*
 * Keeps a one-to-one dictionary by holding two Dictionary instances, one from key to value and one
 * from value to key, and updating both on each add, remove, clear and indexer set. Lookups by key
 * read the forward map and lookups by value read the inverse map, so both directions are hash
 * lookups. Enumeration, copying, Count and pair containment all go through the forward map. Keys
 * and values must each be unique, because each one is a dictionary key in one of the two maps.
 */
using System;
using System.Collections.Generic;

namespace ContentManager.DataModel
{
    public class BidiMap<TKey, TValue> : IDictionary<TKey, TValue>
    {
        readonly Dictionary<TKey, TValue> map;
        readonly Dictionary<TValue, TKey> inverse;

        public BidiMap()
        {
            map = new Dictionary<TKey, TValue>();
            inverse = new Dictionary<TValue, TKey>();
        }

        /// <summary>
        /// Copies every pair into both maps; two source keys sharing one value make the inverse Add
        /// throw ArgumentException, so the constructor fails.
        /// </summary>
        public BidiMap(IDictionary<TKey, TValue> dictionary) : this()
        {
            foreach(KeyValuePair<TKey, TValue> pair in dictionary)
            {
                map.Add(pair.Key, pair.Value);
                inverse.Add(pair.Value, pair.Key);
            }
        }

        public void Add(TKey key, TValue value)
        {
            map.Add(key, value);
            inverse.Add(value, key);
        }

        public bool ContainsKey(TKey key)
        {
            // Dictionary.ContainsValue is a linear scan, so this check costs O(n) rather than one
            // hash lookup; the same holds for ContainsValue below.
            return map.ContainsKey(key) && inverse.ContainsValue(key);
        }

        public bool ContainsValue(TValue value)
        {
            return map.ContainsValue(value) && inverse.ContainsKey(value);
        }

        public ICollection<TKey> Keys => map.Keys;

        public bool Remove(TKey key)
        {
            // A missing key returns false.
            TValue val;
            if (!map.TryGetValue(key, out val)) return false;
            return map.Remove(key) && inverse.Remove(val);
        }

        /// <summary>
        /// A value that is not present makes the inverse indexer throw KeyNotFoundException, unlike
        /// the key overload, which returns false.
        /// </summary>
        public bool Remove(TValue value)
        {
            TKey key = inverse[value];
            return inverse.Remove(value) && map.Remove(key);
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            return map.TryGetValue(key, out value);
        }

        public bool TryGetKey(TValue value, out TKey key)
        {
            return inverse.TryGetValue(value, out key);
        }

        /// <summary>
        /// The inverse map's keys are the same set as the forward map's values.
        /// </summary>
        public ICollection<TValue> Values => inverse.Keys;

        public TValue this[TKey key]
        {
            get { return map[key]; }
            set
            {
                // Re-pointing a key drops its old value from the inverse map, and a value taken
                // from another key drops that key from the forward map.
                TValue oldVal;
                // For example, with a→1 and b→2, setting this[a] = 2 removes 1 from the inverse
                // map and b from the forward map, which leaves only a→2 in both.
                if (map.TryGetValue(key, out oldVal)) inverse.Remove(oldVal);
                TKey otherKey;
                if (inverse.TryGetValue(value, out otherKey)) map.Remove(otherKey);
                map[key] = value;
                inverse[value] = key;
            }
        }

        /// <summary>
        /// Mirrors the key indexer, keyed by value: setting this[v] = k first unlinks v's old key
        /// and k's old value, so the pairing stays one-to-one.
        /// </summary>
        public TKey this[TValue val]
        {
            get { return inverse[val]; }
            set
            {
                TKey oldKey;
                if (inverse.TryGetValue(val, out oldKey)) map.Remove(oldKey);
                TValue otherVal;
                if (map.TryGetValue(value, out otherVal)) inverse.Remove(otherVal);
                inverse[val] = value;
                map[value] = val;
            }
        }

        public void Add(KeyValuePair<TKey, TValue> item)
        {
            map.Add(item.Key, item.Value);
            inverse.Add(item.Value, item.Key);
        }

        public void Clear()
        {
            map.Clear();
            inverse.Clear();
        }

        public bool Contains(KeyValuePair<TKey, TValue> item)
        {
            // Checks that the key and the value are paired with each other.
            return ((ICollection<KeyValuePair<TKey, TValue>>)map).Contains(item);
        }

        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
        {
            ((ICollection<KeyValuePair<TKey, TValue>>)map).CopyTo(array, arrayIndex);
        }

        public int Count => map.Count;

        public bool IsReadOnly => false;

        /// <summary>
        /// Removes only when the exact pair is present, so a matching key that is bound to a
        /// different value is left in place.
        /// </summary>
        public bool Remove(KeyValuePair<TKey, TValue> item)
        {
            return Contains(item) && map.Remove(item.Key) && inverse.Remove(item.Value);
        }

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            return ((IEnumerable<KeyValuePair<TKey, TValue>>)map).GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return map.GetEnumerator();
        }
    }
}

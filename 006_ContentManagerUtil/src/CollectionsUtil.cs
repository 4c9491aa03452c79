/*
 * Stateless static helpers for arrays, lists, dictionaries, observable collections, flag enums and
 * trees. They cover shallow and per-element copies, in-place random shuffles, dictionary
 * comparison and merging, conversions that turn empty into null, and a lazy depth-first walk. Each
 * method stands alone. The two shuffles draw their indexes from ThreadSafeRandom, and SetItems
 * builds on AddRange.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace ContentManager.Util
{
    public static class CollectionsUtil
    {
        public static T[] Clone<T>(T[] value)
        {
            // Shallow copy: the new array holds the same element references, and null in gives
            // null out.
            return (value != null) ? (T[])value.Clone() : null;
        }

        public static T[] DeepClone<T>(T[] value) where T : ICloneable
        {
            if (value == null)
            {
                return null;
            }

            var target = new T[value.Length];

            for (var i = 0; i < target.Length; i++)
            {
                // Each element's own Clone is called, so a null element throws
                // NullReferenceException; an empty array gives a new empty array.
                target[i] = (T)value[i].Clone();
            }
            return target;
        }

        public static void Swap<T>(ref T left, ref T right)
        {
            T temp = left;
            left = right;
            right = temp;
        }

        public static void Shuffle<T>(IList<T> list)
        {
            var n = list.Count;
            // Works from the end: each pass swaps position n with an index k from Next(n + 1), so
            // for 3 items n takes 2 then 1. Lists of 0 or 1 items are left unchanged.
            while (n > 1)
            {
                n--;
                var k = ThreadSafeRandom.ThisThreadsRandom.Next(n + 1);
                var value = list[k];
                list[k] = list[n];
                list[n] = value;
            }
        }

        public static int[] RandomArray(int size)
        {
            var result = SequentialArray(size);

            // Walks i from the last index down to 0, swapping with j from Next(i + 1). Because
            // only swaps are done, the result still holds each of 0..size-1 exactly once.
            for (var i = result.Length - 1; i >= 0; i--)
            {
                var j = ThreadSafeRandom.Next(i + 1);
                var temp = result[i];
                result[i] = result[j];
                result[j] = temp;
            }
            return result;
        }

        public static int[] SequentialArray(int size)
        {
            // A size of zero gives an empty array; a negative size makes the allocation throw.
            var result = new int[size];
            for (var i = 0; i < result.Length; i++)
            {
                result[i] = i;
            }
            return result;
        }

        public static bool DictsMatch
            (IDictionary<string, string> a,
            IDictionary<string, string> b)
        {
            // Example: null against {} gives true, and null against {x=1} gives false.
            if (a == null || b == null)
            {
                // Null and empty dictionaries match each other
                return ((a == null || a.Keys.Count == 0)
                    && (b == null || b.Keys.Count == 0));
            }
            // With equal counts, finding every key of a in b is enough to show the key sets are
            // the same when both use the same key comparer, so b is not walked separately.
            if (a.Keys.Count != b.Keys.Count)
            {
                return false;
            }

            foreach (var item in a)
            {
                string valueB;
                bool hasB = b.TryGetValue(item.Key, out valueB);
                if (!hasB)
                {
                    return false;
                }
                // Values are compared with ZalvaTro.Base.Text.StringsMatch under current-culture
                // rules, and the first mismatch returns false.
                if (!ZalvaTro.Base.Text.StringsMatch(item.Value, valueB, StringComparison.CurrentCulture))
                {
                    return false;
                }
            }
            return true;
        }


        /// <summary>
        /// Clears the collection and then adds the given items, one at a time.
        /// </summary>
        public static void SetItems<T>(this ObservableCollection<T> collection, IEnumerable<T> items)
        {
            if (collection == null)
            {
                throw new ArgumentNullException(nameof(collection));
            }
            // Clear runs before items is checked, so a null items leaves the collection empty
            // instead of throwing as AddRange would.
            collection.Clear();
            if (items != null)
            {
                collection.AddRange(items);
            }
        }

        public static void AddRange<T>(this ObservableCollection<T> collection, IEnumerable<T> items)
        {
            if (collection == null)
            {
                throw new ArgumentNullException(nameof(collection));
            }
            if (items == null)
            {
                throw new ArgumentNullException(nameof(items));
            }

            // Each item goes through Add, so observers get one change notification per item rather
            // than one for the whole batch.
            foreach (var i in items)
            {
                collection.Add(i);
            }
        }

        public static T[] NullOrArray<T>(IEnumerable<T> collection)
        {
            // Null and empty both give null; otherwise a new array is returned. The source is
            // enumerated twice, once by Any and once by ToArray.
            if (collection == null || !collection.Any())
            {
                return null;
            }
            return collection.ToArray();
        }

        public static void SetRange<TKey, TValue>
            (this IDictionary<TKey, TValue> source,
            IDictionary<TKey, TValue> collection)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }
            if (collection == null)
            {
                throw new ArgumentNullException(nameof(collection));
            }

            foreach (var i in collection)
            {
                // Indexer assignment adds new keys and overwrites existing ones, so values from
                // collection win, and keys found only in source are kept.
                source[i.Key] = i.Value;
            }
        }

        public static IEnumerable<T> AsNullIfEmpty<T>(this IEnumerable<T> items)
        {
            // Same rule as NullOrArray, but the original sequence reference is returned instead of
            // a copy.
            if (items != null && items.Any())
            {
                return items;
            }
            return null;
        }


        public static void WriteNonEmptyValues<TKey>
            (IDictionary<TKey, string> dict,
            IEnumerable<KeyValuePair<TKey, string>> collection)
        {
            if (dict == null)
            {
                throw new ArgumentNullException(nameof(dict));
            }
            if (collection == null)
            {
                throw new ArgumentNullException(nameof(collection));
            }

            foreach (var keyValue in collection)
            {
                // Null or empty values are skipped, so they never overwrite an existing entry; for
                // example a pair a="" leaves dict[a] as it was.
                if (!string.IsNullOrEmpty(keyValue.Value))
                {
                    dict[keyValue.Key] = keyValue.Value;
                }
            }
        }

        public static bool IsNullOrEmpty<T>(this IEnumerable<T> items)
        {
            if (items == null)
            {
                return true;
            }
            return !items.Any();
        }

        public static string[][] DictionaryToArray(IEnumerable<KeyValuePair<string, string>> value)
        {
            // Each pair becomes a two-element array { key, value }; a null value argument makes
            // Select throw ArgumentNullException.
            return value.Select(kv => new string[]{ kv.Key, kv.Value }).ToArray();
        }


        public static void WriteArrayToDictionary(string[][] array, Dictionary<string, string> dict)
        {
            if (array != null)
            {
                // Only indexes 0 and 1 of each row are read: extra columns are ignored, a shorter
                // row throws IndexOutOfRangeException, and a later duplicate key overwrites an
                // earlier one.
                foreach (var kv in array)
                {
                    var key = kv[0];
                    var value = kv[1];
                    dict[key] = value;
                }
            }
        }


        /// <summary>
        /// Returns a stream of the values of the .NET <see cref="Enum"/> being passed in,
        /// literally of the form { (flags &amp; e) == e }.
        /// </summary>
        /// <typeparam name="T">Enum type.</typeparam>
        /// <param name="flags">List of .NET Enums being passed to the method.</param>
        /// <returns>A stream of the .NET <see cref="Enum">flags</see> ANDd
        /// with all possible values for the given T.</returns>
        /// <code>
        /// enum Simple
        /// {
        ///     A = 0,
        ///     B = 1,
        ///     C = 2,
        ///     D = 4,
        /// }
        /// 
        /// Simple e = Simple.C | Simple.D;
        /// 
        /// foreach (Simple d in CollectionsUtil.TrueBits(e))
        /// {
        ///     // yields Simple.A, Simple.C and Simple.D.
        /// }
        /// </code>
        public static IEnumerable<Enum> TrueBits(Enum flags)
        {
            foreach (Enum value in Enum.GetValues(flags.GetType()))
            {
                // HasFlag holds when every bit of value is set in flags, so a zero-valued member
                // is yielded whatever flags is, and a member with several bits is yielded only if
                // all of them are set.
                if (flags.HasFlag(value))
                {
                    yield return value;
                }
            }
        }

        // iterate over treestructure
        public static IEnumerable<T> DepthFirstItems<T>(T root, Func<T, IEnumerable<T>> selector)
        {
            // Children are inserted at the front in their given order, which gives pre-order: for
            // root R with children A and B, and C under A, the yield order is R, A, C, B. The walk
            // is lazy, and selector runs on a node just before that node is yielded.
            var items = new List<T>() { root };
            do
            {
                // remove the first item from the items-to-process list
                var item = items[0];
                items.RemoveAt(0);
                // locate the items of the item
                IEnumerable<T> childItems = selector(item);
                // A null child sequence is treated as a leaf.
                if (childItems != null)
                {
                    // add sub items at the front of the items list
                    items.InsertRange(0, childItems);
                }
                // return the stripped item
                yield return item;
            }
            while (items.Count > 0);
        }

    }
}

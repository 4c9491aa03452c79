/*
 * Extension methods copy entries between a SerializableDictionary and any IDictionary in either
 * direction, and treat a null source as empty.
 */
using System.Collections.Generic;
using ContentManager.Util;

namespace ContentManager.Services {

    public static class SerializableDictionaryUtils {
        public static void FromSerializableDictionary<TKey, TValue>(this SerializableDictionary<TKey, TValue> source, IDictionary<TKey, TValue> target) {
            if (target == null) {
                throw new System.ArgumentNullException(nameof(target));
            }
            // Clearing first leaves the target holding only the source's entries.
            target.Clear();
            if (source != null) {
                foreach (var pair in source) {
                    target.Add(pair.Key, pair.Value);
                }
            }
        }

        /// <summary>
        /// A null input gives an empty dictionary, not null.
        /// </summary>
        public static SerializableDictionary<TKey, TValue> ToSerializableDictionary<TKey, TValue>(this IDictionary<TKey, TValue> dictionary) {
            var result = new SerializableDictionary<TKey, TValue>();
            if (dictionary != null) {
                foreach (var pair in dictionary) {
                    result.Add(pair.Key, pair.Value);
                }
            }
            return result;
        }
    }
};

using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text;
using System.Xml.Serialization;
using ContentManager.Util;
using ZalvaTro.Base;

namespace ContentManager.DataModel
{
    /// <summary>
    /// Support class to handle semantic operations for query strings including serialization.
    /// </summary>
    [Serializable]
    public class QueryContainer : BaseLevel
    {
        /// <summary>
        /// Readonly: the Pairs setter and deserializers change this dictionary's contents rather
        /// than replace it.
        /// </summary>
        private readonly IDictionary<String, String> _pairs = new Dictionary<String, String>();
        #region Serialization

        /// <summary>
        /// Performance gain - Overridden to avoid the computation of a percentage-encoded name
        /// </summary>
        [XmlIgnore]
        public override Boolean NameSpecified
        {
            get { return false; }
        }

        /// <summary>
        /// Creates a query container instance from a string, processing name value pairs as appropriate.
        /// </summary>
        /// <param name="query">The raw string that defines the query</param>
        /// <returns>An instance that contains the name-value pairs of a query, as unescaped data,
        /// or null if the string is empty.</returns>
        public static QueryContainer FromString(String query)
        {
            QueryContainer result;

            if (String.IsNullOrEmpty(query))
            {
                result = null;
            }
            else
            {
                // Uri.Query includes a leading '?', so FromUri relies on this strip.
                if (query[0] == DynamicUrl.QuerySeparator)
                {
                    // The string begins with a ? that should be removed
                    query = query.Substring(1);
                }

                result = new QueryContainer();
                // Empty segments, as in "a=1&&b=2", and segments without exactly one name/value
                // separator, like "flag" or "a=b=c", are dropped.
                String[] pairs = query.Split(DynamicUrl.QueryPairSeparator);
                for (int i = 0; i < pairs.Length; ++i)
                {
                    String[] bits = pairs[i].Split(DynamicUrl.NameValueSeparator);
                    if (bits.Length == 2)
                    {
                        // We assume that the query string provided contains escaped data and unescape it so
                        // that we can pass it along.
                        String name = Uri.UnescapeDataString(bits[0]);
                        String value = Uri.UnescapeDataString(bits[1]);
                        // A repeated name keeps its last value, so "a=1&a=2" yields a=2.
                        result.Pairs[name] = value;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Creates a QueryContainer from a NameValueCollection
        /// </summary>
        /// <param name="collection">Collection containing name value pairs</param>
        /// <returns>New QueryContainer instance</returns>
        public static QueryContainer FromNameValueCollection(NameValueCollection collection)
        {
            QueryContainer result = new QueryContainer();
            // NameValueCollection joins repeated values with commas; a null key would make the
            // indexer assignment throw.
            foreach (string key in collection.Keys)
            {
                result.Pairs[key] = collection[key];
            }

            return result;
        }

        /// <summary>
        /// Compiles the name-value-pairs into a query string.
        /// </summary>
        /// <param name="keyValueSeparator">The string placed between a name and its value</param>
        /// <param name="pairSeparator">The string that separates query string name/value pairs</param>
        /// <returns>The joined pairs, or an empty string if there are none.</returns>
        public String ToString(String keyValueSeparator, String pairSeparator)
        {
            // Keys and values are written as-is with no escaping, so output is not guaranteed to
            // parse back through FromString.
            StringBuilder sb = new StringBuilder();

            if (Pairs != null)
            {
                String prefix = String.Empty;
                foreach (KeyValuePair<String, String> pair in Pairs)
                {
                    sb.Append(prefix);
                    sb.Append(pair.Key);
                    sb.Append(keyValueSeparator);
                    sb.Append(pair.Value);
                    prefix = pairSeparator;
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Overridden to provide a more debug-friendly value.
        /// </summary>
        /// <returns>A readable string</returns>
        public override string ToString()
        {
            return ToString("=", ", ");
        }

        /// <summary>
        /// Parses and returns the query string from this URI.
        /// </summary>
        /// <param name="uri">The parent URI to process</param>
        /// <returns>Null if the URI has no query string. Otherwise the result of FromString.</returns>
        public static QueryContainer FromUri(Uri uri)
        {
            // A URI with no query gives an empty Query, so this returns null.
            return FromString(uri.Query);
        }
        #endregion

        /// <summary>
        /// Gets and sets the specified dictionary. You cannot set a null property value.
        /// </summary>
        [XmlIgnore]
        [ExternalProperty("property_pairs")]
        public IDictionary<String, String> Pairs
        {
            get { return _pairs; }
            set { this.ProcessDictionaryChange(_pairs, value); }
        }

        /// <summary>
        /// Gets and sets a serializable representation of the dictionary
        /// </summary>
        [XmlIgnore]
        public virtual String DbSerializablePairs
        {
            get
            {
                // This property is for serialization to the database, not for display purposes.
                return JsonDictionarySerializer.Serialize(_pairs);
            }

            set
            {
                // This property is for serialization from the database, not for display purposes.
                JsonDictionarySerializer.Deserialize(value, _pairs);
            }
        }

        /// <summary>
        /// Gets and sets the serializable representation of the <see cref="Pairs"/> dictionary.
        /// </summary>
        [XmlArray("Pairs")]
        public SerializableKeyValuePair<string, string>[] SerializedPairs
        {
            get
            {
                IDictionary<String, String> baseValue = Pairs;
                // Sized from Count and then filled by key order, so the array matches the
                // dictionary one to one.
                SerializableKeyValuePair<string, string>[] result = new SerializableKeyValuePair<string, string>[baseValue.Count];
                Int32 ndx = 0;
                foreach (String key in baseValue.Keys)
                {
                    SerializableKeyValuePair<string, string> skv =
                        new SerializableKeyValuePair<string, string>(key, baseValue[key]);
                    result[ndx] = skv;
                    ++ndx;
                }
                return result;
            }
            set
            {
                // Entries are added onto any existing pairs; a key present twice throws.
                if (value == null) return;

                foreach (SerializableKeyValuePair<string, string> skv in value)
                {
                    _pairs.Add(skv.Key, skv.Value);
                }
            }
        }

        /// <summary>
        /// Standard implementation of an object copy for non-null sources.
        /// Uses <see cref="BaseLevel.Assign"/> to copy the builtin type variable
        /// data followed by the discrete property data.
        /// </summary>
        /// <param name="source">The object to make a copy of</param>
        public override void Assign(Object source)
        {
            if (this == source) return; // No work needed

            base.Assign(source);

            QueryContainer sourceQ = (QueryContainer)source;
            // Without cloning both objects share the source dictionary's data according to
            // ProcessDictionaryChange.
            this.Pairs = Cloning ? this.CloneDictionary(sourceQ.Pairs) : sourceQ.Pairs;
        }

        /// <summary>
        /// Standard override of Equals
        /// </summary>
        /// <param name="obj">An object to compare to this one</param>
        /// <returns>true if the the supplied value is equivalent to this value</returns>
        public override bool Equals(object obj)
        {
            QueryContainer qc = obj as QueryContainer;
            return (qc != null && EqualsHelpers.DictionaryEquals(Pairs, qc.Pairs));
        }

        /// <summary>
        /// Static version of <see cref="Object.Equals(Object)"/> that can deal with null arguments.
        /// </summary>
        /// <param name="qc1">The first object to compare</param>
        /// <param name="qc2">The second object to compare</param>
        /// <returns>True if both values are null or if the two non-null values are equal.</returns>
        public static Boolean Equals(QueryContainer qc1, QueryContainer qc2)
        {
            // The object cast makes this call the instance override instead of recursing into this
            // static overload.
            return (qc1 == null && qc2 == null) || (qc1 != null && qc2 != null && qc1.Equals((object)qc2));
        }

        /// <summary>
        /// Returns the number of pairs in this query.
        /// </summary>
        public virtual Int32 Count
        {
            get
            {
                return _pairs.Count;
            }
        }

        /// <summary>
        /// Standard override of GetHashCode
        /// </summary>
        /// <returns>43 XORed with the hash code of the pairs</returns>
        public override int GetHashCode()
        {
            // Must stay consistent with Equals: both rely only on Pairs.
            return 43 ^ EqualsHelpers.DictionaryGetHashCode(Pairs);
        }
    }
}

/*
 * Data format for JSON sources, defined by a query string and the kind of query to run. Equality,
 * hashing and copying all use exactly these two fields.
 */
using System;
using ContentManager.Util;

namespace ContentManager.DataModel
{
    [ExternalProperty(105)]
    public class JsonDataFormat : DataFormat
    {
        private JsonDataFormatQueryType _queryType;
        private string _query;

        public JsonDataFormat()
        { }

        [ExternalProperty("property_queryType")]
        [System.Xml.Serialization.XmlIgnore]
        public virtual JsonDataFormatQueryType QueryType
        {
            get { return _queryType; }
            set { _queryType = value; }
        }

        /// <summary>
        /// The enum itself is kept out of XML. This property writes the enum name, and reading
        /// falls back to SelectToken through EnumUtils.Convert.
        /// </summary>
        [System.Xml.Serialization.XmlElement("QueryType")]
        public virtual string SerializableQueryType
        {
            get { return QueryType.ToString(); }
            set { _queryType = EnumUtils.Convert(this, value, JsonDataFormatQueryType.SelectToken); }
        }

        /// <summary>
        /// Blank or whitespace-only input is stored as null, so Query never holds an empty string.
        /// </summary>
        [ExternalProperty("property_query")]
        public virtual string Query
        {
            get { return _query; }
            set { _query = (string.IsNullOrWhiteSpace(value) ? null : value); }
        }

        #region Overrides

        /// <summary>
        /// Gives "JSON" without a query. With type SelectToken and query $.items it gives "JSON:
        /// SelectToken: $.items".
        /// </summary>
        public override string ToString()
        {
            string str = "JSON";
            if (!string.IsNullOrWhiteSpace(_query))
            {
                str += ": " + _queryType.ToString() + ": " + _query;
            }
            return str;
        }

        /// <summary>
        /// Requires the exact same runtime type, so a subclass instance never equals a plain
        /// JsonDataFormat even with matching fields.
        /// </summary>
        public override bool Equals(object that)
        {
            if (this == that) return true;

            bool result = false;
            var thatFormat = that as JsonDataFormat;
            if (thatFormat != null && thatFormat.GetType() == this.GetType())
            {
                result = string.Equals(Query, thatFormat.Query) && this.QueryType == thatFormat.QueryType;
            }

            return result;
        }

        public override int GetHashCode()
        {
            return ZalvaTro.Base.HashHelper.GetHashCode(Query, QueryType);
        }

        /// <summary>
        /// Copies base state first; the cast throws InvalidCastException if source is not a
        /// JsonDataFormat.
        /// </summary>
        public override void Assign(object source)
        {
            if (this == source) return;
            base.Assign(source);
            var json = (JsonDataFormat)source;
            Query = json.Query;
            QueryType = json.QueryType;
        }
        #endregion

    }
}

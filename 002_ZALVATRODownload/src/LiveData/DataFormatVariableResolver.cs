/*
 * Lets player variables override a data format for one label. A variable named after the label can
 * pick the format kind, and more variables scoped to the label can set the XML XPath or the JSON
 * query and query type. Every variable name is the label, a dot and a fixed suffix, so a blank
 * label turns off all overrides. Resolve first picks the format object, either a fresh one built
 * from the type variable or the original, then applies the overrides for its kind to that object
 * in place and returns it.
 */
using ContentManager.DataModel;
using ZalvaTro.Download.Context;

namespace ZalvaTro.Download.LiveData
{
    public static class DataFormatVariableResolver
    {
        /// <summary>
        /// Suffixes appended to the label to form variable names; for example, label "Feed1" gives
        /// "Feed1.DataFormatType".
        /// </summary>
        private const string DataFormatType = "DataFormatType";
        private const string XmlDataFormatXPath = "XmlDataFormatXPath";
        private const string JsonDataFormatQuery = "JsonDataFormatQuery";
        private const string JsonDataFormatQueryType = "JsonDataFormatQueryType";

        /// <summary>
        /// Accepted values of the type variable, compared case-insensitively, so "XML" also selects
        /// the XML format.
        /// </summary>
        private const string XmlDataFormat = "xml";
        private const string CsvDataFormat = "csv";
        private const string RssDataFormat = "rss";
        private const string JsonDataFormat = "json";

        public static DataFormat Resolve(DataFormat originalDataFormat, IPlayerContext context, string label)
        {
            // Without a context no variable can override anything.
            if (context == null)
                return originalDataFormat;

            // If the type variable names a known kind, a new default object replaces the original,
            // so no settings of the original carry over. Otherwise the caller's original object
            // itself is changed below.
            var newDataFormat = originalDataFormat;
            if (TryRetrieveDataFormatFromVariables(context, label, out var dataFormatFromVariable))
            {
                newDataFormat = dataFormatFromVariable;
            }

            // Only XML and JSON formats have further overrides; CSV and RSS formats are returned
            // as chosen.
            if (newDataFormat is ContentManager.DataModel.XmlDataFormat xmlFormat)
            {
                var variableName = GetComputedVariableName(label, XmlDataFormatXPath);
                if (!string.IsNullOrWhiteSpace(variableName) &&
                    context.TryGetVariableValue(variableName, out var variableValue))
                {
                    xmlFormat.XPath = variableValue;
                }
            }

            if (newDataFormat is ContentManager.DataModel.JsonDataFormat jsonFormat)
            {
                var variableName = GetComputedVariableName(label, JsonDataFormatQuery);
                if (!string.IsNullOrWhiteSpace(variableName) &&
                    context.TryGetVariableValue(variableName, out var variableValue))
                {
                    jsonFormat.Query = variableValue;
                }

                // The query type changes only when the value parses as "token" or "xpath"; any
                // other value leaves the current setting.
                variableName = GetComputedVariableName(label, JsonDataFormatQueryType);
                if (!string.IsNullOrWhiteSpace(variableName) &&
                    context.TryGetVariableValue(variableName, out variableValue) &&
                    TryParseJsonDataFormatQueryType(variableValue, out var queryType))
                {
                    jsonFormat.QueryType = queryType;
                }
            }

            return newDataFormat;
        }

        private static bool TryRetrieveDataFormatFromVariables(IPlayerContext context, string label, out DataFormat dataFormat)
        {
            dataFormat = null;
            var variableName = GetComputedVariableName(label, DataFormatType);
            // An unrecognised type value leaves dataFormat null, so the method returns false and
            // Resolve keeps the original.
            if (context != null && !string.IsNullOrEmpty(variableName) && context.TryGetVariableValue(variableName, out var dataFormatType))
            {
                if (XmlDataFormat.Equals(dataFormatType, System.StringComparison.InvariantCultureIgnoreCase))
                {
                    dataFormat = new ContentManager.DataModel.XmlDataFormat();
                }
                else if (CsvDataFormat.Equals(dataFormatType, System.StringComparison.InvariantCultureIgnoreCase))
                {
                    dataFormat = new ContentManager.DataModel.CsvDataFormat();
                }
                else if (JsonDataFormat.Equals(dataFormatType, System.StringComparison.InvariantCultureIgnoreCase))
                {
                    dataFormat = new ContentManager.DataModel.JsonDataFormat();
                }
                else if (RssDataFormat.Equals(dataFormatType, System.StringComparison.InvariantCultureIgnoreCase))
                {
                    dataFormat = new ContentManager.DataModel.RssDataFormat();
                }
            }
            return dataFormat != null;
        }

        /// <summary>
        /// Returns null for a null, empty or whitespace label, and callers treat that as having no
        /// variable to read.
        /// </summary>
        private static string GetComputedVariableName(string label, string variableNameSuffix)
        {
            return !string.IsNullOrWhiteSpace(label)
                ? $"{label}.{variableNameSuffix}"
                : null;
        }

        private static bool TryParseJsonDataFormatQueryType(string queryTypeText, out ContentManager.DataModel.JsonDataFormatQueryType result)
        {
            ContentManager.DataModel.JsonDataFormatQueryType? queryType = null;
            if (queryTypeText != null)
            {
                // Lowercased first, so "Token" and "TOKEN" also match.
                switch (queryTypeText.ToLowerInvariant())
                {
                    case "token":
                        queryType = ContentManager.DataModel.JsonDataFormatQueryType.SelectToken;
                        break;
                    case "xpath":
                        queryType = ContentManager.DataModel.JsonDataFormatQueryType.XPath;
                        break;
                }
            }

            // On failure, result holds the enum's default value and the caller must not use it.
            result = queryType ?? default(ContentManager.DataModel.JsonDataFormatQueryType);
            return queryType.HasValue;
        }
    }
}

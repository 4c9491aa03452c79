/*
 * Turns JSON text into Events, either directly or, when the format asks for an XPath query, by
 * converting the JSON to XML and handing it to XmlDataParser. The query is first run through an
 * Evaluator against a LiveDataContainer built from the player context. Without XPath, a JSONPath
 * query selects tokens, and with no query or "." the root token is used. Each JSON object becomes
 * one Event whose properties become fields, and an array expands to one Event per item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ZalvaTro.Download.Context;
using ZalvaTro.Download.LiveData;
using ZalvaTro.Download.Cache;
using System.IO;
using ContentManager.DataModel;
using System.Xml;
using static Logging;
using ZalvaTro.Download.Markup;

namespace ZalvaTro.Download.Parsers {
    public class JsonDataParser : DataParser {
        protected JsonDataFormat _format;

        private readonly IPlayerContext _context;
        private readonly IFileRetriever _fileRetriever;
        /// <summary>
        /// The container is created once per parser from the context and is reused for every query
        /// evaluation.
        /// </summary>
        private readonly LiveDataContainer _container;

        public JsonDataParser(JsonDataFormat format, IPlayerContext context, IFileRetriever fileRetriever) {
            _format = format;
            _context = context;
            _fileRetriever = fileRetriever;
            _container = new LiveDataContainer(context);
        }

        /// <summary>
        /// Only JSON objects produce fields; any other token, such as a number inside an array, is
        /// logged and leaves the event empty. Nested objects and arrays are stored as their JSON
        /// text.
        /// </summary>
        private static void PopulateEventFromJToken(JToken token, Event ev) {
            var jObject = token as JObject;
            if (jObject != null) {
                foreach(var tokenProperty in jObject) {
                    string property = tokenProperty.Value?.ToString();
                    // JToken.ToString renders booleans as "True" or "False", so they are lowered
                    // to "true" or "false".
                    if (property != null && tokenProperty.Value.Type == JTokenType.Boolean) { // whilst this can occur, it won't be converted straight into a string
                        property = property.ToLower();
                    }
                    ev.SetValue(tokenProperty.Key, property);
                }
            } else {
                Logging.Logger.Warn($"JsonDataParser: Can't populate Live Data item from token of type {token.GetType().Name}. Ignoring.");
            }
        }

        public virtual async Task<List<Event>> ParsedDataAsync(string json) {
            return await ParsedDataAsync(json, _format.Query, _format.QueryType, _context, _fileRetriever, _container);
        }

        public override async Task<List<Event>> ParsedDataFromStreamAsync(Stream urlStream) {
            string json;
            using(StreamReader sr = new StreamReader(urlStream)) {
                // The whole stream is read synchronously before parsing starts, and disposing the
                // reader also closes the stream.
                json = sr.ReadToEnd();
            }
            return await ParsedDataAsync(json);
        }

        public static async Task<List<Event>> ParsedDataAsync(string json, string query, JsonDataFormatQueryType queryType, IPlayerContext context, IFileRetriever fileRetriever, LiveDataContainer container) {
            List<Event> result = new List<Event>();
            // Every branch below is decided by the evaluated query, not by the raw one.
            var tidiedQuery = String.IsNullOrEmpty(query) ? null : new Evaluator().Value(query, container);

            if (String.IsNullOrWhiteSpace(json)) {
                if (Logging.IsDebugEnabled) {
                    Logging.Logger.Debug("Expected a valid JSON feed, but an empty string was provided to the JSON live data parser.");
                }
            }
            // Provision for evaluation as ([token].)xpath;
            else if (!string.IsNullOrEmpty(tidiedQuery) && queryType == JsonDataFormatQueryType.XPath) {
                XmlDocument xmlDocument;
                try {
                    xmlDocument = JsonConvert.DeserializeXmlNode(json, "root");
                }
                catch (JsonSerializationException) {
                    // the JSON may be an array - wrap it in an object.
                    xmlDocument = JsonConvert.DeserializeXmlNode("{\"object\":" + json + "}", "array");
                }
                // For [1,2] the fallback document is
                // <array><object>1</object><object>2</object></array>, so each array item becomes
                // its own element for the XPath query to select.
                result = await XmlDataParser.ParsedDataAsync(xmlDocument, null, tidiedQuery, true, true, context, fileRetriever, container, null, null);
            }
                // The default usage of JSON, with no query
            else {
                JToken token = JToken.Parse(json);

                // Provision for evaluation as ([token].)jsonpath;
                if (!String.IsNullOrEmpty(tidiedQuery) && tidiedQuery != ".") {
                    // Any query other than "." is treated as a JSONPath expression.
                    result = ProcessJsonPath(token, tidiedQuery);
                }
                    // A custom way to process no path at all (empty path is not legal)
                else if (token != null) {
                    // An empty query or "." uses the root token: an array gives one Event per
                    // item, and anything else gives a single Event.
                    JArray tokenArray = token as JArray;
                    if (tokenArray != null) {
                        ProcessArray(result, tokenArray);
                    }
                    else {
                        // A root that is not an object still adds one empty Event here.
                        ProcessItem(result, token);
                    }
                }
            }

            return result;
        }

        private static void ProcessItem(List<Event> result, JToken token) {
            Event ev = new Event();
            PopulateEventFromJToken(token, ev);
            result.Add(ev);
        }

        private static void ProcessArray(List<Event> result, JArray tokenArray) {
            foreach(JToken item in tokenArray) {
                Event ev = new Event();
                PopulateEventFromJToken(item, ev);
                result.Add(ev);
            }
        }

        /// <summary>
        /// If the path selects exactly one token and that token is an array, the array's items are
        /// expanded. So "$.items" on {"items":[{"a":1},{"a":2}]} gives two Events, and so does
        /// "$.items[*]". Otherwise each selected token becomes one Event, and arrays among several
        /// results are not expanded.
        /// </summary>
        private static List<Event> ProcessJsonPath(JToken token, string path) {
            List<Event> result = new List<Event>();
            if(token != null) {
                var pathResult = token.SelectTokens(path);
                if(pathResult != null) {
                    // If a path token returns a single result, and that result is an array, return all the items in the array as events.
                    if(pathResult.Count() == 1) {
                        var jArray = pathResult.First() as JArray;
                        if(jArray != null) {
                            ProcessArray(result, jArray);
                            return result;
                        }
                    }

                    foreach(var token1 in pathResult) {
                        ProcessItem(result, token1);
                    }
                }
                else {
                    Logging.Logger.Warn($"JsonDataParser: SelectToken path \"{path}\" yielded no token. Ignoring.");
                }
            }
            return result;
        }
    }
}

/*
 * Turns a dynamic content URL into the parts that later requests read, then writes the matching
 * data for that content to a stream. The host becomes the content name, the path selects what to
 * produce, and the query supplies options such as `_format`, `cost`, `flatten`, `Filter` and
 * `Sort`. A subclass looks up the content and calls one of the protected helpers: map data (route,
 * features, locations, cost), category XML, a live data retriever, or a variable's value. All
 * parsing happens once in the constructor, and the helpers only read the resulting readonly
 * fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ContentManager.DataModel;
using static ContentManager.DataModel.FloorData;
using ZalvaTro.Download.Context;
using ZalvaTro.Download.LiveData;
using ZalvaTro.Download.Wayfinding;
using ZalvaTro.Wayfinding;
using static Logging;

namespace ZalvaTro.Download
{
    /// <summary>
    /// Holds the parsed URL state shared by the map, live data, category and variable helpers; it
    /// has no public way to run a request itself.
    /// </summary>
    public abstract class ContentDataRetrieverBase
    {
        /// <summary>
        /// Resolved form of the dynamic URL; it is kept mainly so error messages can show the full
        /// address.
        /// </summary>
        private readonly Uri _uri;
        private readonly string _contentName;
        /// <summary>
        /// Null when the URL path is just "/", so every path-driven helper either throws or
        /// substitutes its own default path.
        /// </summary>
        private readonly string _path;
        /// <summary>
        /// Query arguments read through `TryGetArgValue`; `MapDataRetriever` and
        /// `MapMarkerQueryProcessor` also receive the whole container.
        /// </summary>
        private readonly QueryContainer _query;
        private readonly IPlayerContext _context;
        private readonly IDownloadService _downloadService;
        /// <summary>
        /// Defaults to true; only the "_zalvatro_disablefiltering" URL argument can change it, and
        /// only when its value parses as a bool.
        /// </summary>
        private readonly bool _isFilteringEnabled=true;

        private enum FormatKind
        {
            Xml,
            Json,
        }

        /// <summary>
        /// Validates in this order: `downloadService`, an empty host name, then
        /// `context.DataHelper`. Any failure throws before the object exists. `context` itself is
        /// dereferenced without a null check.
        /// </summary>
        public ContentDataRetrieverBase(DynamicUrl url, IPlayerContext context, IDownloadService downloadService)
        {
            if (downloadService == null) 
                throw new ArgumentNullException("downloadService");
            _downloadService = downloadService;

            _uri = DynamicUrlUtil.ToUri(url, context);
            _contentName = _uri.Host;
            if (string.IsNullOrEmpty(_contentName))
            {
                throw new ArgumentException("Empty name in content URL " + _uri);
            }
            if (context.DataHelper == null)
            {
                throw new ArgumentException("DataHelper not assigned.");
            }

            string path = _uri.AbsolutePath;
            // For example, a path of "/route" is stored as is, while "/" becomes null.
            _path = (path == "/") ? null : path;
            _query = QueryContainer.FromNameValueCollection(DynamicUrlUtil.QueryCollection(url, context));

            _context = context;
            // The raw query value may itself be dynamic, so it is resolved against the context
            // before parsing. "true" disables filtering; "false" or an unparsable value leaves the
            // default.
            if (url.Query.TryGetValue("_zalvatro_disablefiltering", out var val) &&
                bool.TryParse(DynamicUrlValueUtil.Value(val, context), out bool _val))
            {
                _isFilteringEnabled = !_val;
            }
        }

        protected string ContentName
        {
            get { return _contentName; }
        }

        protected IPlayerContext Context
        {
            get { return _context; }
        }

        #region Map Data
        /// <summary>
        /// Dispatches on the first path segment, matched case-insensitively. "route", "features"
        /// and "cost" compute routes from the query's markers; "locations" does not. The chosen
        /// renderer writes to `stream`, which must be writable.
        /// </summary>
        protected void WriteMapData(MapContent mc, Stream stream)
        {
            if (string.IsNullOrEmpty(_path))
            {
                throw new InvalidOperationException("Can't retrieve map content data: No path specified.");
            }
            // Splitting "/route/" gives ["route"], because empty entries are dropped. A path such
            // as "//" leaves no segments and is rejected just below.
            string[] components = _path.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (components == null || components.Length == 0)
            {
                throw new InvalidOperationException("Can't retrieve map content data: No path specified.");
            }

            // A draw behavior given in the query overrides the floor data's own setting.
            // `AllPaths` is used only when there is neither floor data nor a query value.
            MultiplePathDrawBehavior? multiplePathDrawBehavior = MapDataRetriever.PathDrawBehaviorFromArguments(_query);
            MultiplePathDrawBehavior pathDrawBehavior = mc.FloorData?.PathDrawBehavior ?? MultiplePathDrawBehavior.AllPaths;
            if (multiplePathDrawBehavior.HasValue)
            {
                pathDrawBehavior = multiplePathDrawBehavior.Value;
            }

            MapDataRetriever retriever = new MapDataRetriever(mc, _context);
            // The retriever's default cost comparer is replaced only when the query supplies one.
            var costGenerator = MapDataRetriever.CostComparerFromArguments(_query);
            if (costGenerator != null)
            {
            retriever.CostComparer= costGenerator;
            }

            // The renderer is disposed even when rendering throws or the path is unrecognized.
            using (MapDataRenderer renderer= CreateMapDataRenderer(retriever))
            {
                switch (components[0].ToLowerInvariant())
                {
                    case "route":
                        var routes= RetrieverRoutes(retriever, pathDrawBehavior);
                        // Only the first computed route is rendered; `RetrieverRoutes` has already
                        // thrown if there were none.
                        renderer.RenderRoute(new RoutePointEnumerator(routes.First()), stream);
                        break;

                    case "features":
                        var featureRoutes= RetrieverRoutes(retriever, pathDrawBehavior);
                        renderer.RenderFeatures(new RoutePointEnumerator(featureRoutes.First()), stream);
                        break;
                    case "locations":
                       
                         // The `cost` query flag decides whether location output includes cost
                         // data.
                         renderer.RenderLocations(stream, WantCostArgValue);
                      break;
                    case "cost":
                        var costRoutes = RetrieverRoutes(retriever, pathDrawBehavior);
                        renderer.RenderCost(costRoutes.First(), stream);
                        break;
                    default:
                        throw new InvalidOperationException("Can't retrieve content data: unrecognized path '" + _path + "'");
                }
            }
        }
      
        MapDataRenderer CreateMapDataRenderer(MapDataRetriever retriever)
        {
            // Chooses JSON only for an explicit `_format=json` (any case); every other case
            // produces XML.
            if (FormatArgValue== FormatKind.Json)
            {
                return new MapDataJsonRenderer(retriever);
            }
            else
            {
                return new MapDataXmlRenderer(retriever);
            }
        }

        /// <summary>
        /// Returns false with a null value when the query has no pair collection, so callers can
        /// rely on `value` only when the result is true.
        /// </summary>
        bool TryGetArgValue(string key, out string value)
        {
            if (_query?.Pairs == null)
            {
                value = null;
                return false;
            }
            return _query.Pairs.TryGetValue(key, out value);
        }

        /// <summary>
        /// `Enum.TryParse` is case-insensitive here, so "JSON" and "json" both give Json. An
        /// unknown value such as "csv" logs a warning and falls back to Xml.
        /// </summary>
        FormatKind FormatArgValue
        {
            get
            {
                FormatKind format= FormatKind.Xml;
                if (TryGetArgValue("_format",out string formatValue))
                {
                    if (!Enum.TryParse<FormatKind>(formatValue, true, out format))
                    {
                        Logger.Warn("ContentDataRetriever: Didn't understand _format value \""+ formatValue + "\". Ignoring.");
                        format = FormatKind.Xml;
                    }
                }
                return format;
            }
        }

        /// <summary>
        /// False unless `cost` parses as a bool. On a parse failure `TryParse` leaves `cost` false
        /// and only a warning is logged.
        /// </summary>
        bool WantCostArgValue
        {
            get
            {
                bool cost = false;
                if (TryGetArgValue("cost", out string costValue))
                {
                    if (!bool.TryParse(costValue, out cost))
                {
                        Logger.Warn("ContentDataRetriever: Didn't understand cost value \"" + costValue + "\". Ignoring.");
                    }                       
                }
                return cost;
            }
        }

        /// <summary>
        /// Resolves the query's map markers to locations and asks the retriever for routes between
        /// them. Throws `ArgumentException` when no markers match or no route results.
        /// </summary>
        private IEnumerable<Route> RetrieverRoutes(MapDataRetriever retriever, MultiplePathDrawBehavior pathDrawBehavior)
        {
            MapMarkerQueryProcessor processor = new MapMarkerQueryProcessor(retriever.Content, retriever.Context, _downloadService);
            if (!processor.TryGetMarkersFromArguments(_query, out IEnumerable<GeneratedMapMarkerData> assets))
            {
                throw new ArgumentException("Map route query " + _query + " returned no assets.");
            }
            if (Logger.IsDebugEnabled)
            {
                // Counting happens only when debug logging is on, so the extra enumeration of
                // `assets` is skipped otherwise.
                if (assets.Count() > 1)
                {
                    Logger.Debug("Map route query " + _query + " returned " + assets.Count() + " assets. Using first only.");
                }
            }
            // The list is materialized once, so `retriever.Routes` gets a stable set of locations
            // rather than a lazy query.
            var locations = assets.Select(x => x.Location.ToImpl()).ToList();
            var routes = retriever.Routes(locations, retriever.CostComparer, pathDrawBehavior);
            // An empty route set is rejected here, which makes `First()` in `WriteMapData` safe.
            if (!routes.Any())
            {
                throw new ArgumentException("Map route query " + _query + " did not yield a route.");
            }

            return routes;
        }
        #endregion

        #region Live Data
        /// <summary>
        /// Builds and configures a live data retriever but does not start it; the caller subscribes
        /// to its events and starts it.
        /// </summary>
        protected LiveDataRetriever CreateLiveDataRetriever(IDataRetrieverProperties elc)
        {
            // Called only to validate the path. Its field list is discarded here and recomputed
            // when rows are rendered, so a bad path throws before a retriever is created.
            GetFieldNames();
            var retriever = _downloadService.CreateLiveDataRetriever(elc, _context, null);
            // The retriever's own filtering default is touched only when the URL disabled
            // filtering.
            if (!_isFilteringEnabled)
            {
                retriever.IsFilteringEnabled = _isFilteringEnabled;
            }

            // Query keys are "Filter" and "Sort" here; whether matching ignores case depends on
            // the query container.
            if (TryGetArgValue("Filter", out string value))
            {
                retriever.Filter = LiveDataRetriever.FilterFromArgument(value);
            }

            if (TryGetArgValue("Sort", out string sortValue))
            {
                retriever.SortRules = ZalvaTro.Download.LiveData.LiveDataRetriever.SortRulesFromArgument(sortValue);
            }

            return retriever;
        }

        /// <summary>
        /// The first segment must be "rows" (case-insensitive under the current culture). A null
        /// path counts as "rows". Returns null when no field list follows, which the renderer
        /// receives as "no field restriction".
        /// </summary>
        protected string[] GetFieldNames()
        {
            string path = string.IsNullOrEmpty(_path) ? "rows" : _path;
            string[] components = path.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (components == null || components.Length == 0)
            {
                throw new InvalidOperationException("Can't retrieve live data: No path specified.");
            }
            if (!string.Equals(components[0], "rows", StringComparison.CurrentCultureIgnoreCase))
            {
                throw new InvalidOperationException("Can't retrieve content data: unrecognized path '" + path + "'");
            }

            // Only the second segment is used; any later segments are ignored.
            if (components.Length > 1)
            {
                // EXAMPLE     dynamicfeed://Events/rows/Artists,Titles,Descriptions
                return components[1].Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            }
            else
            {
                // Default to writing all rows
                return null;
            }
        }
        #endregion

        #region ContentCategory
        /// <summary>
        /// Path defaults to "contents" and must start with it. `flatten` defaults to true, and an
        /// unparsable value also gives true. Output is always XML, whatever `_format` says.
        /// </summary>
        protected void WriteCategory(Content category, Stream stream)
        {
            string path = string.IsNullOrEmpty(_path) ? "contents" : _path;
            string[] components = path.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (components == null || components.Length == 0)
            {
                throw new InvalidOperationException("Can't retrieve Category data: No path specified.");
            }
            if (!string.Equals(components[0], "contents", StringComparison.CurrentCultureIgnoreCase))
            {
                throw new InvalidOperationException("Can't retrieve content data: unrecognized path '" + path + "'");
            }

            // Determine if we should flatten the returned values.
            bool flatten = true;
            if (TryGetArgValue("flatten", out string flattenValue))
            {
                if (!bool.TryParse(flattenValue, out flatten))
                {
                    Logger.Warn("ContentDataRetriever.WriteCategory: Didn't understand flatten value \"" + flattenValue + "\". Defaulting to true.");
                    flatten = true;
                }
            }

            // A category with no schedulable occurrence, or whose chosen occurrence is not a
            // `ScheduledCategory`, ends here with an `InvalidOperationException`.
            var scheduled = FindScheduledCategory(category);
            if (scheduled == null)
            {
                throw new InvalidOperationException($"Can't retrieve scheduled category for {category}.");
            }
            var renderer = new CategoryXmlRenderer { Flatten = flatten };
            renderer.RenderCategory(scheduled, stream);
        }

        /// <summary>
        /// With several occurrences, it returns the first that has no recurrences. Otherwise,
        /// including the single-occurrence case, it returns the first occurrence. Each result is
        /// cast with `as`, so a non-category occurrence gives null.
        /// </summary>
        private ScheduledCategory FindScheduledCategory(Content category)
        {
            var scheduled = _context.DataHelper.FindScheduledOccurrences(category);
            if (scheduled.Count > 1)
            {
                // Worst case: several scheduled occurrences
                foreach (ScheduledContent sc in scheduled)
                {
                    if (sc.Recurrences == null || !sc.Recurrences.Any())
                    {
                        // No recurrences is pretty safe bet
                        return sc as ScheduledCategory;
                    }
                }
            }
            // Worst case gives the first scheduled category we find, e.g. if there are no recurrences
            return scheduled.FirstOrDefault() as ScheduledCategory;
        }
        #endregion

        #region Variable
        /// <summary>
        /// True when the URL host is "_variable" (any case); the variable helpers below throw
        /// otherwise.
        /// </summary>
        protected bool IsVariable
        {
            get
            {
                return _contentName.Equals("_variable", StringComparison.CurrentCultureIgnoreCase);
            }
        }

        private void AssertIsVariable()
        {
            if (!IsVariable)
            {
                throw new InvalidOperationException("Content URL " + _uri + " is not a variable URL.");
            }
        }

        public string VariableName
        {
            get
            {
                AssertIsVariable();
                // For a path of "/Speed/extra" this gives "Speed". A null path gives null, which
                // `VariableValue` treats as a missing name.
                return _path?.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries).FirstOrDefault();
            }
        }

        /// <summary>
        /// Always returns a readable stream positioned at 0. It is empty when the name is missing
        /// or the variable is unknown; both cases only log a warning. A found value is written as
        /// UTF-8.
        /// </summary>
        protected Stream VariableValue()
        {
            MemoryStream value = new MemoryStream();
            string variableName = VariableName;
            if (!string.IsNullOrEmpty(variableName))
            {
                if (_context.TryGetVariableValue(variableName, out string variableValue))
                {
                    // Note that we can't distinguish between a variable with no value and a variable with a null value.
                    byte[] stringBytes = System.Text.Encoding.UTF8.GetBytes(variableValue ?? string.Empty);
                    value.Write(stringBytes, 0, stringBytes.Length);
                }
                else
                {
                    Logger.Warn($"ContentDataRetriever: variable \"" + variableName + "\" was not found.");
                }
            }
            else
            {
                Logger.Warn($"ContentDataRetriever: path specified a variable, but no variable name was given.");
            }
            // Rewinding is needed because the write above leaves the position at the end of the
            // data.
            value.Position = 0;
            return value;
        }
        #endregion
    }

}

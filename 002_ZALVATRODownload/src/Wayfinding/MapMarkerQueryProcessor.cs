/*
 * Builds generated map markers from query arguments in two ways: from explicit
 * MarkerX/MarkerY/MarkerName coordinate sets, and from attribute filters matched against the
 * floor's assets. TryGetMarkersFromArguments runs the coordinate pass first, then blocks on the
 * asynchronous asset pass, and both append to one list. The asset pass first turns each
 * non-marker, non-system argument into an (attribute index, value) clause, fetching live data for
 * dynamic-URL values. It then keeps each asset whose attributes satisfy every clause. Both passes
 * take marker formatting from the same MapContent and its FloorData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ContentManager.DataModel;
using ContentManager.Util;
using ZalvaTro.Download.Context;
using ZalvaTro.Wayfinding;

namespace ZalvaTro.Download.Wayfinding
{
	public class MapMarkerQueryProcessor
	{
		#region Member Variables

		private readonly MapContent _content;
		private readonly FloorData _floorData;
		private readonly IPlayerContext _context;
		private readonly IDownloadService _downloadService;

		private const string ArgumentKeyMarkerX = "MarkerX";
		private const string ArgumentKeyMarkerY = "MarkerY";
		private const string ArgumentKeyMarkerName = "MarkerName";
		private const string ArgumentKeyMarkerText = "MarkerText";

		#endregion // Member Variables

		#region Constructor

		/// <summary>
		/// content must be non-null because its FloorData is read here; only downloadService is
		/// checked, and context is stored without a check.
		/// </summary>
		public MapMarkerQueryProcessor(MapContent content, IPlayerContext context, IDownloadService downloadService)
		{
			_content = content;
			_floorData = content.FloorData;
			_context = context;
			_downloadService = downloadService ?? throw new ArgumentNullException(nameof(downloadService));
		}

		#endregion // Constructors

		#region Public Methods

		/// <summary>
		/// Keys starting with an underscore are left out of the attribute filter, so they never
		/// abort the asset query as unknown attributes.
		/// </summary>
		private static bool IsSystemArgument(string key)
		{
			return key != null && key.StartsWith("_");
		}

		/// <summary>
		/// Attempts to parse &lt;MarkerX&gt;, &lt;MarkerY&gt;, and &lt;MarkerName&gt;
		/// into query results. Returns false if all attempts fail or if the
		/// collection is empty.
		/// </summary>	
		public bool TryGetMarkersFromArguments(QueryContainer arguments, out IEnumerable<GeneratedMapMarkerData> result)
		{
			// A null or empty argument set and a reset request both yield null and so a false
			// return.
			if (arguments == null || arguments.Count == 0)
			{
				result = null;
			}
			else if (MapDataRetriever.IsResetRequest(arguments))
			{
				result = null;
			}
			else
			{
				var markers = new List<GeneratedMapMarkerData>();		
				GetMarkersFromXyArguments(arguments, markers);
				// This call runs to completion before the result is computed, so all asset markers
				// are present in the list.
				System.Threading.Tasks.Task.Run(() => GetMarkersFromAssetQuery(arguments, markers)).GetAwaiter().GetResult();
				// An empty list is turned into null, so the method returns true only when at least
				// one marker was built.
				result = (markers.Count > 0) ? markers : null;
			}
		
			return (result != null);
		}

		#endregion // Public Methods

		#region Non-Public Methods

		private void GetMarkersFromXyArguments(QueryContainer arguments, List<GeneratedMapMarkerData> markers)
		{
			// Gather x,y,text

			foreach (var pairKey in arguments.Pairs.Keys)
			{
				// The prefix match allows several coordinate markers, such as MarkerX, MarkerX1
				// and MarkerX2. A suffix that is not an integer, as in MarkerXpos, is skipped. The
				// matching Y and Name keys are then built from the constants plus the same suffix.
				if (pairKey.StartsWith(ArgumentKeyMarkerX, StringComparison.CurrentCultureIgnoreCase))
				{
					var suffix = (pairKey.Length == ArgumentKeyMarkerX.Length) ? string.Empty : pairKey.Substring(ArgumentKeyMarkerX.Length);
					if (string.IsNullOrEmpty(suffix) || int.TryParse(suffix, out _))
					{
						var xKey = ArgumentKeyMarkerX + suffix;
						var yKey = ArgumentKeyMarkerY + suffix;
						var nameKey = ArgumentKeyMarkerName + suffix;

						var marker = MarkerFromXyArguments(arguments, xKey, yKey, nameKey);
						if (marker != null)
						{
							markers.Add(marker);
						}
					}
				}
			}
		}

		private GeneratedMapMarkerData MarkerFromXyArguments(QueryContainer arguments, string markerXKey, string markerYKey, string markerNameKey)
		{		
			GeneratedMapMarkerData result = null;
			
			// All three keys must be present; if any is missing, no marker is made for that
			// suffix.
			if (arguments == null || !arguments.Pairs.ContainsKey(markerXKey) || !arguments.Pairs.ContainsKey(markerYKey) || !arguments.Pairs.ContainsKey(markerNameKey))
			{
				// Skip only silently if all are missing. If some are missing,
				// just ignore the whole thing silently.
			}
			else
			{
				var xText = arguments.Pairs[markerXKey];
				var yText = arguments.Pairs[markerYKey];

				// X and Y co-oordinates must both be valid numbers or we skip it.
				
				if (I18n.TryParseDouble(xText, out var x) && I18n.TryParseDouble(yText, out var y))
				{
					var location = new ContentManager.DataModel.MapLocation(x, y);
					var marker = new GeneratedMapMarkerData
					{
						Location = location,
						StaticValue = Uri.UnescapeDataString(arguments.Pairs[markerNameKey])
					};
					marker.Format = _content.FindMarkerTextFormat();
					result = marker;
				}
			}
			
			return result;
		}

		/// <summary>
		/// Markers from this pass are appended after any coordinate markers already in the shared
		/// list.
		/// </summary>
		private async System.Threading.Tasks.Task GetMarkersFromAssetQuery(QueryContainer arguments, List<GeneratedMapMarkerData> markers)
		{
			// Gather query

			var query = await OptimizeQueryAsync(arguments);
			
			// A null query means an argument named no floor attribute, so no asset markers are
			// added at all.
			if (query == null)
			{
				return;
			}

			// Determine if the marker text is a specific value or
			// if we attempt to fetch from a specific attribute
			
			string markerValueText, markerValueAttributeName;
			
			// Here MarkerName names an attribute to read from each asset, unlike the coordinate
			// pass, where it is literal text. MarkerText gives literal text. Without either, the
			// content's MarkerFieldName is used.
			if (arguments.Pairs.ContainsKey(ArgumentKeyMarkerName))
			{
				markerValueAttributeName = Uri.UnescapeDataString(arguments.Pairs[ArgumentKeyMarkerName]);
				markerValueText = null;
			}
			else if (arguments.Pairs.ContainsKey(ArgumentKeyMarkerText))
			{
				markerValueAttributeName = null;
				markerValueText = Uri.UnescapeDataString(arguments.Pairs[ArgumentKeyMarkerText]);
			}
			else
			{
				markerValueAttributeName = _content.MarkerFieldName;
				markerValueText = null;
			}
			
			// Compile markers and append

			var additionalMarkers = MarkersFromAssetQuery(query, markerValueText, markerValueAttributeName);
			if (additionalMarkers != null)
			{
				markers.AddRange(additionalMarkers);
			}
		}

		/// <summary>
		/// Optimize query down to a list of keyed indices that can be used
		/// to rapidly search through assets. This should find just those
		/// keys that match an assets attributes, escaped and split on OR.
		///
		/// Ex. ?Route=FF|SW&SecuritySide=Land --> [AttributeIndex1:FF|SW, AttributeIndex2:Land]
		/// </summary>
		private async System.Threading.Tasks.Task<IEnumerable<Tuple<int, string>>> OptimizeQueryAsync(QueryContainer arguments)
		{
			var result = new List<Tuple<int, string>>();

			foreach (var pairKey in arguments.Pairs.Keys)
			{
				// Prefix matching also skips numbered variants such as MarkerY2.
				if (pairKey.StartsWith(ArgumentKeyMarkerX, StringComparison.CurrentCultureIgnoreCase) ||
					pairKey.StartsWith(ArgumentKeyMarkerY, StringComparison.CurrentCultureIgnoreCase) ||
					pairKey.StartsWith(ArgumentKeyMarkerName, StringComparison.CurrentCultureIgnoreCase) ||
					pairKey.StartsWith(ArgumentKeyMarkerText, StringComparison.CurrentCultureIgnoreCase) ||
					IsSystemArgument(pairKey))
				{
					continue;
				}
				
				var attributeIndex = _floorData.IndexOfAttribute(pairKey);
				
				if (attributeIndex < 0)
				{
					// If this key is not an attribute on the assets, the whole query is ignored.

					Logging.Logger.Warn($"MapContent: argument '{pairKey}' was not found in floor data attributes, so query will be ignored.");
					// A single unknown key discards the whole query, even clauses that were
					// already built.
					return null;
				}
				
				var value = arguments.Pairs[pairKey];

				if (value == null)
				{
					// A key with a null value adds no clause, so it does not restrict assets.
					continue;
				}
				
				value = Uri.UnescapeDataString(value);
				try
				{
					value = await ConvertQueryArgumentValueAsync(value);
					if (value != null)
					{
						result.Add(new Tuple<int, string>(attributeIndex, value));
					}
				}
				catch (Exception e)
				{
					// A failed conversion drops only this clause, and the remaining keys are still
					// processed.
					Logging.Logger.Error($"Couldn't convert query argument value '{value}'", e);
				}
			}

			return result;
		}

		/// <summary>
		/// A plain value is returned unchanged. A value with the dynamic content prefix is
		/// downloaded and parsed as XML rows, and the first field of the first row becomes the
		/// clause value. Null is returned when there are no rows or fields.
		/// </summary>
		private async System.Threading.Tasks.Task<string> ConvertQueryArgumentValueAsync(string value)
		{
			if (!value.StartsWith(DynamicUrl.ContentPrefix))
			{
				return value;
			}

			var url = new DynamicUrl(value);
			
			// Perform fetch

			using var downloader = new DynamicUrlDownloader(url, _context, _downloadService);
			
			var fetchResult = downloader.Execute();
			var format = new XmlDataFormat("//Row");
			var parser = new Parsers.XmlDataParser(format, _context);

			var events = await parser.ParsedDataFromStreamAsync(fetchResult.Stream);

			if (events.Count == 0)
			{
				Logging.Logger.Warn("Live data query returned no rows.");
				return null;
			}
			
			var evt = events[0];

			if (evt.FieldNames.Count == 0)
			{
				Logging.Logger.Warn("Live data query row returned no fields.");
				return null;
			}
			
			if (evt.FieldNames.Count > 1)
			{
				Logging.Logger.Warn("Live data query row returned multiple fields. Using first field fetched, which is not deterministic.");
			}
			
			var firstField = System.Linq.Enumerable.First(evt.FieldNames);
			
			return LiveData.EventUtil.ValueI18n(evt, firstField, _context);
		}

		/// <summary>
		/// An empty query yields no markers, so the asset pass adds nothing unless at least one
		/// filter clause survived. Each matching asset gives one marker at its location. The
		/// marker's Source event carries the asset's attributes.
		/// </summary>
		private IEnumerable<GeneratedMapMarkerData> MarkersFromAssetQuery(IEnumerable<Tuple<int, string>> query, string markerValueText, string markerValueAttributeName)
		{
			var result = new List<GeneratedMapMarkerData>();

			if (query == null || (!System.Linq.Enumerable.Any(query)))
			{
				return result; // empty
			}
			
			// One dictionary is reused for every asset and cleared before each fill.
			var assetAttributes = new Dictionary<string, string>(Event.Comparer);
				
			// Gather attributes attached to our query

			foreach (var contentAsset in _floorData.Assets)
			{
				var asset = contentAsset.ToImpl();
				if (!AssetPassesQuery(asset, query))
				{
					continue;
				}
				
				// Unpack a wayfinding Asset object into its AssetAttribute values

				assetAttributes.Clear();
				MapDataRetriever.GetAssetData(asset, assetAttributes, _floorData);
				var source = new Event();
				foreach (var pair in assetAttributes)
				{
					source.SetValue(pair.Key, pair.Value);
				}

				string text;

				if (markerValueAttributeName != null)
				{
					// When the attribute is missing, the text is empty rather than null.
					text = _floorData.AttributeValue(asset, markerValueAttributeName);
					text ??= string.Empty;
				}
				else
				{
					text = markerValueText;
				}
				
				var marker = new GeneratedMapMarkerData
				{
					Location = contentAsset.Location
				};
				marker.Format = _content.FindMarkerTextFormat();
				marker.Source = source;
				marker.StaticValue = text;
				result.Add(marker);
			}
			
			return result;
		}

		/// <summary>
		/// Clauses are ANDed, and alternatives inside a clause are ORed on '|'. For example,
		/// clauses Route=FF|SW and SecuritySide=Land pass an asset whose Route is "sw" and whose
		/// SecuritySide is "LAND", since the comparison ignores case. An empty clause value becomes
		/// a single empty alternative.
		/// </summary>
		private bool AssetPassesQuery(Asset asset, IEnumerable<Tuple<int, string>> query)
		{
			var passes = true;
			
			foreach (var clause in query)
			{
				// The asset passes only if it passes every clause.
				var stringValues = (!string.IsNullOrEmpty(clause.Item2) ? Uri.UnescapeDataString(clause.Item2) : string.Empty).Split('|');
				// The clause's attribute index selects the asset attribute by position.
				var assetAttributeValue = asset.Attributes.ElementAt(clause.Item1);
				if (!Array.Exists(stringValues, testValue => string.Equals(testValue, assetAttributeValue, StringComparison.CurrentCultureIgnoreCase)))
				{
					passes = false;
					break;
				}
			}

			return passes;
		}
		
		#endregion // Non-Public Methods
	}
}

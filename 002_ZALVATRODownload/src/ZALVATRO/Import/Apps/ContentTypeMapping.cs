/*
 * Maps content-type key strings to the data-model content classes they stand for, with lookups
 * done through TryGetTypeForKey.
 */
using System;
using System.Collections.Generic;
using ContentManager.DataModel;

namespace ZALVATRO.Import.Apps
{
	public static class ContentTypeMapping
	{
		#region fields and properties

		private static readonly Dictionary<string, Type>  AllContentTypes = new Dictionary<string, Type>
		{
			{"BingMaps", typeof(VirtualEarthContent)},
			{"Chart", typeof(ChartContent)},
			{"ContentFeed", typeof(ContentFeedContent)},
			{"ControlPad", typeof(ControlPanelContent)},
		    {"DateTime", typeof(ClockContent)},
			{"Excel", typeof(ExcelContent)},
		    {"Feed", typeof(SyndicatedContent)},
			{"Flash", typeof(FlashContent)},
            {"Html", typeof(HtmlContent)},
		    {"HtmlApp", typeof(HtmlAppContent)},
            {"Image", typeof(ImageContent)},
		    {"LiveData", typeof(EventListContent)},
		    {"LiveTv", typeof(TvContent)},
			{"Mixer", typeof(MixerContent)},
			{"Pdf", typeof(PdfContent)},
			{"PowerPoint", typeof(PowerPointContent)},
			{"Progressives", typeof(SlotTopperContent)},
			{"Text", typeof(TextContent)},
		    {"Video", typeof(VideoContent)},
			{"Wayfinding", typeof(MapContent)},
			{"Weather", typeof(YahooWeatherContent)},
			{"Word", typeof(DocumentContent)}
		};

		#endregion

		/// <summary>
		/// Matching is ordinal and case-sensitive, so "image" is not found. An unknown key returns
		/// false with type set to null, and a null key throws ArgumentNullException.
		/// </summary>
		public static bool TryGetTypeForKey(string key, out Type type)
		{
			return AllContentTypes.TryGetValue(key, out type);
		}

	}
}

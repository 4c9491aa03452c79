/*
 * Turns a DynamicUrl into text for display. A content reference shows the referenced item's name,
 * looked up through the player context's data helper. Other URLs show the resolved URL string, or
 * the URL's own ToString when that is blank. The two shorter overloads forward to the
 * three-argument one, which also reports whether the URL was a content reference.
 */
using ContentManager.DataModel;
using ZalvaTro.Download;
using ZalvaTro.Download.Context;

namespace ContentManager.UI.ViewModels.DynamicUrls
{
	public static class DynamicUrlDisplayString
	{
		public static string GetDisplayString( string urlString, IPlayerContext context, out bool isContentUrl )
		{
			return GetDisplayString( new DynamicUrl( urlString ), context, out isContentUrl );
		}

		public static string GetDisplayString( DynamicUrl dynamicUrl, IPlayerContext context )
		{
			bool isContentUrl;
			return GetDisplayString( dynamicUrl, context, out isContentUrl );
		}

		public static string GetDisplayString( DynamicUrl dynamicUrl, IPlayerContext context, out bool isContentUrl )
		{
			string output = null;
			isContentUrl = false;

			// A null or empty URL returns null, with isContentUrl false.
			if( !DynamicUrl.IsNullOrEmpty( dynamicUrl ) )
			{
				// A null context gives a null helper, which is still passed to the content lookup.
				IDataLookupHelper dataLookupHelper = context?.DataHelper;

				if( dynamicUrl.IsContentUrlReference )
				{
					if( dynamicUrl.TryGetContentForContentUrl( dataLookupHelper, out var content ) )
						output = content.Name;
					else
						output = "<Missing content item>";

					// Set to true whether or not the referenced content was found.
					isContentUrl = true;
				}
				else
				{
					output = DynamicUrlUtil.ToUrlString( dynamicUrl, context );

					// When the resolved string is blank, the URL's raw text form is shown instead.
					if( string.IsNullOrWhiteSpace( output ) )
						output   = dynamicUrl.ToString( );
				}
			}

			return output;
		}
	}
}

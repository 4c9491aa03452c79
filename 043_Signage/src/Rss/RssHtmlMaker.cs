/*
 * Renders an RSS feed as HTML by filling %Name% placeholders in a page template with the feed's
 * channel fields. It then builds one block per item from a prefix and a suffix template and puts
 * the joined blocks where %Items% stands. Channel values and most item values are HTML-encoded,
 * and MaxItems caps how many items are rendered.
 */
using System;
using System.Net;

using ZalvaTro.Base;

namespace Signage.Rss
{
	public class RssHtmlMaker
	{
		/// <summary>
		/// Zero means no limit, and any value above the feed's item count is clamped to that count
		/// when rendering.
		/// </summary>
		private int _MaxItems = 0;
		
		public int MaxItems
		{
			get
			{
				return _MaxItems;
			}
			set
			{
				_MaxItems = value;
			}
		}

		public string GetHtmlContents(RssFeed Feed, string Template, string ItemPrefix, string ItemSuffix)
		{
			string Html = Template;
			// Channel placeholders are filled before %Items% is inserted, so placeholder-like text
			// inside item content is never replaced with channel values.
			Html = Html.Replace("%Title%",WebUtility.HtmlEncode(Feed.Title));
			Html = Html.Replace("%Description%",WebUtility.HtmlEncode(Feed.Description));
			Html = Html.Replace("%Link%",WebUtility.HtmlEncode(Feed.Link));
			Html = Html.Replace("%Language%",WebUtility.HtmlEncode(Feed.Language));
			Html = Html.Replace("%Copyright%",WebUtility.HtmlEncode(Feed.Copyright));
			Html = Html.Replace("%Webmaster%",WebUtility.HtmlEncode(Feed.Webmaster));
			Html = Html.Replace("%PubDate%",WebUtility.HtmlEncode(Feed.PubDate));
			Html = Html.Replace("%LastBuildDate%",WebUtility.HtmlEncode(Feed.LastBuildDate));
			Html = Html.Replace("%Category%",WebUtility.HtmlEncode(Feed.Category));
			Html = Html.Replace("%Generator%",WebUtility.HtmlEncode(Feed.Generator));
			Html = Html.Replace("%Ttl%",WebUtility.HtmlEncode(Feed.Ttl));
			Html = Html.Replace("%Rating%",WebUtility.HtmlEncode(Feed.Rating));
			Html = Html.Replace("%Skiphours%",WebUtility.HtmlEncode(Feed.Skiphours));
			Html = Html.Replace("%Skipdays%",WebUtility.HtmlEncode(Feed.Skipdays));
			Html = Html.Replace("%ManagingEditor%",WebUtility.HtmlEncode(Feed.ManagingEditor));
			string Items = "";
			string itHtml = "";
			int count = MaxItems;
			// For example, MaxItems 5 with 3 items renders 3, and MaxItems 0 with 3 items also
			// renders 3.
			if (count == 0 || count>Feed.Items.Count)
				count = Feed.Items.Count;
			for(int i = 0; i<count; i++)
			{
				// The prefix and suffix accept the same placeholders and are filled from the same
				// item, and the prefix output is appended before the suffix output.
				itHtml = ItemPrefix;
				// Text fields are HTML-encoded; an item description is HTML in the feed formats and goes in as markup.
				itHtml = itHtml.Replace("%Title%",WebUtility.HtmlEncode(Feed.Items[i].Title));
				itHtml = itHtml.Replace("%Description%",Feed.Items[i].Description);
				itHtml = itHtml.Replace("%Link%",WebUtility.HtmlEncode(Feed.Items[i].Link));
				itHtml = itHtml.Replace("%Author%",WebUtility.HtmlEncode(Feed.Items[i].Author));
				itHtml = itHtml.Replace("%Comments%",WebUtility.HtmlEncode(Feed.Items[i].Comments));
				// Replace is case-sensitive, so item templates must write %Pubdate%, while the
				// page template uses %PubDate%.
				itHtml = itHtml.Replace("%Pubdate%",WebUtility.HtmlEncode(Feed.Items[i].Pubdate));	
				itHtml = itHtml.Replace("%Guid%",WebUtility.HtmlEncode(Feed.Items[i].Guid));	
				Items += itHtml;				
				itHtml = ItemSuffix;
				itHtml = itHtml.Replace("%Title%",WebUtility.HtmlEncode(Feed.Items[i].Title));
				itHtml = itHtml.Replace("%Description%",Feed.Items[i].Description);
				itHtml = itHtml.Replace("%Link%",WebUtility.HtmlEncode(Feed.Items[i].Link));
				itHtml = itHtml.Replace("%Author%",WebUtility.HtmlEncode(Feed.Items[i].Author));
				itHtml = itHtml.Replace("%Comments%",WebUtility.HtmlEncode(Feed.Items[i].Comments));
				itHtml = itHtml.Replace("%Pubdate%",WebUtility.HtmlEncode(Feed.Items[i].Pubdate));	
				itHtml = itHtml.Replace("%Guid%",WebUtility.HtmlEncode(Feed.Items[i].Guid));	
				Items += itHtml;
			}
			// If there are no items, %Items% is replaced with an empty string.
			Html = Html.Replace("%Items%",Items);

			return Html;
		}
	}
}

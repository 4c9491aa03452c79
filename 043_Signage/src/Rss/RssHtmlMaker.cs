using System;

using ZalvaTro.Base;

namespace Signage.Rss
{
	/// <summary>
	/// Fills Template by replacing %Name% placeholders with feed fields, then %Items% with every
	/// rendered item. Replace is case-sensitive, so a token must match exactly.
	/// </summary>
	public class RssHtmlMaker
	{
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
			Html = Html.Replace("%Title%",Feed.Title);
			Html = Html.Replace("%Description%",Feed.Description);
			Html = Html.Replace("%Link%",Feed.Link);
			Html = Html.Replace("%Language%",Feed.Language);
			Html = Html.Replace("%Copyright%",Feed.Copyright);
			Html = Html.Replace("%Webmaster%",Feed.Webmaster);
			Html = Html.Replace("%PubDate%",Feed.PubDate);
			Html = Html.Replace("%LastBuildDate%",Feed.LastBuildDate);
			Html = Html.Replace("%Category%",Feed.Category);
			Html = Html.Replace("%Generator%",Feed.Generator);
			Html = Html.Replace("%Ttl%",Feed.Ttl);
			Html = Html.Replace("%Rating%",Feed.Rating);
			Html = Html.Replace("%Skiphours%",Feed.Skiphours);
			Html = Html.Replace("%Skipdays%",Feed.Skipdays);
			Html = Html.Replace("%ManagingEditor%",Feed.ManagingEditor);
			string Items = "";
			string itHtml = "";
			// MaxItems of 0 means no limit, and values above the item count are clamped. For
			// example, 10 with 4 items renders 4. A negative value renders no items.
			int count = MaxItems;
			if (count == 0 || count>Feed.Items.Count)
				count = Feed.Items.Count;
			for(int i = 0; i<count; i++)
			{
				// Prefix and suffix take the same item tokens. The item date token is %Pubdate%,
				// which differs from the feed-level %PubDate%.
				itHtml = ItemPrefix;
				itHtml = itHtml.Replace("%Title%",Feed.Items[i].Title);
				itHtml = itHtml.Replace("%Description%",Feed.Items[i].Description);
				itHtml = itHtml.Replace("%Link%",Feed.Items[i].Link);
				itHtml = itHtml.Replace("%Author%",Feed.Items[i].Author);
				itHtml = itHtml.Replace("%Comments%",Feed.Items[i].Comments);
				itHtml = itHtml.Replace("%Pubdate%",Feed.Items[i].Pubdate);	
				itHtml = itHtml.Replace("%Guid%",Feed.Items[i].Guid);	
				Items += itHtml;				
				itHtml = ItemSuffix;
				itHtml = itHtml.Replace("%Title%",Feed.Items[i].Title);
				itHtml = itHtml.Replace("%Description%",Feed.Items[i].Description);
				itHtml = itHtml.Replace("%Link%",Feed.Items[i].Link);
				itHtml = itHtml.Replace("%Author%",Feed.Items[i].Author);
				itHtml = itHtml.Replace("%Comments%",Feed.Items[i].Comments);
				itHtml = itHtml.Replace("%Pubdate%",Feed.Items[i].Pubdate);	
				itHtml = itHtml.Replace("%Guid%",Feed.Items[i].Guid);	
				Items += itHtml;
			}
			// Items are inserted last, so feed-level tokens that appear inside item text stay
			// literal and are not substituted.
			Html = Html.Replace("%Items%",Items);

			return Html;
		}
	}
}

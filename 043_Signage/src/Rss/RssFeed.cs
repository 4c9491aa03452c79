/*
 * Serializable value types that hold a parsed feed's channel fields and its items, with every
 * field stored as a string, including dates and the TTL.
 */
using System;
using System.Collections.Generic;

namespace Signage.Rss {
	[Serializable]
	public struct RssFeed {
		public string Title;
		public string Description;
		public string Link;
		public string Language;
		public string Copyright;
		public string Webmaster;
		public string PubDate;
		public string LastBuildDate;
		public string Category;
		public string Generator;
		public string Ttl;
		public string Rating;
		public string Skiphours;
		public string Skipdays;
		public string ManagingEditor;
		/// <summary>
		/// Items is null until it is assigned, because a struct's reference fields default to null.
		/// </summary>
		public List<RssItem> Items;
		public string ErrorMessage;
	}

	[Serializable]
	public struct RssItem {
		public string Title;
		public string Description;
		public string Link;
		public string Author;
		public string Comments;
		public string Pubdate;
		public string Guid;
	}
}

/*
 * Describes one cloud content file: its source URL, cache validators and local file name, which
 * feeds the content manifest.
 */
using ContentManager.DataModel;
using System;

namespace ContentPlayerService
{
	public class CloudContentItem
	{
		public DynamicUrl OriginalLocation { get; set; }
		public string ETag { get; set; }
		public DateTime? LastModifiedDate { get; set; }
		public string FileName { get; set; }
	}
}

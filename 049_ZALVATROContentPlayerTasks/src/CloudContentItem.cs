/*
 * A mutable record for one cloud content file: the URL it came from, its ETag and last-modified
 * date, and the local path it was downloaded to.
 */
#nullable enable
using ContentManager.DataModel;
using System;

namespace ZALVATRO.ContentPlayerTasks
{
	public class CloudContentItem
	{
		public CloudContentItem() {
		}

		public CloudContentItem(DynamicUrl originalLocation) {
			OriginalLocation = originalLocation;
		}

		public DynamicUrl? OriginalLocation { get; set; }

		public string? ETag { get; set; }

		public DateTime? LastModifiedDate { get; set; }

		public string? FileName { get; set; } // Full path of downloaded content file.
	}
}

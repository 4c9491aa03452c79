/*
 * Alternate content provider adding a dynamic URL, settable stale duration and id.
 */
using System;

namespace ContentManager.DataModel {

	public interface IStaleContentProvider : IAlternateContentProvider {
		DynamicUrl DynamicUrl {
			get;
		}
		TimeSpan StaleDuration {
			get; set;
		}
		Guid UniqueId {
			get;
		}
	}
}

/*
 * Returns the variables dictionary for a scheduled content item's id.
 */
using System;
using System.Collections.Generic;

namespace Signage.Playlists {
	public interface IScheduledContentVariablesContainer {
		IDictionary<string, string> ScheduledContentVariables(Guid schedContentId);
	}
}

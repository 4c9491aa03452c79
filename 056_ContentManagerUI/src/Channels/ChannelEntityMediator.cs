using System.Collections.Generic;
using ContentManager.DataModel;
using ContentManager.DataModel.Apps;

namespace ContentManager.UI
{
	/// <summary>
	/// Gathers the configurable apps scheduled in a channel (its assembled playlist walked with
	/// <see cref="Playlist.IterateScheduledContent"/>), each once.
	/// </summary>
	public class ChannelEntityMediator
	{
		/// <param name="playlist">The channel's own playlist (the caller walks the assembled one).</param>
		public ChannelEntityMediator(Playlist playlist)
		{
		}

		public List<ScheduledSignApp> ConfigurableApps { get; } = new List<ScheduledSignApp>();

		public void ExtractConfigurableSignApps(ScheduledContent scheduledContent, out bool keepGoing)
		{
			keepGoing = true;
			if (scheduledContent is ScheduledSignApp scheduledApp && scheduledApp.App != null
				&& scheduledApp.App.IsConfigurable && !ConfigurableApps.Contains(scheduledApp))
			{
				ConfigurableApps.Add(scheduledApp);
			}
		}
	}
}

/*
 * A playlist belongs to a location and groups scheduled templates, but it has no variables.
 */
using System.Collections.Generic;

namespace ZalvaTro.ManagerContracts.Contents
{
	public interface IPlaylist : INetworkTreeItem
	{
		ILocation ParentLocation { get; }
		IEnumerable<IScheduledTemplate> ScheduledTemplates { get; }
	}
}

/*
 * A template holds variables and regions, and it has links to a parent player, a parent playlist
 * and a parent location.
 */
using System.Collections.Generic;

namespace ZalvaTro.ManagerContracts.Contents
{
	public interface IScheduledTemplate : INetworkTreeItem, IVariableOwner
	{
		IEnumerable<IScheduledRegion> ScheduledRegions { get; }
		IScheduledPlayer ParentPlayer { get; }
		IPlaylist ParentPlaylist { get; }
		ILocation ParentLocation { get; }
	}
}

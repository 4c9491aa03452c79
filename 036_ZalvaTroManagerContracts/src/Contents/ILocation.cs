/*
 * A location belongs to a company or a parent location and holds child locations and scheduled
 * players.
 */
using System.Collections.Generic;

namespace ZalvaTro.ManagerContracts.Contents
{
	public interface ILocation : INetworkTreeItem, IVariableOwner
	{
		ICompany ParentCompany { get; }

		ILocation ParentLocation { get; }

		IEnumerable<ILocation> ChildLocations { get; }

		IEnumerable<IScheduledPlayer> Players { get; }
	}
}

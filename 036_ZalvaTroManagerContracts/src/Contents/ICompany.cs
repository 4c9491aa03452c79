/*
 * A company node in the network tree, with variables and child locations.
 */
using System.Collections.Generic;

namespace ZalvaTro.ManagerContracts.Contents
{
	public interface ICompany : INetworkTreeItem, IVariableOwner
	{
		IEnumerable<ILocation> ChildLocations { get; }
	}
}

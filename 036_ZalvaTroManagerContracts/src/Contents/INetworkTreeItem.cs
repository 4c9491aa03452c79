/*
 * Base contract for network tree nodes, giving each node a Guid identifier.
 */
using System;

namespace ZalvaTro.ManagerContracts.Contents
{
	public interface INetworkTreeItem
	{
		Guid UniqueId { get; }
	}
}

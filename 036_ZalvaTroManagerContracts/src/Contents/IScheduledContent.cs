/*
 * Wraps an IContent together with variables and links it to its parent region and category.
 */
using ZalvaTro.Contracts.Contents;

namespace ZalvaTro.ManagerContracts.Contents
{
	public interface IScheduledContent : INetworkTreeItem, IVariableOwner
	{
		IContent Content { get; }
		IScheduledRegion ParentRegion { get; }
		IScheduledCategory ParentCategory { get; }
	}
}

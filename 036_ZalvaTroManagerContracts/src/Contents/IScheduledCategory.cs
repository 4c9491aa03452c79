/*
 * A category sits under a region or a parent category and lists the scheduled contents it holds.
 */
using System.Collections.Generic;

namespace ZalvaTro.ManagerContracts.Contents
{
	public interface IScheduledCategory : INetworkTreeItem, IVariableOwner
	{
		IScheduledRegion ParentRegion { get; }
		IScheduledCategory ParentCategory { get; }
		IEnumerable<IScheduledContent> ScheduledContents { get; }
	}
}

/*
 * A region belongs to a template and holds the scheduled contents placed in it.
 */
using System.Collections.Generic;

namespace ZalvaTro.ManagerContracts.Contents
{
	public interface IScheduledRegion : INetworkTreeItem, IVariableOwner
	{
		IEnumerable<IScheduledContent> ScheduledContents { get; }
		IScheduledTemplate ParentTemplate { get; }
	}
}

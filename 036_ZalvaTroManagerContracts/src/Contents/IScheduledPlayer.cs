/*
 * A scheduled player belongs to a location and lists the templates scheduled on it.
 */
using System.Collections.Generic;

namespace ZalvaTro.ManagerContracts.Contents
{
	public interface IScheduledPlayer : INetworkTreeItem, IVariableOwner
	{
		ILocation ParentLocation { get; }
		IEnumerable<IScheduledTemplate> ScheduledTemplates { get; }
	}
}

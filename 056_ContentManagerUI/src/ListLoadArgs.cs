/*
 * Bundles what a load of items under a parent category needs: an item lookup by id, the ids to
 * load, the node list to fill, and the sets of ids that are expanded or selected.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ContentManager.DataModel;

namespace ContentManager.UI
{
	internal struct ListLoadArgs< T >
	{
		public ContentCategory Parent;
		public IDictionary< Guid, T > Items;
		public ICollection< Guid > ItemIds;
		public IList Nodes;
		public ISet< Guid > ExpandedIds;
		public ISet< Guid > SelectedIds;

		/// <summary>
		/// Stores each argument as given, with no null checks.
		/// </summary>
		public ListLoadArgs( ContentCategory parent
		                   , IDictionary< Guid, T > items
		                   , ICollection< Guid > itemIds
		                   , IList nodes
		                   , ISet< Guid > expandedIds
		                   , ISet< Guid > selectedIds )
		{
			Parent = parent;
			Items = items;
			ItemIds = itemIds;
			Nodes = nodes;
			ExpandedIds = expandedIds;
			SelectedIds = selectedIds;
		}
	}
}

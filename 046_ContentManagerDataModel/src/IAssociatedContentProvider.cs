/*
 * Holds an associated event list id string; UpdateReferences takes a Guid-to-Guid mapping.
 */
using System;
using System.Collections.Generic;

namespace ContentManager.DataModel {
	public interface IAssociatedContentProvider {
		string AssociatedEventListUniqueId {
			get;
			set;
		}
		void UpdateReferences(IDictionary<Guid, Guid> idMapping);
	}
}

/*
 * Tree node contract: each level has a Parent, child Nodes, an Index, a Guid and database
 * identity, and dirty and new flags. AddChildLevel has overloads taking no position, an index, or
 * a next sibling Guid.
 */
using System.Collections.Generic;
using System;

namespace ContentManager.DataModel {
	/// <summary>
	/// Interface for all levels composing an xml file like ContentProject, AppProject TemplateProject.
	/// </summary>
	public interface ILevel : IAssignable, ICloneable {
		bool IsDirty {
			get; set;
		}
		bool IsNew {
			get; set;
		}
		ILevel Parent {
			get; set;
		}
		Guid ParentId {
			get;
		}
		int Index {
			get; set;
		}
		string Name {
			get; set;
		}
		Guid UniqueId {
			get; set;
		}

		long DatabaseId { get; set; }
		int RowVersion { get; set; }

		void ReplaceChildLevel(ILevel child);
		void DeleteChildLevel(ILevel child);
		void AddChildLevel(ILevel child, int index);
		void AddChildLevel(ILevel child);
		void AddChildLevel(ILevel child, Guid nextSiblingId);
		IList<ILevel> Nodes {
			get;
		}
		/// <summary>
		/// T must derive from BaseLevel, not merely implement ILevel.
		/// </summary>
		T FindFirstAncestor<T>() where T : BaseLevel;
	}
}

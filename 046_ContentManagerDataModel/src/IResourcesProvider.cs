/*
 * A level that carries a settable sequence of resource data sources.
 */
using System.Collections.Generic;

namespace ContentManager.DataModel {
	public interface IResourcesProvider : ILevel {
		IEnumerable<ResourceDataSource> Resources {
			get; set;
		}
	}
}

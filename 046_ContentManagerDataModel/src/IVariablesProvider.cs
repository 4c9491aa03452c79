/*
 * A level holding a settable string-to-string variable dictionary.
 */
using System.Collections.Generic;

namespace ContentManager.DataModel {
	public interface IVariablesProvider : ILevel {
		IDictionary<string, string> Variables {
			get; set;
		}
	}
}

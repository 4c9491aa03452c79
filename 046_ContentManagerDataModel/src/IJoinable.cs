/*
 * Settable sequence of joined data sets.
 */
using System.Collections.Generic;

namespace ContentManager.DataModel {
	public interface IJoinable {
		IEnumerable<JoinedDataSet> Joins {
			get; set;
		}
	}

}

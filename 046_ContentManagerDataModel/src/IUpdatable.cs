/*
 * Settable update interval as a TimeSpan.
 */
using System;

namespace ContentManager.DataModel {

	public interface IUpdatable {
		TimeSpan UpdateInterval {
			get; set;
		}
	}
}

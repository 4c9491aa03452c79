/*
 * Callback receiving one start and end date pair.
 */
using System;

namespace ContentManager.DataModel {
	public delegate void RecurrenceDateIteration(DateTime startDate, DateTime endDate);
}

/*
 * Per-date callback that reports through keepGoing whether iteration should continue.
 */
using System;

namespace ContentManager.DataModel {
	public delegate void DateIteration(DateTime date, out bool keepGoing);
}

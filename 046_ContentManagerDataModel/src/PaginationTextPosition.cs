/*
 * Corner where pagination text appears; marked serializable.
 */
using System;

namespace ContentManager.DataModel {
	[Serializable]
	public enum PaginationTextPosition {
		UpperLeft,
		UpperRight,
		LowerLeft,
		LowerRight
	}
}

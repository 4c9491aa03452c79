/*
 * Eight legend positions on the chart edge; there is no centre position.
 */
using System;

namespace ContentManager.DataModel
{
	[Serializable]
	public enum ChartLegendPlacement
	{
		TopLeft,
		TopMiddle,
		TopRight,
		MiddleLeft,
		MiddleRight,
		BottomLeft,
		BottomMiddle,
		BottomRight,
	}
}

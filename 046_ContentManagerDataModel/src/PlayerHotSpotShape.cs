using System;
using System.Security.Cryptography;
using System.Xml.Serialization;

namespace ContentManager.DataModel
{
	[Serializable]
	[XmlInclude(typeof(PlayerHotSpotRectangle))]
	public abstract class PlayerHotSpotShape : ICloneable
	{
		/// <param name="x">The relative horizontal position within the spot's container (0.0-1.0).</param>
		/// <param name="y">The relative vertical position within the spot's container (0.0-1.0).</param>
		/// <param name="containerWidth">The width of the container.</param>
		/// <param name="containerHeight">The height of the container.</param>
		public abstract bool Contains(double x, double y, double containerWidth, double containerHeight);
		public abstract object Clone();
		public abstract bool Intersects(PlayerHotSpotShape s);

		/// <summary>
		/// Determine whether two spots overlap. Always calls the left side's Intersects.
		/// </summary>
		public static bool Intersects(PlayerHotSpotShape s1, PlayerHotSpotShape s2)
		{
			return s1.Intersects(s2) || s2.Intersects(s1);
		}
	}
}

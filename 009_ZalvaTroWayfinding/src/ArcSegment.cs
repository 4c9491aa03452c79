using ZalvaTro.Base;

namespace ZalvaTro.Wayfinding
{
	/// <summary>
	/// Geometry half of ArcSegment (the other half is in ZalvaTro.Wayfinding.dll.decompiled.cs):
	/// nearest point and intersection on plain points, as Segment does for map locations.
	/// </summary>
	public partial class ArcSegment
	{
		/// <summary>
		/// Shortest distance from p to this segment. nearestPoint is P1 or P2 when p projects off
		/// that end, otherwise the projection of p between them.
		/// </summary>
		public double Distance(PointD p, out PointD nearestPoint, out SegmentPointType type)
		{
			PointD u = new PointD(P2.X - P1.X, P2.Y - P1.Y);
			double dotpu = MathUtil.Dot(new PointD(p.X - P1.X, p.Y - P1.Y), u);
			if (dotpu <= 0.0)
			{
				nearestPoint = P1;
				type = SegmentPointType.P1;
			}
			else
			{
				double dotuu = MathUtil.Dot(u, u);
				if (dotuu <= dotpu)
				{
					nearestPoint = P2;
					type = SegmentPointType.P2;
				}
				else
				{
					double t = dotpu / dotuu;
					nearestPoint = new PointD(P1.X + t * u.X, P1.Y + t * u.Y);
					type = SegmentPointType.Between;
				}
			}
			return MathUtil.Distance(p, nearestPoint);
		}

		/// <summary>
		/// Point: the segments meet (or touch at an end) at intersectionPoint. Overlap: they are
		/// collinear and share the part from intersectionPoint to intersectionEndpoint.
		/// </summary>
		public static IntersectionType Intersection(ArcSegment s1, ArcSegment s2, out PointD intersectionPoint, out PointD intersectionEndpoint)
		{
			IntersectionType type = MathUtil.Intersection(
				s1.P1.X, s1.P1.Y, s1.P2.X, s1.P2.Y,
				s2.P1.X, s2.P1.Y, s2.P2.X, s2.P2.Y,
				out double px, out double py, out double epx, out double epy);
			intersectionPoint = new PointD(px, py);
			intersectionEndpoint = new PointD(epx, epy);
			return type;
		}
	}
}

/*
 * Holds a floor index and zone, copies them from any IGraphKey into a read-only GraphKey, and
 * compares two keys; Equals and GetHashCode both rest on floor and zone alone, so equal keys hash
 * alike.
 */
using System;
namespace ZalvaTro.Wayfinding
{
	public interface IGraphKey
	{
		int FloorIndex
		{
			get;
		}

		string Zone
		{
			get;
		}
	}

	public class GraphKey : IGraphKey
	{
		private readonly int 	_floorIndex;
		private readonly string _zone;

		public int FloorIndex
			{
				get { return _floorIndex; }
			}

			public string Zone
			{
				get { return _zone; }
			}
		

		public GraphKey(IGraphKey igk)
			{
			_floorIndex		= igk.FloorIndex;
			_zone			= igk.Zone;
			}

		public override int GetHashCode()
		{
			return Base.HashHelper.GetHashCode(FloorIndex, Zone);
		}

		public override bool Equals(object obj)
		{
			return Matches(this, obj as IGraphKey);
		}

		public static bool IsSameFloor(IGraphKey gk1, IGraphKey gk2)
		{
			return gk1.FloorIndex == gk2.FloorIndex;
		}

		public static bool IsSameZone(IGraphKey gk1, IGraphKey gk2)
		{
			return Base.Text.StringsMatch(gk1.Zone, gk2.Zone, StringComparison.CurrentCulture);
		}

		public static bool Matches(IGraphKey gk1, IGraphKey gk2)
			{
			// Two null keys count as a match, while exactly one null key never matches, so the
			// floor and zone checks below never see null.
			if (gk1 == null || gk2 == null)
				return (gk1 == null && gk2 == null);

			return IsSameFloor(gk1, gk2) && IsSameZone(gk1, gk2);
			}
	}
}

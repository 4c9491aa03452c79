using System;
using System.Drawing;
using static Logging;
using ContentManager.Util;

namespace ContentManager.DataModel
{
	[Serializable]
	public class PlayerHotSpotRectangle : PlayerHotSpotShape
	{
		/// <summary>
		/// X and Y are fractions of the container; the cutoffs split it into four quadrants, and a
		/// value of exactly 0.5 counts as left or upper.
		/// </summary>
		const double XCutoff = 0.5;
		const double YCutoff = 0.5;

		public PlayerHotSpotRectangle()
		{
			X = 0;
			Y = 0;
			Width = 0;
			Height = 0;
		}

		public PlayerHotSpotRectangle(double x, double y, double width, double height)
		{
			X = x;
			Y = y;
			Width = width;
			Height = height;
		}

		public double X { get; set; }
		public double Y { get; set; }
		public double Width { get; set; }
		public double Height { get; set; }

		/// <summary>
		/// Return the coordinates of the edges of this hot spot in the container having the given dimensions.
		/// </summary>
		/// <param name="left">The X-coordinate of the left edge.</param>
		/// <param name="top">The Y-coordinate of the top edge.</param>
		/// <param name="right">The X-coordinate of the right edge, exclusive.</param>
		/// <param name="bottom">The Y-coordinate of the bottom edge, exclusive.</param>
		public void GetBounds(double containerWidth, double containerHeight, out double left, out double top, out double right, out double bottom)
		{
			if (containerWidth < 0)
			{
				throw new ArgumentException("Container width must be non-negative.");
			}
			if (containerHeight < 0)
			{
				throw new ArgumentException("Container height must be non-negative.");
			}


			//	Intentional Absolute value. Sizes can be negative, but we don't want a negative value when calculating the width and height from the left and right points.
			left = X * containerWidth;
			right = left + Width;
			if (right < left)
			{
				CollectionsUtil.Swap(ref left, ref right);
			}

			//	Intentional Absolute value. Sizes can be negative, but we don't want a negative value when calculating the height and width from the left and right points.
			top = Y * containerHeight;
			bottom = top + Height;
			if (bottom < top)
			{
				CollectionsUtil.Swap(ref top, ref bottom);
			}
		}

		public override bool Contains(double x, double y, double containerWidth, double containerHeight)
		{
			double left;
			double top;
			double right;
			double bottom;
			GetBounds(containerWidth, containerHeight, out left, out top, out right, out bottom);
			// Left and top edges are inside, right and bottom outside, so touching spots never
			// both claim a point.
			return left <= x && x < right && top <= y && y < bottom;
		}

		public override bool Equals(object obj)
		{
			var rhs = obj as PlayerHotSpotRectangle;
			return rhs is not null
				&& X == rhs.X && Y == rhs.Y
				&& Width == rhs.Width && Height == rhs.Height;
		}

		public override int GetHashCode()
		{
			return ZalvaTro.Base.HashHelper.GetHashCode(X, Y, Width, Height);
		}

		bool IsLeftQuadrant
		{
			get { return X <= XCutoff; }
		}

		bool IsUpperQuadrant
		{
			get { return Y <= YCutoff; }
		}

		/// <summary>
		/// Determine whether two rectangles are in the same quadrant.
		/// </summary>
		public override bool Intersects(PlayerHotSpotShape s)
		{
			var r = s as PlayerHotSpotRectangle;
			return r is not null
				&& IsLeftQuadrant == r.IsLeftQuadrant
				&& IsUpperQuadrant == r.IsUpperQuadrant;
		}

		public override string ToString()
		{
			return ToString(false);
		}

		/// <summary>
		/// Returns a short description of the quadrant, such as "Lower-left".
		/// </summary>
		/// <returns>The short description string.</returns>
		public string ToString(bool includeSize)
		{
			var text = IsUpperQuadrant ? "Upper" : "Lower";
			text += "-";
			text += IsLeftQuadrant ? "left" : "right";
			if (includeSize)
			{
				// Sizes are shown as whole absolute numbers, since a negative size only means the
				// rectangle extends left or up.
				text += " (" + (int)Math.Abs(Width) + "x" + (int)Math.Abs(Height) + ")";
			}
			return text;
		}

		public override object Clone()
		{
			return new PlayerHotSpotRectangle(X, Y, Width, Height);
		}

		// This feature should be provided only locally to the autosign, not to a cloud sign.
		public static PlayerHotSpotRectangle ConvertOld(Rectangle r)
		{
			double left;
			var width = (double)r.Width;
			if (r.X > 0)
			{
				Logger.Warn("Configuration hot spot migration: non-zero X-coordinate converted to right side.");
				left = 1.0;
				width = -width;
			}
			else
			{
				left = 0.0;
			}

			double top;
			var height = (double)r.Height;
			if (r.Y > 0)
			{
				Logger.Warn("Configuration hot spot migration: non-zero Y-coordinate converted to bottom side.");
				top = 1.0;
				height = -height;
			}
			else
			{
				top = 0.0;
			}

			return new PlayerHotSpotRectangle(left, top, width, height);
		}

	}
}

using System;

namespace Signage.LiveData
{
    /// <summary>
    /// The laid-out bounds of a band: left, top, width and height in layout units. Empty stands for
    /// "no bounds" (no previous band); its Left and Top are positive infinity, its Right, Bottom,
    /// Width and Height negative infinity, so it compares as before and after nothing.
    /// </summary>
    public readonly struct LiveDataRect : IEquatable<LiveDataRect>
    {
        public static readonly LiveDataRect Empty = new LiveDataRect(double.PositiveInfinity, double.PositiveInfinity, double.NegativeInfinity, double.NegativeInfinity);

        public LiveDataRect(double x, double y, double width, double height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public double X { get; }
        public double Y { get; }
        public double Width { get; }
        public double Height { get; }

        public bool IsEmpty => Width < 0;

        public double Left => X;
        public double Top => Y;
        public double Right => IsEmpty ? double.NegativeInfinity : X + Width;
        public double Bottom => IsEmpty ? double.NegativeInfinity : Y + Height;

        public bool Equals(LiveDataRect other)
        {
            return X.Equals(other.X) && Y.Equals(other.Y) && Width.Equals(other.Width) && Height.Equals(other.Height);
        }

        public override bool Equals(object obj)
        {
            return obj is LiveDataRect other && Equals(other);
        }

        public override int GetHashCode()
        {
            return X.GetHashCode() ^ Y.GetHashCode() ^ Width.GetHashCode() ^ Height.GetHashCode();
        }

        public static bool operator ==(LiveDataRect left, LiveDataRect right) => left.Equals(right);
        public static bool operator !=(LiveDataRect left, LiveDataRect right) => !left.Equals(right);

        public override string ToString()
        {
            return IsEmpty ? "Empty" : $"{X},{Y},{Width},{Height}";
        }
    }
}

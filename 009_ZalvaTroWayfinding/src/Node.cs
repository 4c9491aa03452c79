/*
 * Holds a point as a graph node whose X and Y read and write through to its stored location, and
 * whose equality, hash code and text all come from that location alone, so two nodes at equal
 * locations count as equal.
 */
using ZalvaTro.Base;

namespace ZalvaTro.Wayfinding
{

    /// <summary>
    /// Represents a image node (x,y).
    /// </summary>
    public class Node
    {
        public Node( double x, double y )
            : this( new PointD(x,y) )
        { }

        public Node( PointD location )
        {
            _location = location;
        }

        public PointD Location
        {
            get { return _location; }
            set { _location = value; }
        }
        private PointD _location;

        public double X
        {
            get { return _location.X; }
            set { _location.X = value; }
        }

        public double Y
        {
            get { return _location.Y; }
            set { _location.Y = value; }
        }
        public override bool Equals( object obj )
        {
            Node other = obj as Node;
            if( other != null )
            {
                return Location.Equals( other.Location );
            }
            return false;
        }

        /// <summary>
        /// Hashing the location keeps this consistent with Equals, so nodes at equal locations get
        /// the same hash code.
        /// </summary>
        public override int GetHashCode()
        {
            return Location.GetHashCode();
        }

        public override string ToString()
        {
            return Location.ToString();
        }
    }
}

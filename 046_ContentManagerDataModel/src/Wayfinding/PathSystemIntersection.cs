/*
 * Links two Path objects at a shared vertex, recording which segment of each path holds the
 * crossing. One constructor resolves an IntersectionRef's path indices against a path sequence.
 * ToRef goes the other way, turning the paths back into their positions in a sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZalvaTro.Base;

namespace ContentManager.DataModel.Wayfinding
{
    /// <summary>
    /// Represents an intersection in a <see cref="PathSystem"/>.
    /// </summary>
    public class PathSystemIntersection
    {
        public readonly MapLocation Vertex;
        public readonly Path Path1;
        public readonly int Segment1Index;
        public readonly Path Path2;
        public readonly int Segment2Index;

        /// <summary>
        /// Uses ElementAt, so a negative index or one past the end of paths throws
        /// ArgumentOutOfRangeException. For paths [A, B] with Path1Index 1 and Path2Index 0, Path1
        /// is B and Path2 is A.
        /// </summary>
        public PathSystemIntersection(IntersectionRef x, IEnumerable<Path> paths)
          : this(x.Vertex, paths.ElementAt(x.Path1Index),
          x.Segment1Index, paths.ElementAt(x.Path2Index), x.Segment2Index)
        {
        }
        public PathSystemIntersection(
          MapLocation vertex,
          Path path1, int segment1Index,
          Path path2, int segment2Index)
        {
            Vertex = vertex;
            Path1 = path1;
            Segment1Index = segment1Index;
            Path2 = path2;
            Segment2Index = segment2Index;
        }

        public IntersectionRef ToRef(IEnumerable<Path> paths)
        {
            if (paths == null) throw new ArgumentNullException("paths");

            int index1 = -1;
            int index2 = -1;
            int currIndex = 0;
            foreach (var path in paths)
            {
                // Paths are matched by reference, not by Path.Equals, and only the first match is
                // kept. Example: for [A, B, C] with Path1 = C and Path2 = A, index2 becomes 0 at
                // step 0 and index1 becomes 2 at step 2, after which the loop stops.
                if (index1 < 0 && ReferenceEquals(path, Path1))
                    index1 = currIndex;
                if (index2 < 0 && ReferenceEquals(path, Path2))
                    index2 = currIndex;
                if (index1 >= 0 && index2 >= 0)
                    break;
                currIndex++;
            }

            // A path that is not found keeps the index -1. A null Vertex makes the IntersectionRef
            // constructor throw.
            return new IntersectionRef(Vertex, index1, Segment1Index, index2, Segment2Index);
        }

        /// <summary>
        /// Determines whether the specified <see cref="PathSystemIntersection" /> is equal to this instance.
        /// </summary>
        /// <param name="obj">The PathSystemIntersection to compare.</param>
        /// <returns><c>true</c> if the objects are equal, otherwise <c>false</c>.</returns>
        public override bool Equals(object obj)
        {
            var that = obj as PathSystemIntersection;
            if (that == null) return false;

            // Paths are compared with Path.Equals, which compares values, while ToRef matches by
            // reference.
            return
            EqualsHelpers.ObjectEquals(Vertex, that.Vertex) &&
            EqualsHelpers.ObjectEquals(Path1, that.Path1) &&
            EqualsHelpers.ObjectEquals(Path2, that.Path2) &&
            Segment1Index == that.Segment1Index &&
            Segment2Index == that.Segment2Index;
        }

        /// <summary>
        /// Returns a hash code for this object.
        /// </summary>
        /// <returns>A hash code for <c>this</c> object.</returns>
        public override int GetHashCode()
        {
            return HashHelper.GetHashCode(
              Vertex,
              Path1,
              Path2,
              Segment1Index,
              Segment2Index);
        }
    }
}

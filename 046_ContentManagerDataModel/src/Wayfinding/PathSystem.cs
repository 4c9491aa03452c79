using System.Collections.Generic;
using System.Linq;

namespace ContentManager.DataModel.Wayfinding
{
    /// <summary>
    /// Represents a set of <see cref="Path"/> objects together with their intersections.
    /// </summary>
    public class PathSystem
    {
        /// <summary>
        /// Gets the paths.
        /// </summary>
        public IEnumerable<Path> Paths { get; }

        /// <summary>
        /// Gets the intersections between the paths.
        /// </summary>
        public IEnumerable<PathSystemIntersection> Intersections { get; }

        /// <summary>
        /// Creates a new PathSystem object.
        /// </summary>
        /// <param name="paths">The paths.</param>
        /// <param name="intersections">The intersections between the paths.</param>
        public PathSystem(IEnumerable<Path> paths, IEnumerable<PathSystemIntersection> intersections)
        {
            // The sequences are stored as given, without copying, so later changes to lazy
            // sequences show through.
            Paths = paths;
            Intersections = intersections;
        }

        /// <summary>
        /// Creates a path system without paths or intersections.
        /// </summary>
        /// <returns>An empty path system.</returns>
        public static PathSystem Empty()
        {
            // Each call returns a new empty system backed by empty sequences.
            return new PathSystem(Enumerable.Empty<Path>(), Enumerable.Empty<PathSystemIntersection>());
        }
    }
}

/*
 * Splits a path string into its components and the separators between them, held in two parallel
 * arrays. Every instance passes through the same normalization, where no components or a single
 * empty one become the empty path. Equality compares components ordinal-ignore-case on Windows and
 * by invariant culture elsewhere. Parent, relative and combined paths are built through the
 * private constructor, and the regex helpers match a file name with at most one leading directory.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using ZalvaTro.Base;

namespace ZALVATRO.Import
{
    /// <summary>
    /// A component-based representation of a file path.
    /// </summary>
    public class ResourcePath
    {
        // ReSharper disable ReturnTypeCanBeEnumerable.Local
        internal static readonly StringComparison PathComparison = IsWindows ? StringComparison.OrdinalIgnoreCase : StringComparison.InvariantCulture;

        internal static readonly StringComparer PathComparer = IsWindows
            ? StringComparer.OrdinalIgnoreCase
            : StringComparer.InvariantCulture;

        internal static readonly char[] DirectorySeparators = { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };

        private readonly string[] _components;
        private readonly string[] _separators;

        public ResourcePath(string path)
        {
            (_components, _separators) = NormalizedComponentsAndSeparators(
                Text.SplitRetainSeparators(
                    path.TrimEnd(DirectorySeparators),
                    DirectorySeparators.Select(c => c.ToString()),
                    out var separators),
                separators);
        }

        private ResourcePath(IEnumerable<string> components, IEnumerable<string> separators)
        {
            (_components, _separators) = NormalizedComponentsAndSeparators(components, separators);
        }

        private static Tuple<string[], string[]> NormalizedComponentsAndSeparators(IEnumerable<string> components, IEnumerable<string> separators)
        {
            string[] comps, seps;
            var cc = components.Count();
            // This collapsed form, one empty component and no separators, is exactly what IsEmpty
            // tests for.
            if (cc == 0 || cc == 1 && string.IsNullOrEmpty(components.First()))
            {
                comps = new[] { string.Empty };
                seps = new string[0];
            }
            else
            {
                comps = components.ToArray();
                seps = separators.ToArray();
                // Nulls become empty strings so GetHashCode, which calls ToLower on every
                // component, never meets a null.
                ReplaceNullWithEmpty(comps);
                ReplaceNullWithEmpty(seps);
            }
            return Tuple.Create(comps, seps);
        }

        private static void ReplaceNullWithEmpty(string[] items)
        {
            for (var i = 0; i < items.Length; ++i)
            {
                if (items[i] == null)
                {
                    items[i] = string.Empty;
                }
            }
        }

        internal bool IsEmpty
        {
            get
            {
                return _components.Count() == 1 && string.IsNullOrEmpty(_components.First());
            }
        }

        /// <summary>
        /// Both joins ignore the stored separators: NormalizedPath uses the platform separator,
        /// ZipEntryPath always uses "/".
        /// </summary>
        public string NormalizedPath => string.Join(Path.DirectorySeparatorChar.ToString(), _components);

        public string ZipEntryPath => string.Join("/", _components);

        public override int GetHashCode()
        {
            return HashHelper.GetHashCode(_components.Select(c => c.ToLower(CultureInfo.InvariantCulture)));
        }

        public override bool Equals(object obj)
        {
            if (!(obj is ResourcePath other))
            {
                return false;
            }
            return _components.SequenceEqual(other._components, PathComparer);
        }

        public override string ToString() => NormalizedPath;

        /// <summary>
        /// Returns how many leading components match parent, or 0 when path has fewer components.
        /// For a/b/c under a/b it returns 2; under a/x it returns 1.
        /// </summary>
        private static int SubdirectoryIndex(ResourcePath path, ResourcePath parent)
        {
            int i = 0;
            if (path._components.Length >= parent._components.Length)
            {
                for (; i < parent._components.Length; ++i)
                {
                    if (!parent._components[i].Equals(path._components[i], PathComparison))
                    {
                        break;
                    }
                }
            }
            return i;
        }

        public bool IsSubdirectoryOf(ResourcePath parent)
        {
            // A path equal to parent also counts as its subdirectory.
            return SubdirectoryIndex(this, parent) >= parent._components.Length;
        }

        public ResourcePath CreateRelativeTo(ResourcePath parent)
        {
            var i = SubdirectoryIndex(this, parent);
            // Skipping the shared prefix turns a/b/c relative to a/b into "c". For a
            // non-descendant, the result starts at the first differing component.
            return new ResourcePath(_components.Skip(i), _separators.Skip(i));
        }

        public ResourcePath Parent
        {
            get
            {
                // A single-component path yields the empty path, because Take(0) leaves nothing to
                // normalize.
                return new ResourcePath(_components.Take(_components.Length - 1), _separators.Take(_separators.Length - 1));
            }
        }

        private static bool IsWindows
        {
            get { return Environment.OSVersion.Platform.ToString().StartsWith("Win"); }
        }

        public static Regex FileMatcher(string fileName)
        {
            // Only the start is anchored, so "sub/readme.txt" matches "readme.txt" with group 1
            // "sub/", but deeper paths like "a/b/readme.txt" fail.
            return new Regex("^(([^/\\\\]+?)(/|\\\\))?" + Regex.Escape(fileName), RegexOptions.IgnoreCase);
        }

        public static bool TryMatchFile(string fileName, Regex fileMatcher, out string parentDir)
        {
            var m = fileMatcher.Match(fileName);
            var success = m.Success;
            // parentDir keeps the trailing separator, is empty when there is no directory prefix,
            // and is null on failure.
            parentDir = success ? m.Groups[1].Value : null;
            return success;
        }

        public static ResourcePath Combine(ResourcePath path1, ResourcePath path2)
        {
            // An empty side returns the other instance itself, not a copy.
            if (path1.IsEmpty)  { return path2; }
            if (path2.IsEmpty) { return path1; }
            return new ResourcePath(
                path1._components.Concat(path2._components),
                path1._separators.Concat(Enumerable.Repeat(Path.DirectorySeparatorChar.ToString(), 1)).Concat(path2._separators));
        }
    }
}

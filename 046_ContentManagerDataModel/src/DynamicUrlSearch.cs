using System;
using System.Collections.Generic;
using System.IO;
using ContentManager.Util;

namespace ContentManager.DataModel
{
    /// <summary>
    /// Handles the searching of file paths to support a form of links.
    /// </summary>
    public static class DynamicUrlSearch
    {
        /// <summary>
        /// Search folders in the order they are tried; the first folder holding a match wins, so
        /// position in this list is search priority.
        /// </summary>
        private static readonly List<String> _searchPaths = new List<String>();

        /// <summary>
        /// Runs once per process; AddSearchPath only keeps the current directory if it exists, so
        /// the list can start empty.
        /// </summary>
        static DynamicUrlSearch()
        {
            // By default we look at the current directory only.
            AddSearchPath(".");
        }

        /// <summary>
        /// Returns the full path if a file can be found for a URL path.
        /// First checks if the URL path is already a valid file. Then checks
        /// search paths. If no match, returns the original URL.
        /// </summary>
        /// <param name="path">The URL path to test</param>
        /// <param name="canFindFile">Whether to search for a file as a match.</param>
        /// <param name="canFindDirectory">Whether to search for a directory as a match.</param>
        /// <returns>The full file path if found, otherwise the original URL as passed</returns>
        public static String FindPath(string path, bool canFindFile, bool canFindDirectory)
        {
            // Stays null for a null or empty path, so callers get null rather than the empty
            // string back.
            String result = null;

            if (!String.IsNullOrEmpty(path))
            {
                // Only file-like URLs are resolved; anything else is handed back unchanged.
                if (IO.IsUrlAFile(path))
                {
                    String fileFullPath = System.IO.Path.GetFullPath(path);
                    // && binds tighter than ||, so this reads as (file allowed and file exists) or
                    // (directory allowed and directory exists).
                    if (canFindFile && System.IO.File.Exists(fileFullPath) || 
                        canFindDirectory && System.IO.Directory.Exists(fileFullPath))
                    {
                        // The full path works, so just return it.
                        result = fileFullPath;
                    }
                    else
                    {
                        // Try partial matches on the path.
                        result = FindPartialPath(path, canFindFile, canFindDirectory);
                        // Fallback drops every folder from the path and looks for the bare name,
                        // e.g. "media/a.png" is then tried as "a.png" in each search folder.
                        if (result == null)
                        {
                            // Still didn't work. Try the file name as a partial path.
                            result = FindPartialPath(System.IO.Path.GetFileName(fileFullPath), canFindFile, canFindDirectory);
                        }
                    }
                }
                else
                {
                    // Not a file path, so nothing to look for.
                    result = path;
                }
            }

            // Null when a file-like path matched nothing, not the original URL the summary
            // promises.
            return result;
        }

        private static string FindPartialPath(String relativePath, bool canFindFile, bool canFindDirectory)
        {
            String result = null;

            // Held for the whole scan so a concurrent add, remove or insert cannot change the list
            // mid-enumeration.
            lock (_searchPaths)
            {
                foreach (String searchPath in _searchPaths)
                {
                    // A rooted relativePath makes Combine return it unchanged, ignoring
                    // searchPath.
                    String fullPath = System.IO.Path.Combine(searchPath, relativePath);
                    if (canFindFile && System.IO.File.Exists(fullPath) || 
                        canFindDirectory && System.IO.Directory.Exists(fullPath))
                    {
                        result = fullPath;
                        break;
                    }
                }
            }

            return result;
        }

        private static int IndexOfSearchPath(String path)
        {
            // Monitor locks are re-entrant, so callers already holding this lock can call in
            // without deadlock.
            lock (_searchPaths)
            {
                return _searchPaths.FindIndex(delegate(String test)
                {
                    // Folder names are matched case-insensitively, so "Media" and "media" count as
                    // one entry.
                    return String.Equals(test, path, StringComparison.OrdinalIgnoreCase);
                });
            }
        }

        /// <summary>
        /// Adds a file search path to the list. Only adds the directory if it does not already exist.
        /// </summary>
        /// <param name="path">The directory to search</param>
        public static void AddSearchPath(String path)
        {
            // The duplicate check and the add take the lock separately, so two threads adding the
            // same path at once can both pass the check. Folders that do not exist are silently
            // skipped.
            if (!String.IsNullOrEmpty(path) && IndexOfSearchPath(path) < 0 && Directory.Exists(path))
            {
                lock (_searchPaths)
                {
                    _searchPaths.Add(path);
                }
            }
        }

        /// <summary>
        /// Remove a file search path to the list.
        /// </summary>
        /// <param name="path">The directory to stop searching in</param>
        public static void RemoveSearchPath(String path)
        {
            // Null or empty paths are ignored rather than rejected.
            if (String.IsNullOrEmpty(path))
            {
                return;
            }

            lock (_searchPaths)
            {
                int existing = IndexOfSearchPath(path);
                if (existing >= 0)
                {
                    _searchPaths.RemoveAt(existing);
                }
            }
        }

        /// <summary>
        /// Inserts a file search path to the list at the specified spot. If the path already exists
        /// in the list, it is moved up if index is lower, otherwise nothing happens.
        /// </summary>
        /// <param name="index">The position in the search order to insert the file directory</param>
        /// <param name="path">The directory to start searching in</param>
        public static void InsertSearchPath(int index, String path)
        {
            // Unlike AddSearchPath, this does not require the directory to exist.
            if (String.IsNullOrEmpty(path))
            {
                return;
            }

            lock (_searchPaths)
            {
                int existing = IndexOfSearchPath(path);
                if (existing >= 0)
                {
                    // A path already present is only ever moved earlier, never later; index must
                    // lie within 0..Count or Insert throws.
                    if (index < existing)
                    {
                        _searchPaths.RemoveAt(existing);
                        _searchPaths.Insert(index, path);
                    }
                    // else leave it alone
                }
                else
                {
                    _searchPaths.Insert(index, path);
                }
            }
        }

        /// <summary>
        /// Clears all the search paths from the list.
        /// </summary>
        public static void ClearSearchPaths()
        {
            lock (_searchPaths)
            {
                _searchPaths.Clear();
            }
        }
    }
}

/*
 * Compares connection properties by value for hash-based collections, and two nulls count as
 * equal. It is used through the shared Default instance.
 */
using System.Collections.Generic;

namespace ContentManager.DataModel
{
    public class SftpConnectionPropertiesComparer : IEqualityComparer<SftpConnectionProperties>
    {
        /// <summary>
        /// Private, so the shared Default instance is the only instance.
        /// </summary>
        private SftpConnectionPropertiesComparer()
        {
        }

        public bool Equals(SftpConnectionProperties x, SftpConnectionProperties y)
        {
            return x == null && y == null || x != null && y != null && x.Equals(y);
        }

        public int GetHashCode(SftpConnectionProperties obj)
        {
            // Null hashes to 0, and every other value uses its own value-based GetHashCode.
            return obj == null ? 0 : obj.GetHashCode();
        }

        public static readonly SftpConnectionPropertiesComparer Default = new SftpConnectionPropertiesComparer();
    }
}

/*
 * Makes blank strings and NullValue count as the same key. Both Equals and GetHashCode go through
 * Converted, so strings that compare equal also hash alike.
 */
using System;
using System.Collections.Generic;

namespace ContentManager.UI.ViewModels.Apps
{
    // Compares strings with the given comparer, treating null or whitespace values as the configured null value.
    public class MappedStringComparer : IEqualityComparer<string>
    {
        private readonly StringComparer _comparer;
        private readonly string _nullValue;


        public MappedStringComparer(StringComparer comparer, string nullValue)
        {
            // A null comparer falls back to culture-sensitive, case-sensitive comparison with the
            // current culture.
            _comparer = comparer ?? StringComparer.CurrentCulture;
            _nullValue = nullValue;
        }


        public StringComparer Comparer
        {
            get
            {
                return _comparer;
            }
        }

        public string NullValue
        {
            get
            {
                return _nullValue;
            }
        }

        public string Converted(string value)
        {
            // With NullValue "(none)", both null and "  " become "(none)". So Equals(null, "  ")
            // and Equals("", "(none)") are both true.
            return string.IsNullOrWhiteSpace(value)
                   ? NullValue
                   : value;
        }


        public bool Equals(string x, string y)
        {
            return _comparer.Equals(Converted(x), Converted(y));
        }

        public int GetHashCode(string obj)
        {
            return _comparer.GetHashCode(Converted(obj));
        }
    }
}

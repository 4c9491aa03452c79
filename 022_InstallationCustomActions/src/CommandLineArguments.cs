/*
 * Collects key=value strings and joins them into one comma-separated value, with any non-empty
 * original value placed first.
 */
using System.Collections.Generic;
using System.Linq;

namespace InstallationCustomActions
{
    internal class CommandLineArguments
    {
        private readonly List<string> _args = new List<string>();

        public bool HasValues => _args.Any();
        public string OriginalValue { get; set; }

        public void Add(string key, object value) => _args.Add(string.Format("{0}={1}", key, value));

        public string Value => string.Join(",", OriginalValueAndArgs);

        private IEnumerable<string> OriginalValueAndArgs
        {
            get
            {
                // For example, an OriginalValue of "A=0" plus an added "B=1" gives "A=0,B=1". A
                // null or empty original is dropped, so the result never starts with a comma.
                return !string.IsNullOrEmpty(OriginalValue)
                    ? Enumerable.Repeat(OriginalValue, 1).Concat(_args)
                    : _args;
            }
        }
    }
}

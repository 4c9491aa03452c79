/*
 * Keeps one process-wide list of host-name regular expressions and tests whether a URI's host
 * matches any of them. The list is static, so every caller shares it. RegisterWhitelist replaces
 * the whole list at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using static Logging;

namespace ZalvaTro.Download
{
    public static class CloudServerWhitelist
    {
        static readonly List<string> _entries = new List<string>();

        public static IEnumerable<string> Entries => _entries;

        public static void RegisterWhitelist(IEnumerable<string> hostNameRegExList)
        {
            // Clearing first makes registration a replacement rather than an addition. A null
            // argument leaves the list empty, so no host matches.
            _entries.Clear();
            if (hostNameRegExList != null)
            {
                _entries.AddRange(hostNameRegExList);
            }
        }

        public static bool IsZalvatroCloudUri(Uri location)
        {
            return Entries.Any(x => TestRegex(x, location.Host));
        }

        static bool TestRegex(string regexString, string host)
        {
            try
            {
                // The pattern is not anchored, so a pattern without ^ and $ matches when it occurs
                // anywhere in the host name.
                return new Regex(regexString).IsMatch(host);
            }
            catch (Exception e)
            {
                // A malformed pattern is logged and counts as no match, so Any moves on and the
                // remaining entries are still tried.
                Logger.Warn($"Unexpected exception validating host '{host}' against regular expression '{regexString}'.", e);
                return false;
            }
        }
    }
}

using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace ZalvaTro.Download.LiveData
{
    /// <summary>
    /// A date and time in the W3C profile of ISO 8601 (YYYY, YYYY-MM, YYYY-MM-DD,
    /// YYYY-MM-DDThh:mmTZD, YYYY-MM-DDThh:mm:ssTZD, YYYY-MM-DDThh:mm:ss.sTZD), as feeds write it.
    /// A time must carry its zone designator: "Z" or +hh:mm / -hh:mm.
    /// </summary>
    public struct W3CDateTime
    {
        private static readonly Regex Pattern = new Regex(
            @"^\s*(?<year>\d{4})(-(?<month>\d{2})(-(?<day>\d{2})(T(?<hour>\d{2}):(?<minute>\d{2})(:(?<second>\d{2})(\.(?<fraction>\d+))?)?(?<zone>Z|[+-]\d{2}:\d{2}))?)?)?\s*$",
            RegexOptions.Compiled | RegexOptions.CultureInvariant);

        private readonly DateTime _utc;

        private W3CDateTime(DateTime utc)
        {
            _utc = utc;
        }

        public DateTime Local => _utc.ToLocalTime();

        public static bool TryParse(string text, out W3CDateTime result)
        {
            result = default;
            if (string.IsNullOrEmpty(text))
            {
                return false;
            }

            Match match = Pattern.Match(text);
            if (!match.Success)
            {
                return false;
            }

            try
            {
                int year = Number(match, "year", 1);
                int month = Number(match, "month", 1);
                int day = Number(match, "day", 1);
                int hour = Number(match, "hour", 0);
                int minute = Number(match, "minute", 0);
                int second = Number(match, "second", 0);

                DateTime value = new DateTime(year, month, day, hour, minute, second, DateTimeKind.Utc);
                Group fraction = match.Groups["fraction"];
                if (fraction.Success)
                {
                    value = value.AddTicks((long)(double.Parse("0." + fraction.Value, CultureInfo.InvariantCulture) * TimeSpan.TicksPerSecond));
                }

                TimeSpan offset = TimeSpan.Zero;
                Group zone = match.Groups["zone"];
                if (zone.Success && zone.Value != "Z")
                {
                    offset = new TimeSpan(int.Parse(zone.Value.Substring(1, 2), CultureInfo.InvariantCulture),
                                          int.Parse(zone.Value.Substring(4, 2), CultureInfo.InvariantCulture), 0);
                    if (zone.Value[0] == '-')
                    {
                        offset = offset.Negate();
                    }
                }

                // The text gives local time at the offset; UTC is that time less the offset.
                result = new W3CDateTime(value - offset);
                return true;
            }
            catch (ArgumentOutOfRangeException)
            {
                return false;
            }
        }

        private static int Number(Match match, string group, int missing)
        {
            Group g = match.Groups[group];
            return g.Success ? int.Parse(g.Value, CultureInfo.InvariantCulture) : missing;
        }
    }
}

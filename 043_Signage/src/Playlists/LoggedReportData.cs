using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace Signage.Playlists
{
    /// <summary>
    /// One entry written to the report data log by the LogReportData script command: a key and the
    /// values given after it, serialised as JSON.
    /// </summary>
    internal class LoggedReportData
    {
        public static readonly JsonSerializerOptions JsonSserializerOptions = new JsonSerializerOptions();

        public string Key { get; set; }

        public List<string> Values { get; private set; } = new List<string>();

        public void SetValues(IEnumerable<string> values)
        {
            Values = values?.ToList() ?? new List<string>();
        }
    }
}

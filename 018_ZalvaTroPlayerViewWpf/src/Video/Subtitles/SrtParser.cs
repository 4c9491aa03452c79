using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;

namespace ZalvaTro.PlayerViewWpf.Video.Subtitles
{
  /// <summary>
  /// Reads SubRip (.srt) cues: an optional number line, a "00:00:01,000 --> 00:00:04,000" timing
  /// line, then text lines up to a blank line. Returns null when the stream holds no cue.
  /// </summary>
  internal class SrtParser : SubtitleParser
  {
    private static readonly Regex TimingLine = new Regex(
      @"^\s*(?<start>[\d:.,]+)\s*-->\s*(?<end>[\d:.,]+)", RegexOptions.Compiled);

    public List<SubtitleItem> ParseStream(Stream srtStream)
    {
      var items = new List<SubtitleItem>();
      using (var reader = new StreamReader(srtStream))
      {
        SubtitleItem current = null;
        string line;
        while ((line = reader.ReadLine()) != null)
        {
          var match = TimingLine.Match(line);
          if (match.Success && TryParseTime(match.Groups["start"].Value, out var start) && TryParseTime(match.Groups["end"].Value, out var end))
          {
            current = new SubtitleItem { StartTime = start, EndTime = end };
            items.Add(current);
          }
          else if (string.IsNullOrWhiteSpace(line))
          {
            current = null;
          }
          else if (current != null)
          {
            current.Lines.Add(line.Trim());
          }
        }
      }

      return items.Count > 0 ? items : null;
    }

    /// <summary>
    /// Parses "hh:mm:ss,fff", "hh:mm:ss.fff" or "mm:ss.fff" into milliseconds.
    /// </summary>
    internal static bool TryParseTime(string text, out int milliseconds)
    {
      milliseconds = 0;
      var parts = text.Replace(',', '.').Split(':');
      if (parts.Length < 2 || parts.Length > 3)
        return false;

      if (!double.TryParse(parts[parts.Length - 1], NumberStyles.Float, CultureInfo.InvariantCulture, out var seconds))
        return false;
      if (!int.TryParse(parts[parts.Length - 2], NumberStyles.Integer, CultureInfo.InvariantCulture, out var minutes))
        return false;
      var hours = 0;
      if (parts.Length == 3 && !int.TryParse(parts[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out hours))
        return false;

      milliseconds = (int)Math.Round(((hours * 60 + minutes) * 60 + seconds) * 1000);
      return true;
    }
  }
}

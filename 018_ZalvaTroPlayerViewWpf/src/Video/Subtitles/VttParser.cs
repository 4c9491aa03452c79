using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace ZalvaTro.PlayerViewWpf.Video.Subtitles
{
  /// <summary>
  /// Reads WebVTT cues: after the "WEBVTT" header, each cue has an optional identifier line, a
  /// "00:01.000 --> 00:04.000" timing line (cue settings after it are ignored), then text lines up
  /// to a blank line; NOTE, STYLE and REGION blocks are skipped and voice/format tags stripped.
  /// Returns null when the stream is not WebVTT or holds no cue.
  /// </summary>
  internal class VttParser : SubtitleParser
  {
    private static readonly Regex TimingLine = new Regex(
      @"^\s*(?<start>[\d:.]+)\s*-->\s*(?<end>[\d:.]+)", RegexOptions.Compiled);
    private static readonly Regex Tags = new Regex(@"<[^>]*>", RegexOptions.Compiled);

    public List<SubtitleItem> ParseStream(Stream vttStream)
    {
      var items = new List<SubtitleItem>();
      using (var reader = new StreamReader(vttStream))
      {
        var header = reader.ReadLine();
        if (header == null || !header.TrimStart('\uFEFF').StartsWith("WEBVTT"))
          return null;

        SubtitleItem current = null;
        var skippingBlock = false;
        string line;
        while ((line = reader.ReadLine()) != null)
        {
          if (string.IsNullOrWhiteSpace(line))
          {
            current = null;
            skippingBlock = false;
            continue;
          }

          if (skippingBlock)
            continue;

          if (current == null && (line.StartsWith("NOTE") || line.StartsWith("STYLE") || line.StartsWith("REGION")))
          {
            skippingBlock = true;
            continue;
          }

          var match = TimingLine.Match(line);
          if (match.Success && SrtParser.TryParseTime(match.Groups["start"].Value, out var start) && SrtParser.TryParseTime(match.Groups["end"].Value, out var end))
          {
            current = new SubtitleItem { StartTime = start, EndTime = end };
            items.Add(current);
          }
          else if (current != null)
          {
            current.Lines.Add(Tags.Replace(line, string.Empty).Trim());
          }
        }
      }

      return items.Count > 0 ? items : null;
    }
  }
}

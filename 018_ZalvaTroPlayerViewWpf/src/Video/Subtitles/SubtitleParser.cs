/*
 * Parser that reads a subtitle stream into a list of subtitle items.
 */
using System.Collections.Generic;
using System.IO;

namespace ZalvaTro.PlayerViewWpf.Video.Subtitles
{
  internal interface SubtitleParser
  {
    List<SubtitleItem> ParseStream(Stream vttStream);
  }
}

/*
 * Holds one subtitle cue: a start and end time in milliseconds and its text lines, which ToString
 * and SubtitleText join with newlines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media.Animation;

namespace ZalvaTro.PlayerViewWpf.Video.Subtitles
{
    public class SubtitleItem
    {
        public int StartTime { get; set; }
        public int EndTime { get; set; }
        public List<string> Lines { get; set; }

        public SubtitleItem()
        {
            Lines = new List<string>();
        }

        public override string ToString()
        {
            // The times are read as milliseconds; for example, StartTime 61500 with the "G" format
            // prints 0:00:01:01.5000000.
            TimeSpan startTimeSpan = new TimeSpan(0, 0, 0, 0, StartTime);
            TimeSpan endTimeSpan = new TimeSpan(0, 0, 0, 0, EndTime);

            return string.Format("{0} --> {1}: {2}",
                startTimeSpan.ToString("G"),
                endTimeSpan.ToString("G"),
                string.Join(Environment.NewLine, Lines));
        }

        public string SubtitleText
        {
            get { return string.Join(Environment.NewLine, Lines); }
        }
    }
}

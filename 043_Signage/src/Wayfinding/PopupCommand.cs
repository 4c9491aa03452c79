/*
 * Holds a request to show or hide a popup in a named region, with an optional location, breadcrumb
 * index, offset and alignment, and parses alignment text into a PopupAlignment value.
 */
using System;
using ZalvaTro.Base;

namespace Signage.Wayfinding
{
    public class PopupCommand
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public PopupCommand(PopupAction action, string regionName)
        {
            // An empty name is rejected as well as null, and both throw ArgumentNullException.
            if (String.IsNullOrEmpty(regionName)) throw new ArgumentNullException("regionName");
            Action = action;
            RegionName = regionName;
        }
        public PopupAction Action { get; }
        public string RegionName { get; }
        public int? BreadcrumbIndex { get; set; }
        public PointD? Location { get; set; }
        /// <summary>
        /// Starts at (0, 0), so a command without an offset places the popup right on its anchor
        /// point.
        /// </summary>
        public PointD Offset { get; set; } = new PointD(0, 0);
        public PopupAlignment Alignment { get; set; }

        /// <summary>
        /// Gets the PopupAlignment enum value for the specified alignment text.  Will return
        /// PopupAlignment.Best if the input text was not parseable.
        /// </summary>
        /// <param name="alignmentText">The text to convert to a PopupAlignment value.</param>
        /// <param name="alignment">The resulting PopupAlignment enum.</param>
        /// <returns>True if successful, false if unsuccessful.</returns>
        public static bool TryParseAlignment(string alignmentText, out PopupAlignment alignment)
        {
            // The text is upper-cased before matching, so "topLeft" and "TOPLEFT" both match; the
            // text must not be null.
            switch (alignmentText.ToUpperInvariant())
            {
                case "BEST":
                    alignment = PopupAlignment.Best;
                    break;
                case "TOPLEFT":
                    alignment = PopupAlignment.TopLeft;
                    break;
                case "TOP":
                    alignment = PopupAlignment.Top;
                    break;
                case "TOPRIGHT":
                    alignment = PopupAlignment.TopRight;
                    break;
                case "LEFT":
                    alignment = PopupAlignment.Left;
                    break;
                case "CENTER":
                    alignment = PopupAlignment.Center;
                    break;
                case "RIGHT":
                    alignment = PopupAlignment.Right;
                    break;
                case "BOTTOMLEFT":
                    alignment = PopupAlignment.BottomLeft;
                    break;
                case "BOTTOM":
                    alignment = PopupAlignment.Bottom;
                    break;
                case "BOTTOMRIGHT":
                    alignment = PopupAlignment.BottomRight;
                    break;

                default:
                    // Best is written even on failure, so a caller that ignores the return value
                    // still gets a usable value.
                    alignment = PopupAlignment.Best;
                    return false;
            }

            return true;
        }
    }
}

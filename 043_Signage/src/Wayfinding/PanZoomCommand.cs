using System;
using System.Linq;
using ZalvaTro.Wayfinding;
using ContentManager.DataModel;

namespace Signage.Wayfinding
{
    /// <summary>
    /// Describes a request to pan or zoom a map.
    /// </summary>
    public class PanZoomCommand : ICloneable
    {
        /// <summary>
        /// Gets the action to perform.
        /// </summary>
        public PanZoomCommandAction Action { get; }

        /// <summary>
        /// Gets or sets a value indicating whether the action should be animated or
        /// applied instantly.
        /// </summary>
        public bool IsAnimated { get; set; } = false;


        /// <summary>
        /// Gets or sets the index of the desired floor to pan/zoom to, or negative
        /// if it is undetermined.
        /// </summary>
        public int FloorIndex { get; set; } = -1;

        /// <summary>
        /// Gets or sets the X-coordinate to pan/zoom to.
        /// </summary>
        public double X { get; set; }

        /// <summary>
        /// Gets or sets the Y-coordinate to pan/zoom to.
        /// </summary>
        public double Y { get; set; }

        /// <summary>
        /// Gets or sets the X2-coordinate to pan/zoom to.
        /// </summary>
        public double X2 { get; set; }

        /// <summary>
        /// Gets or sets the Y2-coordinate to pan/zoom to.
        /// </summary>
        public double Y2 { get; set; }

        /// <summary>
        /// Gets or sets the scale or factor, which depends on the Action.
        /// </summary>
        public double ContentScaleOrFactor { get; set; }

        /// <summary>
        /// Gets or sets the duration of the animation. Not used if IsAnimated is false.
        /// </summary>
        public TimeSpan AnimationDuration { get; set; }

        /// <summary>
        /// Gets or sets the easing mode to use when animating. Not used if IsAnimated is false.
        /// </summary>
        public AnimationEasingMode EasingMode { get; set; }

        /// <summary>
        /// Gets or sets the optional breadcrumb index of the breadcrumb that should be
        /// visible once the map reaches its destination.
        /// </summary>
        public int? BreadcrumbIndex { get; set; } = null;

        /// <summary>
        /// Initializes a new instance of the PanZoomCommand class.
        /// </summary>
        public PanZoomCommand(PanZoomCommandAction action)
        {
            Action = action;
        }

        /// <summary>
        /// Gets a copy of the object.
        /// </summary>
        /// <returns>
        /// A clone of the object.
        /// </returns>
        public object Clone()
        {
            // BreadcrumbIndex is part of the copy, so a clone keeps the same BreadcrumbIndex.
            return new PanZoomCommand(this.Action)
            {
                FloorIndex = FloorIndex,
                IsAnimated = IsAnimated,
                X = X,
                Y = Y,
                X2 = X2,
                Y2 = Y2,
                ContentScaleOrFactor = ContentScaleOrFactor,
                AnimationDuration = AnimationDuration,
                EasingMode = EasingMode,
                BreadcrumbIndex = BreadcrumbIndex
            };
        }

        /// <summary>
        /// Parses the animation duration from the specified string.
        /// </summary>
        /// <param name="durationText">
        /// The text to parse.
        /// </param>
        /// <param name="allowForever">
        /// Value indicating whether or not to support a token of "forever".
        /// </param>
        /// <param name="result">
        /// The duration, if successful; otherwise, zero.
        /// </param>
        /// <returns>
        /// Value indicating whether or not the parse was successful.
        /// </returns>
        public static bool TryParseAnimationDuration(string durationText, bool allowForever, out TimeSpan result)
        {
            // The "forever" token is accepted only when allowed, and is reported as -1 second.
            if (allowForever && "forever".Equals(durationText, StringComparison.InvariantCultureIgnoreCase))
            {
                result = TimeSpan.FromSeconds(-1);
                return true;
            }

            // The "ms" suffix must be checked before "s", because "ms" also ends with "s".
            // Stripping it falls through to the millisecond parse, so "250ms" becomes 250 ms.
            if (durationText.EndsWith("ms", StringComparison.InvariantCultureIgnoreCase))
            {
                durationText = durationText.Substring(0, durationText.Length - "ms".Length);
            }
            else if (durationText.EndsWith("s", StringComparison.InvariantCultureIgnoreCase))
            {
                // A seconds value is returned immediately: "1.5s" becomes 1.5 s. A bad number
                // before "s" fails instead of falling through to the millisecond parse.
                var secondsText = durationText.Substring(0, durationText.Length - "s".Length);
                double seconds;
                if (double.TryParse(secondsText, out seconds))
                {
                    result = TimeSpan.FromSeconds(seconds);
                    return true;
                }
                result = TimeSpan.Zero;
                return false;
            }

            double milliseconds;
            // A bare number is read as milliseconds, so "500" becomes 0.5 s. A null durationText
            // throws at EndsWith above.
            if (double.TryParse(durationText, out milliseconds))
            {
                result = TimeSpan.FromMilliseconds(milliseconds);
                return true;
            }

            result = TimeSpan.Zero;
            return false;
        }
    }
}

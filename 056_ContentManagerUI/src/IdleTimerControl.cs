using System;
using ContentManager.DataModel;

namespace ContentManager.UI
{
    /// <summary>
    /// How long an interactive content waits, untouched, before it counts as done playing (unchecked: it plays until
    /// touched). The duration may not be under the channel minimum.
    /// </summary>
    public class IdleTimerControl : OptionalDurationPropertiesControl
    {
        public IdleTimerControl() : base("&Idle timer:", "Idle timer")
        {
        }

        protected override TimeSpan MinimumDuration => Channel.MinimumIdleTimerDuration;

        protected override (bool isChecked, TimeSpan duration) ReadValue(object value)
        {
            var duration = ((InteractiveContent)value).IdleTimerDuration;
            return duration != TimeSpan.Zero ? (true, duration) : (false, MinimumDuration);
        }

        protected override void WriteValue(object value, bool isChecked, TimeSpan duration)
        {
            ((InteractiveContent)value).IdleTimerDuration = isChecked ? duration : TimeSpan.Zero;
        }
    }
}

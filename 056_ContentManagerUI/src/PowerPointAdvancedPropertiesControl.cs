using ContentManager.DataModel;

namespace ContentManager.UI
{
    /// <summary>Whether a PowerPoint presentation's slides all take the content's duration instead of their own timings.</summary>
    public class PowerPointAdvancedPropertiesControl : CheckBoxPropertiesControl
    {
        public PowerPointAdvancedPropertiesControl() : base("&Override the slide durations of the presentation", "Slides")
        {
        }

        protected override bool ReadValue(object value) => ((PowerPointContent)value).OverrideSlideDurations;

        protected override void WriteValue(object value, bool isChecked) => ((PowerPointContent)value).OverrideSlideDurations = isChecked;
    }
}

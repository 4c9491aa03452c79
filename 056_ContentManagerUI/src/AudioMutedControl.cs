using ContentManager.DataModel;

namespace ContentManager.UI
{
    /// <summary>Whether a video plays with its sound muted.</summary>
    public class AudioMutedControl : CheckBoxPropertiesControl
    {
        public AudioMutedControl() : base("&Mute audio", "Audio")
        {
        }

        protected override bool ReadValue(object value) => ((VideoContent)value).AudioMuted;

        protected override void WriteValue(object value, bool isChecked) => ((VideoContent)value).AudioMuted = isChecked;
    }
}

using ContentManager.DataModel;

namespace ContentManager.UI
{
    /// <summary>Whether a content feed plays only the items whose own conditions hold.</summary>
    public class UseContentConditionsPropertiesControl : CheckBoxPropertiesControl
    {
        public UseContentConditionsPropertiesControl() : base("Use the &conditions of the feed's contents", "Conditions")
        {
        }

        protected override bool ReadValue(object value) => ((ContentFeedContent)value).UseContentConditions;

        protected override void WriteValue(object value, bool isChecked) => ((ContentFeedContent)value).UseContentConditions = isChecked;
    }
}

namespace ContentManager.UI
{
    /// <summary>
    /// Implements a control that operates on a dynamic URL.
    /// </summary>
    public class DetailUrlBasedPropertiesControl : UI.PropertyControls.UrlBasedPropertiesControl
    {
        public DetailUrlBasedPropertiesControl()
        {
        }

        /// <summary>
        /// Always valid, whatever URL is entered.
        /// </summary>
        public override bool IsValid => true;
    }
}

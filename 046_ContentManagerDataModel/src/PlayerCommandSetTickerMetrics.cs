using ContentManager.Util;

namespace ContentManager.DataModel
{
    /// <summary>
    /// This class implements a Player Command to ticker metrics on a scheduled basis.
    /// </summary>
    public class PlayerCommandSetTickerMetrics : PlayerCommand
    {
        /// <summary>
        /// Name used for ticker speed.
        /// </summary>
        public const string PropertyNameSpeed = "Speed";

        #region Constructors and Destructors ...

        /// <summary>
        /// Without a stored speed the getter gives 100.
        /// </summary>
        public PlayerCommandSetTickerMetrics()
        {
        }
        #endregion

        #region Public Props ...

        /// <summary>
        /// Gets or sets speed.
        /// </summary>
        public virtual int Speed
        {
            // Stored text that is not an integer throws FormatException.
            get => !Attributes.TryGetValue(PropertyNameSpeed, out string st) ? 100 : int.Parse(st, I18n.InvariantCulture);
            set => Attributes[PropertyNameSpeed] = value.ToString(I18n.InvariantCulture);
        }

        /// <summary>
        /// Ticker settings are profile-specific.
        /// </summary>
        protected override bool IsProfileSpecific => true;

        #endregion
    }
}

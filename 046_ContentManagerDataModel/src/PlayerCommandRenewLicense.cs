namespace ContentManager.DataModel
{
    /// <summary>
    /// This PlayerCommand is used to renew a license key on the player.
    /// </summary>
    public class PlayerCommandRenewLicense : PlayerCommand
    {
        #region Constructors and Destructors ...

        /// <summary>
        /// Constructor
        /// </summary>
        public PlayerCommandRenewLicense()
        {
        }

        /// <summary>
        /// Constructor taking a license key.
        /// </summary>
        /// <param name="licenseKey">key to renew.</param>
        public PlayerCommandRenewLicense(string licenseKey)
        {
            // Runs the property setter, which writes only when the value changes; a null key on a
            // new command adds no entry.
            LicenseKey = licenseKey;
        }

        #endregion

        #region Public props ...

        /// <summary>
        /// Gets or sets license key.
        /// </summary>
        public virtual string LicenseKey
        {
            get
            {
                Attributes.TryGetValue("LicenseKey", out string licenseKey);
                return licenseKey;
            }
            set
            {
                // A value equal to the current one, including null when the key is absent, leaves
                // Attributes unchanged.
                if (value != LicenseKey)
                {
                    Attributes["LicenseKey"] = value;
                }
            }
        }

        #endregion
    }
}

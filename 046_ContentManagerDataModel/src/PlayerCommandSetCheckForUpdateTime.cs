using System;

using Util = ContentManager.Util;

namespace ContentManager.DataModel
{
    /// <summary>
    /// Set the time for the player to check for a software update in the next 24 hours
    /// </summary>
    public class PlayerCommandSetCheckForUpdateTime : PlayerCommand
    {
        /// <summary>
        /// Without a stored time, CheckForUpdateTime reads as the current local time on every get.
        /// </summary>
        public PlayerCommandSetCheckForUpdateTime()
        {
        }

        public PlayerCommandSetCheckForUpdateTime(DateTime dt)
        {
            CheckForUpdateTime = dt;
        }

        /// <summary>
        /// The time for the player to check for updates.
        /// </summary>
        public virtual DateTime CheckForUpdateTime
        {
            get
            {
                if (Attributes.TryGetValue("CheckForUpdateTime", out string checkForUpdateTimeText))
                {
                    // Invariant culture on both sides keeps the text parseable whatever the
                    // machine's culture.
                    return DateTime.Parse(checkForUpdateTimeText, Util.I18n.InvariantCulture);
                }
                else
                {
                    return DateTime.Now;
                }
            }
            set
            {
                // Writes only when the value differs from the current read value.
                if (value != CheckForUpdateTime)
                {
                    Attributes["CheckForUpdateTime"] = value.ToString(Util.I18n.InvariantCulture);
                }
            }
        }
    }
}

/*
 * Player command holding a reboot time as invariant-culture text in the "RebootTime" attribute.
 */
using ContentManager.Util;
using System;

using Util = ContentManager.Util;

namespace ContentManager.DataModel
{
    /// <summary>
    /// Set the time for the Auto Reboot to occur in the next 24 hours
    /// </summary>
    public class PlayerCommandSetAutoRebootTime : PlayerCommand
    {
        public PlayerCommandSetAutoRebootTime()
        {
        }

        public PlayerCommandSetAutoRebootTime(DateTime dt)
        {
            RebootTime = dt;
        }

        public virtual DateTime RebootTime
        {
            get
            {
                // With no stored value the getter returns the current local time, so each read
                // differs until a time is set.
                if (!Attributes.TryGetValue("RebootTime", out string st))
                    return DateTime.Now;
                return DateTime.Parse(st, Util.I18n.InvariantCulture);
            }
            set
            {
                // Compares with the getter first; on a new command that is DateTime.Now, so only a
                // value exactly equal to it is skipped.
                if (value != RebootTime)
                    Attributes["RebootTime"] = value.ToString(Util.I18n.InvariantCulture);
            }
        }
    }
}

/*
 * Player command holding a start time as invariant-culture text in the "StartTime" attribute.
 */
using System;
using Util = ContentManager.Util;

namespace ContentManager.DataModel
{
    public class PlayerCommandSetDisplayOffStart : PlayerCommand
    {
        public PlayerCommandSetDisplayOffStart()
        {
        }

        public PlayerCommandSetDisplayOffStart(DateTime dt)
        {
            StartTime = dt;
        }

        public virtual DateTime StartTime
        {
            // An unset start time reads as the current local time.
            get => (!Attributes.TryGetValue("StartTime", out string st))
                    ? DateTime.Now
                    : DateTime.Parse(st, Util.I18n.InvariantCulture);
            set
            {
                // Writes only when the value differs from the current reading, so repeating the
                // same assignment leaves the attribute unchanged.
                if (value != StartTime)
                {
                    Attributes["StartTime"] = value.ToString(Util.I18n.InvariantCulture);
                }
            }
        }
    }
}

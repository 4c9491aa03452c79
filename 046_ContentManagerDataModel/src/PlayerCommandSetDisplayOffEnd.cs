/*
 * Player command holding an end time and an auto-adjust flag as attributes, with the time stored
 * as invariant-culture text.
 */
using System;
using Util = ContentManager.Util;

namespace ContentManager.DataModel
{
    public class PlayerCommandSetDisplayOffEnd : PlayerCommand
    {
        public PlayerCommandSetDisplayOffEnd()
        {
        }

        public PlayerCommandSetDisplayOffEnd(DateTime dt, bool autoAdjustOnPowerOn)
        {
            EndTime = dt;
            AutoAdjustOnPowerOn = autoAdjustOnPowerOn;
        }

        public virtual DateTime EndTime
        {
            // An unset end time reads as the current local time.
            get => !Attributes.TryGetValue("EndTime", out string endTimeText)
                    ? DateTime.Now
                    : DateTime.Parse(endTimeText, Util.I18n.InvariantCulture);
            set
            {
                if (value != EndTime)
                {
                    Attributes["EndTime"] = value.ToString(Util.I18n.InvariantCulture);
                }
            }
        }

        public virtual bool AutoAdjustOnPowerOn
        {
            // A missing key reads false; stored text other than "True" or "False"
            // (case-insensitive) makes bool.Parse throw.
            get => Attributes.TryGetValue("AutoAdjustOnPowerOn", out string st) && bool.Parse(st);
            // bool.ToString writes "True" or "False", which bool.Parse reads back.
            set => Attributes["AutoAdjustOnPowerOn"] = value.ToString();
        }
    }
}

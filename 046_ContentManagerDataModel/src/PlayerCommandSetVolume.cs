/*
 * RS-232 player command holding a volume level as an invariant-culture integer in the
 * "VolumeLevel" attribute, next to the inherited display attributes.
 */
using Util = ContentManager.Util;
using System.Xml.Serialization;

namespace ContentManager.DataModel
{
    public class PlayerCommandSetVolume : PlayerCommandRs232
    {

        public PlayerCommandSetVolume()
        {
        }

        public PlayerCommandSetVolume(int volumeLevel)
        {
            VolumeLevel = volumeLevel;
        }

        #region Public Props ...

        /// <summary>
        /// Defines volume level.
        /// </summary>
        [XmlIgnore]
        public virtual int VolumeLevel
        {
            // A missing key reads 0; non-numeric text makes int.Parse throw.
            get => Attributes.TryGetValue("VolumeLevel", out string volumeLevel) ? int.Parse(volumeLevel, Util.I18n.InvariantCulture) : 0;

            set
            {
                // Because an unset level already reads 0, assigning 0 to a new command stores
                // nothing.
                if (value != VolumeLevel)
                {
                    Attributes["VolumeLevel"] = value.ToString(Util.I18n.InvariantCulture);
                }
            }
        }

        #endregion
    }
}

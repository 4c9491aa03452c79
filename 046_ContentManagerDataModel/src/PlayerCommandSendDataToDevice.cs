using System;

namespace ContentManager.DataModel
{
    /// <summary>
    /// This PlayerCommand is used to send an arbitrary data string to a specific device.
    /// </summary>
    [Serializable]
    public class PlayerCommandSendDataToDevice : PlayerCommand
    {
        /// <summary>
        /// Gets or sets data to send.
        /// </summary>
        public string Data
        {
            // Returns null when no data has been set.
            get
            {
                Attributes.TryGetValue("Data", out string data);
                return data;
            }
            set => Attributes["Data"] = value;
        }

        /// <summary>
        /// Gets or sets device to send data to.
        /// </summary>
        public string Device
        {
            get
            {
                Attributes.TryGetValue("Device", out string device);
                return device;
            }
            set => Attributes["Device"] = value;
        }
    }
}

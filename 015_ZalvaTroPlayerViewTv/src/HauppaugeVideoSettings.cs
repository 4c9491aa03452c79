using System.Xml.Serialization;

namespace ZalvaTro.PlayerViewTv
{
    /// <summary>
    /// Default values apply when an element is missing from the serialized XML.
    /// </summary>
    [XmlRoot("HauppaugeVideoSettings")]
    public class HauppaugeVideoSettings
    {
        [XmlElement("Muted")]
        public bool isMuted = false;

        /// <summary>
        /// Stored as a byte, so a serialized value must fit in 0 to 255.
        /// </summary>
        [XmlElement("Volume")]
        public byte Volume = 100;

        #region Input Configuration Settings

        /// <summary>
        /// input source
        /// </summary>
        [XmlElement("InputSource")]
        public string InputSource = HauppaugeVideoAdapter.DEFAULT_INPUT_SOURCE;

        /// <summary>
        /// backup of file format for serializing/deserializing file format into computer registry
        /// </summary>
        [XmlElement("CaptureFormat")]
        public string CaptureFormat = HauppaugeVideoAdapter.DEFAULT_FORMAT;

        #endregion Input Configuration Settings
    }
}

using System.Xml.Serialization;

namespace ContentManager.DataModel
{
    /// <remarks>
    /// Documentation on video Hex commands can be found in RS232-Serial Control Commands for Models PN2x55 and PN3x55/PN4x55.pdf<br/>
    /// ...at /Tools/3rd Party Tools/3rd party Source Code/Proine IR Display 
    /// </remarks>
    public class PlayerCommandSetMonitorInput : PlayerCommandRs232
    {
        #region Constructors and Destructors ...

        /// <summary>
        /// Display settings come from the PlayerCommandRs232 base.
        /// </summary>
        public PlayerCommandSetMonitorInput()
        {
        }

        #endregion

        #region Public Props ...

        /// <summary>
        /// Defines video input.
        /// </summary>
        [XmlIgnore]
        public virtual string VideoInput
        {
            // A missing input reads as "Unknown"; that placeholder text is not stored.
            get => !Attributes.TryGetValue("MonitorVideoInput", out string videoInput) ? "Unknown" : videoInput;
            set => Attributes["MonitorVideoInput"] = value;
        }

        #endregion
    }

}

using System;
using System.Text;
using System.Xml.Serialization;

namespace ContentManager.DataModel
{
    /// <summary>
    /// This class implements a general purpose Player Command to cover all but the most complicated possible parameter sets.
    /// </summary>
    [Serializable]
    public class PlayerCommandGeneral : PlayerCommand
    {

        #region Constructors and Destructors ...

        public PlayerCommandGeneral()
        {
        }

        /// <summary>
        /// Constructore
        /// </summary>
        /// <param name="commandName">Name of command type.</param>
        public PlayerCommandGeneral(string commandName)
            : this()
        {
            // Stored in the "_CommandName" attribute, so the name travels with the other
            // attributes.
            CommandName = commandName;
        }

        #endregion

        #region Public methods ...

        /// <summary>
        /// Fill in machine-specific information needed for DisplayOff and DisplayOn commands.<br/>
        /// Note: Most implicit attributes need not be predetermined at instantiation and, instead,
        /// are filled in (i.e. override) on the player. For some reason the display type settings
        /// are needed in ContentManager and are NOT implicitly determinable on the player. Note that
        /// to do this we are routing these implicit attributes through the implicit attributes list.
        /// </summary>
        /// <param name="machine">Machine to extract attributes from.</param>
        public override void SetImplicitAttributes(Machine machine)
        {
            // Checked before the base call, so a null machine never reaches
            // base.SetImplicitAttributes.
            if (machine == null)
            {
                throw new ArgumentNullException("machine");
            }

            base.SetImplicitAttributes(machine);

            // Only the auto-adjust display command receives display settings; every other general
            // command gets just the base attributes.
            if (CommandName == CommandNameAutoAdjustDisplay)
            {
                SetImplicitAttributesRs232(machine);
            }
        }

        private void SetImplicitAttributesRs232(Machine machine)
        {
            // Unlike PlayerCommandRs232, these always overwrite existing values.
            Attributes["DisplayType"] = machine.DisplayType.ToString();
            Attributes["DisplayPort"] = machine.DisplayPort;

            // Example: display ids 1, 2, 5 are stored as "1,2,5".
            Attributes["DisplayIds"] = string.Join(",", machine.DisplayIds);
        }

        #endregion

        #region Public props ...

        /// <summary>
        /// Helper function to set attribute data.
        /// </summary>
        /// <param name="key">Attribute key.</param>
        /// <param name="data">Command data.</param>
        public void SetAttributeData<T>(string key, T data)
        {
            // Values are XML-serialized and then Base64-encoded, so markup inside an attribute
            // value stays opaque.
            string strData = new ContentManager.Util.XmlSerializer<T>().ToStringNoHeader(data);
            Attributes[key] = Convert.ToBase64String(Encoding.UTF8.GetBytes(strData));
        }

        /// <summary>
        /// Helper function to get attribute data.
        /// </summary>
        /// <param name="key">Key name.</param>
        /// <param name="data">Data returned.</param>
        /// <returns>True=Found key, false=did not find key.</returns>
        public bool TryGetAttributeData<T>(string key, out T data)
        {
            if (!Attributes.TryGetValue(key, out string strData))
            {
                data = default;
                return false;
            }

            // Throws FormatException if the stored text is not valid Base64.
            string xml = Encoding.UTF8.GetString(Convert.FromBase64String(strData));
            using var serializer = new ContentManager.Util.LenientXmlSerializer<T>();
            // Deserializes with the lenient serializer through the base XmlSerializer type.
            data = serializer.FromString(xml);

            return true;
        }

        /// <summary>
        /// Gets name of command the player will execute.
        /// </summary>
        public virtual string CommandName
        {
            get
            {
                // Returns null when no name has been set.
                Attributes.TryGetValue("_CommandName", out string commandName);
                return commandName;
            }
            set => Attributes["_CommandName"] = value;
        }

        public override string ToString()
        {
            return CommandName;
        }

        protected override bool IsProfileSpecific
        {
            get
            {
                // These command names are profile-specific; any other general command is not.
                return
                    CommandName == CommandNameSetHotSpots
                    || CommandName == CommandNameStopPlayer
                    || CommandName == CommandNameSetDeploymentPollingInterval
                    || CommandName == CommandNameConfigureCommandPolling
                    || CommandName == CommandNameCheckDeployment
                    || CommandName == CommandNameConfigureDeploymentProperties;
            }
        }

        #endregion
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Util = ContentManager.Util;

namespace ContentManager.DataModel
{
    /// <summary>
    /// XmlInclude lets the serializer handle each listed subclass through this abstract base type.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(PlayerCommandDisplayOff))]
    [XmlInclude(typeof(PlayerCommandDisplayOn))]
    [XmlInclude(typeof(PlayerCommandEnableAutoDisplayPower))]
    [XmlInclude(typeof(PlayerCommandSetVolume))]
    [XmlInclude(typeof(PlayerCommandSetSettingByRs232))]
    [XmlInclude(typeof(PlayerCommandSetMonitorInput))]
    public abstract class PlayerCommandRs232 : PlayerCommand
    {
        // User-defined attribute key names
        private const string DisplayTypeKey = "DisplayType";
        private const string DisplayPortKey = "DisplayPort";
        private const string DisplayIdListKey = "DisplayIds";
        /// <summary>
        /// Key for a single display id, kept apart from the comma-separated list stored under
        /// DisplayIds.
        /// </summary>
        private const string DisplayIdKey = "DisplayId";

        #region Constructors and Destructors ...

        /// <summary>
        /// Subclasses get display settings through SetImplicitAttributes rather than through the
        /// constructor.
        /// </summary>
        public PlayerCommandRs232()
        {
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
            if (machine == null)
            {
                throw new ArgumentNullException(nameof(machine));
            }

            base.SetImplicitAttributes(machine);

            // Only keys that are missing are filled from the machine, so values set explicitly on
            // the command win.
            if (!Attributes.ContainsKey(DisplayTypeKey))
            {
                DisplayType = machine.DisplayType;
            }

            if (!Attributes.ContainsKey(DisplayPortKey))
            {
                DisplayPort = machine.DisplayPort;
            }

            if (!Attributes.ContainsKey(DisplayIdListKey))
            {
                // Stored as a comma-separated list, for example "1,2,3".
                DisplayIds = machine.DisplayIds.ToList();
            }
        }

        /// <summary>
        /// Gets or sets the display port type setting on the player.
        /// </summary>
        [XmlIgnore]
        public virtual string DisplayPort
        {
            get => (Attributes.TryGetValue(DisplayPortKey, out string s) ? s : null);

            set
            {
                if (value != DisplayPort)
                {
                    Attributes[DisplayPortKey] = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets single player matrix id.
        /// </summary>
        [XmlIgnore]
        public virtual uint DisplayId
        {
            get
            {
                // 0 when no DisplayId is stored; text that is not a uint throws FormatException.
                uint matricId = 0;

                if (Attributes.TryGetValue(DisplayIdKey, out string matricIdText))
                {
                    matricId = uint.Parse(matricIdText, Util.I18n.InvariantCulture);
                }

                return matricId;
            }
            set
            {
                if (value != DisplayId)
                {
                    Attributes[DisplayIdKey] = value.ToString(Util.I18n.InvariantCulture);
                }
            }
        }

        /// <summary>
        /// The numeric value of this determines the display type to send commands to at runtime.
        /// </summary>
        [XmlIgnore]
        public virtual MachineDisplayType DisplayType
        {
            // A missing value means NonRs232; an unknown name throws from Enum.Parse.
            get => Attributes.TryGetValue(DisplayTypeKey, out string st) ? (MachineDisplayType)Enum.Parse(typeof(MachineDisplayType), st) : MachineDisplayType.NonRs232;

            set
            {
                if (value != DisplayType)
                {
                    Attributes[DisplayTypeKey] = value.ToString();
                }
            }
        }

        /// <summary>
        /// Gets or sets with multiple displays attached (bussed) to the player.
        /// </summary>
        [XmlIgnore]
        public virtual List<uint> DisplayIds
        {
            get
            {
                // Without a stored list, the result is the single DisplayId, which is 0 by
                // default.
                var matricIdList = new List<uint>
                {
                    DisplayId
                };

                if (Attributes.TryGetValue(DisplayIdListKey, out string matricIdsText))
                {
                    // uint.MaxValue marks a failed parse, but TryParse sets matricId to 0 on
                    // failure.
                    uint matricId = uint.MaxValue;
                    matricIdList =
                        matricIdsText.Split(',')
                            .Select((m) =>
                            {
                                // Track here if single ID correct, but for the future
                                // we may want to let user know if one of the pieces
                                // comes apart
                                uint.TryParse(m, out matricId);
                                return matricId;
                            })
                            .Where((m) => matricId != uint.MaxValue)
                            .ToList();
                }

                return matricIdList;
            }
            set
            {
                // A null or empty list is stored as an empty string, not removed.
                var matricIdsText = string.Empty;
                if (value != null && value.Any())
                {
                    // Example: [1, 2, 5] becomes "1,2,5".
                    matricIdsText = string.Join(",", value.Select((n) => n.ToString()).ToArray());
                }

                Attributes[DisplayIdListKey] = matricIdsText;
            }
        }

        #endregion
    }
}

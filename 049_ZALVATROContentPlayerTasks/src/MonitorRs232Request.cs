using ContentManager.DataModel;
using ZalvaTro.Base;
using ZalvaTro.ContentPlayerShared.DeploymentManagement;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZALVATRO.ContentPlayerTasks
{
    /// <summary>
    /// Represents a request to monitor RS232 serial port. Immutable type.
    /// </summary>
    public class MonitorRs232Request
    {
        /// <summary>
        /// A set, so duplicate IDs passed in or taken from settings collapse to one, and the
        /// exposed order is the set's enumeration order rather than the order given.
        /// </summary>
        private readonly HashSet<uint> _displayIds = new HashSet<uint>();

        //--------------------------------------------------------------------------------------------------------

        /// <summary>
        /// Constructs the monitor RS232 request.
        /// </summary>
        public MonitorRs232Request(
            DeviceSettings deviceSettings, DeploymentConfigurationManager deploymentConfigMgr)
            : this(MachineDisplayType.NonRs232, null, null, deviceSettings, deploymentConfigMgr)
        {
        }

        //--------------------------------------------------------------------------------------------------------

        /// <summary>
        /// Constructs the monitor RS232 request.
        /// </summary>
        public MonitorRs232Request(
            MachineDisplayType displayType, 
            string displayPort, 
            IEnumerable<uint> displayIds,
            DeviceSettings deviceSettings, 
            DeploymentConfigurationManager deploymentConfigMgr)
        {
            // Both arguments are checked before any fallback runs, because the fallbacks below
            // read from them without further null checks.
            if (deviceSettings == null)
                throw new ArgumentNullException(nameof(deviceSettings));
            if (deploymentConfigMgr == null)
                throw new ArgumentNullException(nameof(deploymentConfigMgr));

            // get current configuration (if any), used for DisplayPort and DisplayIds and ConfigurationFileName:
            var deployedMachine = deploymentConfigMgr.FindConfiguration("(default)")?.Data?.FindMachine();

            // create a list with the display IDs:
            var ids = new List<uint>();
            // A null list is treated like an empty one, which lets the settings-only constructor
            // pass null and fall through to the device settings below.
            if(displayIds != null)
                ids.AddRange(displayIds);

            // set display type and display port, by the first one that resolved to an RS232 display type:
            DisplayType = displayType;
            DisplayPort = displayPort;
            // The source order is: the arguments, then device settings, then the deployed machine.
            // The first source whose type is not None supplies type, port and IDs together, so
            // they always come from the same place.
            if (!IsRs232DisplayType)
            {
                DisplayType = deviceSettings.DisplayType;
                DisplayPort = deviceSettings.DisplayPort;
                // The argument IDs are replaced here rather than merged, so IDs passed in with a
                // None type are dropped in favour of the source that supplied the type.
                ids = new List<uint>(deviceSettings.DisplayIds);

                // The deployed machine configuration could also have the "authoritative" display type. Kick this in
                // as an alternative.
                if (!IsRs232DisplayType && deployedMachine != null)
                {
                    // This is taken even if it is also None, so the request can end up None with
                    // the deployed machine's port and IDs.
                    DisplayType = deployedMachine.DisplayType;
                    DisplayPort = deployedMachine.DisplayPort;
                    ids = new List<uint>(deployedMachine.DisplayIds);
                }
            }

            // resolve display ids:
            _displayIds.UnionWith(ids);

            // resolve display port, by specificity. Note that while we can have multiple RS232 display ports, we are 
            // currently only monitoring one port at any given time. Also we may not be monitoring via MonitorControl3:
            if (string.IsNullOrEmpty(DisplayPort))
            {
                // The port is resolved separately from the type. If the chosen source had no port,
                // any other source's port is used, most specific first. The result can therefore
                // pair a type from one source with a port from another.
                DisplayPort = displayPort;
                if(string.IsNullOrEmpty(DisplayPort))
                {
                    DisplayPort = deviceSettings.DisplayPort;
                    if (string.IsNullOrEmpty(DisplayPort) && deployedMachine != null)
                    {
                        DisplayPort = deployedMachine.DisplayPort;
                    }
                }
            }

            // final fallback option: device settings display IDs. Don't necessarily want to clear
            // display IDs specified in this constructor, even if they're empty.
            if (!_displayIds.Any())
            {
                // This only runs when the chosen source gave no IDs at all. An explicit empty list
                // that comes with an RS232 type still ends up with the device settings' IDs here.
                _displayIds.UnionWith(deviceSettings.DisplayIds);
            }

            // store full path of config file, used to compare configuration state:
            ConfigurationFileName = deployedMachine?.DisplayConfigUrl?.Path ?? string.Empty;
        }

        //--------------------------------------------------------------------------------------------------------

        /// <summary>
        /// The display type, which will be one of the RS232 ones. If None, then the monitor should be stopped.
        /// </summary>
        public MachineDisplayType DisplayType { get; }

        //--------------------------------------------------------------------------------------------------------

        /// <summary>
        /// Which RS232 port to monitor.
        /// </summary>
        public string DisplayPort { get; }

        //--------------------------------------------------------------------------------------------------------

        /// <summary>
        /// Which display IDs to monitor for this port. If it's an individual port, Just One will be present. If it's a chain, then all will be present.
        /// </summary>
        public IEnumerable<uint> DisplayIds => _displayIds;

        //--------------------------------------------------------------------------------------------------------

        /// <summary>
        /// Which display configuration to use, or empty for none.
        /// </summary>
        public string ConfigurationFileName { get; }

        //--------------------------------------------------------------------------------------------------------

        /// <summary>
        /// Whether to use GenericDisplayControl instead of MonitorControl 3.x
        /// </summary>
        public bool UseGenericDisplayControl => DisplayType == MachineDisplayType.Generic;

        //--------------------------------------------------------------------------------------------------------

        /// <summary>
        /// Whether the display type specifies to use some RS232 monitoring at all.
        /// </summary>
        public bool IsRs232DisplayType => DisplayType != MachineDisplayType.NonRs232;

        //--------------------------------------------------------------------------------------------------------
        //--------------------------------------------------------------------------------------------------------

        /// <summary>
        /// Describes whether this object is equal to the given one.
        /// </summary>
        public override bool Equals(object obj)
        {
            // Equality compares only the four exposed values, so two requests built from different
            // sources that resolve to the same values compare equal. This lets a caller skip
            // restarting a monitor whose request has not changed.
            var other = obj as MonitorRs232Request;
            return other != null &&
                DisplayType == other.DisplayType &&
                DisplayPort == other.DisplayPort &&
                EqualsHelpers.ListEquals(DisplayIds, other.DisplayIds) &&
                ConfigurationFileName == other.ConfigurationFileName;
        }

        //--------------------------------------------------------------------------------------------------------

        /// <summary>
        /// Gets a hash code for this object.
        /// </summary>
        public override int GetHashCode()
        {
            // The IDs are hashed on their own first and then combined with the other fields, so
            // the hash covers the same values that Equals compares.
            var ids = HashHelper.GetHashCode(DisplayIds);
            return HashHelper.GetHashCode(DisplayType, DisplayPort, ConfigurationFileName, ids);
        }
        //--------------------------------------------------------------------------------------------------------

        /// <summary>
        /// A string representation of this object. Not culture-invariant.
        /// </summary>
        public override string ToString()
        {
            // The label reads ConfigurationFilePath while the property is ConfigurationFileName,
            // so search log output for this label.
            return $"DisplayType={DisplayType}, DisplayPort={DisplayPort}, DisplayIds={string.Join(",", DisplayIds)}, ConfigurationFilePath={ConfigurationFileName}";
        }

        //--------------------------------------------------------------------------------------------------------
    }
}

/*
 * Describes one request to control monitors over a serial port: display type, port, target ids and
 * configuration file. Requests compare by value across all four, and the hash code combines the
 * same four, so equal requests hash alike.
 */
using System.Collections.Generic;
using ZalvaTro.Base;
using ContentManager.DataModel;

namespace ContentPlayerService
{
    public class MonitorRs232Request
    {
        /// <summary>
        /// Filled once in the constructor from a copy of the caller's ids, so later changes to the
        /// caller's collection do not alter the request.
        /// </summary>
        private readonly List<uint> _displayIds = new List<uint>();

        public MonitorRs232Request(MachineDisplayType displayType, string displayPort,
                                   IEnumerable<uint> displayIds, string configurationFileName)
        {
            DisplayType = displayType;
            DisplayPort = displayPort;

            // A null sequence leaves the list empty rather than failing.
            if (displayIds != null)
                _displayIds.AddRange(displayIds);

            ConfigurationFileName = configurationFileName;
        }

        public MachineDisplayType DisplayType { get; private set; }
        public string DisplayPort { get; private set; }
        public IReadOnlyList<uint> DisplayIds { get { return _displayIds; } }
        public string ConfigurationFileName { get; private set; }

        /// <summary>
        /// Exposes the same list as DisplayIds, including all ids rather than a single one.
        /// </summary>
        public IEnumerable<uint> DisplayId { get { return _displayIds; } }

        public bool UseGenericDisplayControl { get { return DisplayType == MachineDisplayType.Generic; } }
        /// <summary>
        /// True for every display type other than NonRs232, Generic included.
        /// </summary>
        public bool IsRs232DisplayType { get { return DisplayType != MachineDisplayType.NonRs232; } }

        public override bool Equals(object obj)
        {
            MonitorRs232Request tmp = obj as MonitorRs232Request;
            if (tmp == null)
                return false;

            // Ids are compared with EqualsHelpers.ListEquals, and port and file name with ordinary
            // string equality.
            return DisplayType == tmp.DisplayType
                   && DisplayPort == tmp.DisplayPort
                   && EqualsHelpers.ListEquals(DisplayIds, tmp.DisplayIds)
                   && ConfigurationFileName == tmp.ConfigurationFileName;
        }

        public override int GetHashCode()
        {
            int hash = HashHelper.GetHashCode(DisplayIds);

            return HashHelper.GetHashCode(
                DisplayType,
                DisplayPort,
                ConfigurationFileName,
                hash);
        }

        public override string ToString()
        {
            return string.Format("DisplayType={0}, DisplayPort={1}, DisplayIds={2}, ConfigurationFilePath={3}", 
                DisplayType, DisplayPort, string.Join(",", DisplayIds), ConfigurationFileName);
        }
    }
}

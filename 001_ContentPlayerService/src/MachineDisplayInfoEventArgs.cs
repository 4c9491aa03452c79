/*
 * Carries optional facts about one display, where a null property means that fact is unknown;
 * DisplayId is a single-value view over DisplayIds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ContentManager.DataModel;

namespace ContentPlayerService
{
    public class MachineDisplayInfoEventArgs : EventArgs
    {
        public MachineDisplayType? DisplayType { get; set; }
        public string DisplayPort { get; set; }
        public IEnumerable<uint> DisplayIds { get; set; }

        public uint? DisplayId
        {
            get
            {
                var tmp = DisplayIds;
                // A null list gives null, but an empty list gives 0, because FirstOrDefault
                // returns the default uint.
                return tmp == null ? (uint?)null : tmp.FirstOrDefault();
            }
            set
            {
                // Setting replaces the whole list with one id, and null clears it.
                DisplayIds = (value == null) ? null : new[] {value.Value};
            }
        }

        public bool? IsDisplayConnected { get; set; }
        public bool? IsDisplayPoweredOn { get; set; }
        public string MonitorSerialNumber { get; set; }
        public string MonitorVideoInput { get; set; }
        public int? VolumeLevel { get; set; }
    }
}

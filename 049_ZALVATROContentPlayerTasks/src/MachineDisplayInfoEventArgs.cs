/*
 * Carries a display's state to event handlers; each value may be left null when the sender does
 * not know it.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using ContentManager.DataModel;

namespace ZALVATRO.ContentPlayerTasks
{
    public class MachineDisplayInfoEventArgs : EventArgs
    {
        public MachineDisplayType? DisplayType { get; set; }
        public string DisplayPort { get; set; }
        public IEnumerable<uint> DisplayIds { get; set; }
        /// <summary>
        /// Reads the first entry of DisplayIds, giving 0 for an empty list and null only when the
        /// list is null; setting it replaces DisplayIds with a single id, or null.
        /// </summary>
        public uint? DisplayId
        {
            get
            {
                var ids = DisplayIds;
                // ReSharper disable once PossibleMultipleEnumeration
                return ids != null ? ids.FirstOrDefault() : (uint?) null;
            }
            set { DisplayIds = value != null ? new[] {value.Value} : null; }
        }
        public bool? IsDisplayConnected { get; set; }
        public bool? IsDisplayPoweredOn { get; set; }
        public string MonitorSerialNumber { get; set; }
        public string MonitorVideoInput { get; set; }
        public int? VolumeLevel { get; set; }
    }
}

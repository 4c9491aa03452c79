/*
 * Turns a command's DisplayType, DisplayPort and DisplayIds parameters into an RS-232 monitor
 * request and hands it to the display control's auto-adjust. A missing parameter of the three
 * throws ArgumentException from ParameterValue.
 */
using ContentManager.DataModel;
using ZalvaTro.ContentPlayerShared.DeploymentManagement;
using ZalvaTro.ContentPlayerShared.IPC;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ContentPlayerService.Commands
{
    class AutoAdjustDisplayExecutor : CommandGeneralExecutor
    {
        public AutoAdjustDisplayExecutor(ServiceMain service, PlayerCommandGeneral command) : base(service, command) { }

        protected override void ExecuteInternal()
        {
            string displayTypeString = this.ParameterValue("DisplayType");
            string displayPort = this.ParameterValue("DisplayPort");
            string displayIdsString = this.ParameterValue("DisplayIds");
            // Parsed case-insensitively; an unknown name throws, and Execute turns that into a
            // failure result.
            MachineDisplayType displayType = (MachineDisplayType)Enum.Parse(typeof(MachineDisplayType), displayTypeString, true);
            List<uint> displayIds = new List<uint>();

            if (!string.IsNullOrWhiteSpace(displayIdsString))
            {
                uint displayIdItem = uint.MaxValue;
                // Entries that fail to parse map to uint.MaxValue and are filtered out, so "1,
                // 2,x" gives [1, 2]; a blank string leaves the list empty.
                displayIds = displayIdsString.Split(',').Select(m => UInt32.TryParse(m, out displayIdItem) ? displayIdItem : uint.MaxValue)
                                                        .Where(m => m != uint.MaxValue)
                                                        .ToList();
            }

            MonitorRs232Request request = MonitorRs232RequestBuilder.CreateMonitorRs232Request(displayType, displayPort, displayIds, this.DeploymentConfigurationManager);
            DisplayControl.AutoAdjust(request);
        }
    }
}

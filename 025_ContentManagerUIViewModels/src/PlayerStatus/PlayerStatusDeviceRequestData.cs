using System;

namespace ContentManager.UI.ViewModels.PlayerStatus
{
    public class PlayerStatusDeviceRequestData
    {
        public PlayerStatusDeviceRequestData(Guid machineId, string deviceName, bool isScreenshotAvailable)
        {
            MachineId = machineId;
            DeviceName = deviceName;
            IsScreenshotAvailable = isScreenshotAvailable;
        }

        public Guid MachineId { get; private set; }

        public string DeviceName { get; private set; }

        // Capture the screen status as only live players can refresh a screenshot.
        public bool IsScreenshotAvailable { get; private set; }
    }
}

using System;

namespace ContentManager.UI.PlayerStatus
{
	/// <summary>
	/// Data for a device on a specific machine. Used when
	/// dealing with commands for a player's status.
	/// </summary>
	public class PlayerStatusDeviceRequestData
	{
		/// <summary>
		/// Carries a grid row's device identity to the screenshot command; CanGetScreenshot
		/// requires a non-blank device name and an available screenshot.
		/// </summary>
		public PlayerStatusDeviceRequestData(Guid machineId, string deviceName,
			bool isScreenshotAvailable)
		{
			MachineId = machineId;
			DeviceName = deviceName;
			IsScreenshotAvailable = isScreenshotAvailable;
		}

		/// <summary>
		/// Gets the id of the machine for this device.
		/// </summary>
		public Guid MachineId { get; private set; }

		/// <summary>
		/// Gets the device name.
		/// </summary>
		public string DeviceName { get; private set; }

		/// <summary>
		/// Gets a value indicating whether the screenshot is available.
		/// </summary>
		public bool IsScreenshotAvailable { get; private set; }
	}
}

/*
 * Four status columns, each built with a display label, turn a PlayerStatusData into display text.
 * Each ValueOf accepts a null status and returns a fixed fallback for it.
 */
using System;
using ContentManager.Services;

namespace ZALVATRO.ContentManagerShared.NetworkMonitor
{
    internal class LastErrorSignageStatusAttribute : SignageStatusAttribute
    {
        public LastErrorSignageStatusAttribute() : base("Last error")
        {
        }

        /// <summary>
        /// This returns an empty string unless there is an error message. Otherwise it joins the
        /// error time, converted to local time, with the message in quotes, as "time - 'message'".
        /// </summary>
        public override string ValueOf(PlayerStatusData status)
        {
            string lastError = String.Empty;
            if (status != null && !String.IsNullOrEmpty(status.LastErrorMessage))
            {
                lastError = status.LastErrorTime.ToLocalTime().ToString() + " - '" + status.LastErrorMessage + "'";
            }
            return lastError;
        }

    }

    internal class MachineIdSignageStatusAttribute : SignageStatusAttribute
    {
        public MachineIdSignageStatusAttribute() : base("Network ID")
        {
        }

        /// <summary>
        /// A missing status gives "?". Otherwise the text is formatted as "host (ip)".
        /// </summary>
        public override string ValueOf(PlayerStatusData status)
        {
            string machineId = "?";
            if (status != null)
            {
                machineId = status.HostName + " (" + status.IpAddress + ")";
            }
            return machineId;
        }

    }

    internal class PlayerSignageStatusAttribute : SignageStatusAttribute
    {
        public PlayerSignageStatusAttribute() : base("Player status")
        {
        }

        /// <summary>
        /// "Not available" covers both a null status and a null IsRunning. A known value maps to
        /// "Running" or "Stopped".
        /// </summary>
        public override string ValueOf(PlayerStatusData status)
        {
            string playerStatus = "Not available";
            if (status !=null)
            {
				if (status.IsRunning != null)
				{
					playerStatus = status.IsRunning.Value ? "Running" : "Stopped";
				}
			}
            return playerStatus;
        }

    }

    internal class LicenseSignageStatusAttribute : SignageStatusAttribute
    {
        public LicenseSignageStatusAttribute() : base("License status")
        {
        }

        /// <summary>
        /// The license status string is returned unchanged, so it may be null or empty.
        /// </summary>
        public override string ValueOf(PlayerStatusData status)
        {
			if (status != null)
			{
                return status.LicenseStatus;
			}
            return "Not available";
        }

    }
}

using System;
using ZalvaTro.Base;

namespace ContentManager.Util
{
    public static class ContentPlayerConstants
    {
        // Constants in this file MUST NOT CONTAIN ANY STRINGS THAT ARE VISIBLE TO USERS.

        // Unconfigurable Registry Paths
        //      - HKLM\SOFTWARE\DrateNia\Content Player - Constants beginning with
        //        REG_ refer to specific keys or values within that branch.
        public static readonly string ZalvatroRegistryKeyPath = @"SOFTWARE\DrateNia";

        public static readonly string RegistryInstallerHasMigrated53Argument = "InstallerHasMigrated53";
        public static readonly string RegistryInstallerNeedsDeployment = "NeedDeployment";

        public static readonly string RegistryZalvatroCommonDataPath = "DataDir";

        public static readonly string RegistryZalvatroContentPlayerInstallPath = "InstallDir";

        // Unconfigurable Command Line Constants

        // The command line prefix for Content Player Monitor
        public static readonly string MonitorArgPrefix = "/mon:";
        public static readonly string MonitorArgBackgroundMode = MonitorArgPrefix + "bg";
        public static readonly string MonitorArgRun = MonitorArgPrefix + "run=";
        public static readonly string MonitorArgWindowStateMinimized = MonitorArgPrefix + "minimize";
        public static readonly string MonitorArgWindowStateNormal = MonitorArgPrefix + "normal";
        public static readonly string MonitorArgRestartedFromUpdate = MonitorArgPrefix + "rfu";

        // The command line prefix for Signage (player)
        public static readonly string PlayerArgPrefix = "/cp:";
        /// <summary>
        /// Unlike the other player arguments, this one does not start with PlayerArgPrefix.
        /// </summary>
        public static readonly string PlayerArgProfile = "/profile=";
        public static readonly string PlayerArgInvokedFromMonitor = PlayerArgPrefix + "m";
        public static readonly string PlayerArgConfigurationOnly = PlayerArgPrefix + "c";
        public static readonly string PlayerArgRestartedFromUpdate = PlayerArgPrefix + "rfu";
        public static readonly string PlayerArgPriority = PlayerArgPrefix + "priority=";

        // Process, executable and window names
        public static readonly string ContentPlayerProcessName = "Signage";
        public static readonly string ContentPlayerExeFileName = ContentPlayerProcessName + ".exe";

        /// <summary>
        /// Used both to build and to parse player window names, so both sides change together. The
        /// trailing " - " keeps the monitor's window name from parsing as a player window.
        /// </summary>
        public static readonly string ContentPlayerWindowPrefix = "Content Player - ";

        public static readonly string ContentPlayerMonitorProcessName = "ContentPlayerMonitor";
        public static readonly string ContentPlayerMonitorExeFileName = ContentPlayerMonitorProcessName + ".exe";
        public static readonly string ContentPlayerMonitorWindowPrefix = "Content Player Monitor";

        public static readonly string ContentPlayerAppName = "Content Player";

        /// <summary>
        /// The numeric values are fixed explicitly.
        /// </summary>
        public enum MonitorCloseReason
        {
            PlayerRequest = 0,
            Other = 1
        };

        /// <summary>
        /// Profiles whose names hash to the same value get the same id.
        /// </summary>
        public static int ProfileNameToId(string profileName)
        {
            return HashHelper.GetDeterministicHashCode(profileName);
        }

        /// <summary>
        /// Any value other than PlayerRequest, including undefined ones, gives "Other".
        /// </summary>
        public static string MonitorCloseReasonText(MonitorCloseReason reason)
        {
            switch (reason)
            {
                case MonitorCloseReason.PlayerRequest:
                    return "Player request";
                default:
                    return "Other";
            }
        }

        /// <summary>
        /// Produce the window name for the content player.
        /// </summary>
        /// <param name="profileName">Name of the player profile.</param>
        /// <returns>The window title for the profile.</returns>
        public static string ContentPlayerWindowName(string profileName)
        {
            // The window shows the name as returned by MassageProfileName, not the raw
            // profileName.
            return ContentPlayerWindowPrefix + Paths.MassageProfileName(profileName);
        }

        /// <summary>
        /// Recover the Profile Name from a content player window.
        /// </summary>
        /// <param name="windowName">Name of the associated application window.</param>
        /// <returns>Profile name associated with a window.  If null is returned, the window could not be recognized
        /// as a content player.  Otherwise, it is possible that the string returned is empty, which means that the
        /// window is using the default profile.</returns>
        public static string ProfileNameFromContentPlayerWindowName(string windowName)
        {
            // StartsWith(string) compares using the current culture. A null windowName throws.
            if (!windowName.StartsWith(ContentPlayerWindowPrefix))
            {
                return null;
            }

            // The bare prefix "Content Player - " yields an empty string, which means the default
            // profile.
            if (windowName.Length <= ContentPlayerWindowPrefix.Length)
            {
                return string.Empty;
            }

            // Returns the text after the prefix as it stands, for example "Content Player - Lobby"
            // gives "Lobby". It is not passed back through MassageProfileName.
            int charCount = windowName.Length - ContentPlayerWindowPrefix.Length;
            return windowName.Substring(ContentPlayerWindowPrefix.Length, charCount);
        }

        /// <summary>
        /// Produce the window name for the content player monitor.
        /// </summary>
        /// <returns>The monitor name with the prefix.</returns>
        public static string ContentPlayerMonitorWindowName()
        {
            return (ContentPlayerMonitorWindowPrefix);
        }
    }
}

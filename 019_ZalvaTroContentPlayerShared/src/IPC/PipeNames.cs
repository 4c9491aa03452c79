using System;
using System.Collections.Generic;
using ContentManager.DataModel;
using ContentManager.Util;

namespace ZalvaTro.ContentPlayerShared.IPC
{
    /// <summary>
    /// Names used for creating named pipe servers.
    /// </summary>
    public static class PipeNames
    {
        public static readonly string ConfigurationDialogServerPipeName = "ConfigurationDialogServerPipe";

        public static readonly string ContentPlayerServiceServerPipeName = "ContentPlayerServiceServerPipe";

        public static readonly String RelauncherServerPipeName = "RelauncherServerPipe";

        /// <summary>
        /// Content Player may be controlled by Service or by Monitor, but
        /// not both.
        /// </summary>
        /// <remarks>
        /// <para>
        /// Service pipe is used for controlling Content Players when running in Service Mode.
        /// </para>
        /// </remarks>
        public readonly static string ContentPlayerServerPipePrefix = "ContentPlayerServerPipe";

        /// <summary>
        /// Content Player may be controlled by Service or by Monitor, but
        /// not both.
        /// </summary>
        /// <remarks>
        /// <para>
        /// The Monitor pipe is used for controlling Content Players when running in Monitor Mode.
        /// </para>
        /// </remarks>
        public readonly static string ContentPlayerMonitorServerPipeName = "ContentPlayerMonitorServerPipe";



        /// <summary>
        /// InfoFromPipeName splits at the first "_", so ContentPlayerServerPipePrefix must never
        /// contain one.
        /// </summary>
        private const string PipeProfileSeparator = "_";

        /// <summary>
        /// Example: profile "Lobby" gives "ContentPlayerServerPipe_" followed by
        /// Paths.MassageProfileName("Lobby").
        /// </summary>
        public static string ContentPlayerServerPipeName(string profileName)
        {
            return ContentPlayerServerPipePrefix + PipeProfileSeparator + Paths.MassageProfileName(profileName);
        }

        public static KeyValuePair<string, string> InfoFromPipeName(string pipeName)
        {
            // A count of 2 splits only at the first "_", so "ContentPlayerServerPipe_A_B" gives
            // ("ContentPlayerServerPipe", "A_B"). A name with no "_", such as
            // "RelauncherServerPipe", gives a null value. The value is the massaged profile name,
            // not the name the caller started with.
            string[] split = pipeName.Split(new string[] { PipeProfileSeparator }, 2, StringSplitOptions.None);
            return new KeyValuePair<string, string>(split[0], split.Length == 2 ? split[1] : null);
        }
    }
}

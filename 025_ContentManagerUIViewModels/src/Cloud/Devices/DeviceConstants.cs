/*
 * Shared id and name for the default device entry; the device list matches DefaultIdString to
 * preselect that entry.
 */
using System;

namespace ContentManager.UI.ViewModels.Cloud.Devices
{
    public static class DeviceConstants
    {
        public static string DefaultIdString = "2e6b7add-5fc3-4f0d-903a-609e46de9e9d";
        public static Guid DefaultId = new Guid(DefaultIdString);

        public static string DefaultName = "default";
    }
}

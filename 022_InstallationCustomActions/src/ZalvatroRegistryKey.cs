/*
 * Reads and writes named string values under one fixed key in HKEY_LOCAL_MACHINE.
 */
using System;
using Microsoft.Win32;

namespace InstallationCustomActions
{
    internal class ZalvatroRegistryKey
    {
        private const string ZalvatroRegistryKeyPath = @"SOFTWARE\Four Winds Interactive";

        public string ReadValue(string name)
        {
            using (RegistryKey zalvatroKey = Registry.LocalMachine.OpenSubKey(ZalvatroRegistryKeyPath))
            {
                // Returns null when the key or value is missing.
                return (string) zalvatroKey?.GetValue(name);
            }
        }

        public void WriteValue(string name, string value)
        {
            // CreateSubKey opens the key, or creates it if absent, so a write works even when
            // nothing was there before.
            using (RegistryKey zalvatroKey = Registry.LocalMachine.CreateSubKey(ZalvatroRegistryKeyPath))
            {
                zalvatroKey?.SetValue(name, value, RegistryValueKind.String);
            }
        }
    }
}

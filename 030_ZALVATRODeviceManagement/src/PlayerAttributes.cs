/*
 * Builds a snapshot of the device the player runs on: the BIOS serial number, the operating system
 * caption, the network interfaces, and the processor manufacturer and name, plus a fixed player
 * type and the version string the caller passes in. The constructor fills each value in its own
 * try block, so one failed WMI or network query only leaves that property null and logs an error.
 * Equals and GetHashCode use the same six values. Fingerprint folds the NIC fingerprints and the
 * five string values into one integer. Settings supplies the WMI lookups.
 */
#nullable enable

using ZalvaTro.Base;
using ZALVATRO.CloudClient;
using ZALVATRO.UtilWebApiClient;
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text.Json;
using System.Text.Json.Serialization;
using Management = System.Management;
namespace ZALVATRO.DeviceManagement
{
    internal class PlayerAttributes
    {
        public PlayerAttributes(string playerVersion)
        {
            PlayerVersion = playerVersion;

            try
            {
                SerialNumber = DeviceSerialNumber();
            }
            catch (Exception ex)
            {
                Logging.Logger.Error("PlayerAttributes: error populating SerialNumber.", ex);
            }

            try
            {
                OperatingSystem = GetOperatingSystem();
            }
            catch (Exception ex)
            {
                Logging.Logger.Error("PlayerAttributes: error populating OperatingSystem.", ex);
            }

            try
            {
                // Sorting by Name means the SequenceEqual in Equals and the NIC part of
                // Fingerprint do not depend on the order in which the interfaces were enumerated.
                NicInfos = NetworkInterfaceInfo.AllNics()
                    .Select(nic => new NetworkInterfaceInfo(nic))
                    .OrderBy(nic => nic.Name)
                    .ToArray();
            }
            catch (Exception ex)
            {
                Logging.Logger.Error("PlayerAttributes: error populating NicInfos.", ex);
            }

            try
            {
                MakeModel = GetMakeModel();
            }
            catch (Exception ex)
            {
                Logging.Logger.Error("PlayerAttributes: error populating MakeModel.", ex);
            }
        }

        /// <summary>
        /// This property, like NicInfos, MakeModel and OperatingSystem, stays null when its query
        /// threw in the constructor.
        /// </summary>
        public string SerialNumber { get; }

        public NetworkInterfaceInfo[] NicInfos { get; }

        public string MakeModel { get; }

        public string OperatingSystem { get; }

        public string PlayerType { get; } = "Windows";

        public string PlayerVersion { get; }

        public override bool Equals(object? obj)
        {
            // Strings are compared ordinally. NicInfos is compared element by element, in its
            // sorted order, using NetworkInterfaceInfo's own equality.
            return obj is PlayerAttributes other
                && string.Equals(SerialNumber, other.SerialNumber)
                && NicInfos.SequenceEqual(other.NicInfos)
                && string.Equals(MakeModel, other.MakeModel)
                && string.Equals(OperatingSystem, other.OperatingSystem)
                && string.Equals(PlayerType, other.PlayerType)
                && string.Equals(PlayerVersion, other.PlayerVersion);
        }

        public override int GetHashCode()
        {
            var nicInfosHash = HashHelper.GetHashCode(NicInfos);
            return HashHelper.GetHashCode(SerialNumber, nicInfosHash, MakeModel, OperatingSystem, PlayerType, PlayerVersion);
        }

        public int Fingerprint
        {
            get
            {
                // The sequence is each NIC's Fingerprint in name order, followed by one
                // GetDeterministicHashCode value per entry of StringPropertyValues, in that list's
                // order. Keep that list in step with the properties that should affect the
                // fingerprint.
                var hashes =
                    NicInfos.Select(nic => nic.Fingerprint)
                    .Concat(StringPropertyValues.Select(value => HashHelper.GetDeterministicHashCode(value)));
                return HashHelper.GetHashCode(hashes);
            }
        }

        private IEnumerable<string?> StringPropertyValues
        {
            get
            {
                return new string?[] { SerialNumber, MakeModel, OperatingSystem, PlayerType, PlayerVersion };
            }
        }

        private static string GetOperatingSystem()
        {
            using var obj = new Management.ManagementClass("Win32_OperatingSystem");
            using var instances = obj.GetInstances();
            // This takes the Caption from the first instance that reports one and removes every
            // occurrence of the "Microsoft " prefix text. It yields an empty string when no
            // instance has a caption.
            return Settings.ManagementObjectPropertyValue("Caption", instances).Replace("Microsoft ", "");
        }

        private string? GetMakeModel()
        {
            var t = Settings.GetMakeModel();
            string? manufacturer = t.Item1;
            string? model = t.Item2;
            string? makeModel;
            // Settings.GetMakeModel returns empty strings rather than null for missing parts. For
            // example, "A" and "B" give "A B", only "A" gives "A", and two empty parts give null.
            if (!string.IsNullOrEmpty(manufacturer) && !string.IsNullOrEmpty(model))
            {
                makeModel = $"{manufacturer} {model}";
            }
            else if (!string.IsNullOrEmpty(manufacturer))
            {
                makeModel = manufacturer;
            }
            else if (!string.IsNullOrEmpty(model))
            {
                makeModel = model;
            }
            else
            {
                makeModel = null;
            }

            return makeModel;
        }

        public static string? DeviceSerialNumber()
        {
            // This returns the SerialNumber of the first Win32_BIOS instance that has one, or an
            // empty string when none does.
            using var obj = new Management.ManagementClass("Win32_BIOS");
            using var instances = obj.GetInstances();
            return Settings.ManagementObjectPropertyValue("SerialNumber", instances);
        }
    }
}

using System.Net.NetworkInformation;
using System.Net.Sockets;
using ZalvaTro.Base;

namespace ZALVATRO.DeviceManagement;

/// <summary>
/// The player attributes of one network adapter: names, MAC address and first addresses.
/// </summary>
internal class NetworkInterfaceInfo
{
    /// <summary>
    /// The adapters that are up, leaving out loopback and tunnel adapters.
    /// </summary>
    public static IEnumerable<NetworkInterface> AllNics()
    {
        return NetworkInterface.GetAllNetworkInterfaces()
            .Where(nic => nic.OperationalStatus == OperationalStatus.Up
                && nic.NetworkInterfaceType != NetworkInterfaceType.Loopback
                && nic.NetworkInterfaceType != NetworkInterfaceType.Tunnel);
    }

    public NetworkInterfaceInfo(NetworkInterface nic)
    {
        Name = nic.Name;
        Description = nic.Description;
        MacAddress = string.Join(":", nic.GetPhysicalAddress().GetAddressBytes().Select(b => b.ToString("X2")));

        var addresses = nic.GetIPProperties().UnicastAddresses.Select(a => a.Address).ToArray();
        IPv4Address = addresses.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork)?.ToString();
        IPv6Address = addresses.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetworkV6 && !a.IsIPv6LinkLocal)?.ToString();
        LinkLocalIPv6Address = addresses.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetworkV6 && a.IsIPv6LinkLocal)?.ToString();
    }

    public string Name { get; }

    public string Description { get; }

    public string MacAddress { get; }

    public string? IPv4Address { get; }

    public string? IPv6Address { get; }

    public string? LinkLocalIPv6Address { get; }

    private IEnumerable<string?> Values => new[] { Name, Description, MacAddress, IPv4Address, IPv6Address, LinkLocalIPv6Address };

    /// <summary>
    /// The same on every run for the same values, unlike GetHashCode.
    /// </summary>
    public int Fingerprint => HashHelper.GetDeterministicHashCode(Values!);

    public override bool Equals(object? obj)
    {
        return obj is NetworkInterfaceInfo other && Values.SequenceEqual(other.Values);
    }

    public override int GetHashCode() => HashHelper.GetHashCode(Values);
}

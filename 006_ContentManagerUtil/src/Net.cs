using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;

using static Logging;

namespace ContentManager.Util
{
	/// <summary>
	/// Network helpers: bearer tokens, the machine's addresses, multicast checks and connecting to
	/// network shares through the Windows networking functions (mpr.dll).
	/// </summary>
	public static class Net
	{
		private const int NO_ERROR = 0;

		/// <summary>
		/// A connection to the same server already exists under other credentials; the share is
		/// still reachable through it, so this is not worth a warning.
		/// </summary>
		private const int ERROR_SESSION_CREDENTIAL_CONFLICT = 1219;

		/// <summary>
		/// Sets (replaces) the Bearer Authorization header every later request of the client carries.
		/// </summary>
		public static void AddBearerTokenToDefault(string token, HttpClient client)
		{
			client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
		}

		/// <summary>
		/// Sets (replaces) the Bearer Authorization header of this request only.
		/// </summary>
		public static void AddBearerToken(string token, HttpRequestMessage request)
		{
			request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
		}

		/// <summary>
		/// True for IPv4 224.0.0.0 to 239.255.255.255 and for IPv6 multicast addresses.
		/// </summary>
		public static bool IsValidMulticastAddress(IPAddress address)
		{
			if (address == null)
				return false;
			if (address.AddressFamily == AddressFamily.InterNetworkV6)
				return address.IsIPv6Multicast;
			if (address.AddressFamily != AddressFamily.InterNetwork)
				return false;
			var firstByte = address.GetAddressBytes()[0];
			return firstByte >= 224 && firstByte <= 239;
		}

		/// <summary>
		/// The IPv4 addresses of the interfaces that are up, loopback excluded, joined by ", ".
		/// </summary>
		public static string GetIpAddressList()
		{
			var addresses = UpInterfaces()
				.SelectMany(nic => nic.GetIPProperties().UnicastAddresses)
				.Where(x => x.Address.AddressFamily == AddressFamily.InterNetwork)
				.Select(x => x.Address.ToString())
				.Distinct();
			return string.Join(", ", addresses);
		}

		/// <summary>
		/// The hardware address of the first interface that is up, as "00-11-22-33-44-55"; empty when
		/// there is none.
		/// </summary>
		public static string GetMacAddress()
		{
			var bytes = UpInterfaces()
				.Select(nic => nic.GetPhysicalAddress().GetAddressBytes())
				.FirstOrDefault(x => x.Length > 0);
			return bytes == null ? string.Empty : string.Join("-", bytes.Select(b => b.ToString("X2")));
		}

		/// <summary>
		/// Logs a socket failure with its socket error code.
		/// </summary>
		public static void LogSocketException(string message, SocketException ex)
		{
			Logger.Error($"{message} Socket error {ex.SocketErrorCode} ({ex.ErrorCode}).", ex);
		}

		/// <summary>
		/// False for success and for an existing connection under other credentials.
		/// </summary>
		public static bool ShouldLogNetError(int result)
		{
			return result != NO_ERROR && result != ERROR_SESSION_CREDENTIAL_CONFLICT;
		}

		/// <summary>
		/// Connects to a network resource. Returns a Win32 error code, 0 on success.
		/// </summary>
		[DllImport("mpr.dll", CharSet = CharSet.Auto)]
		public static extern int WNetAddConnection2(NETRESOURCE netResource, string password, string username, int flags);

		/// <summary>
		/// Like <see cref="WNetAddConnection2"/>, with an owner window for any credential prompt.
		/// </summary>
		[DllImport("mpr.dll", CharSet = CharSet.Auto)]
		public static extern int WNetAddConnection3(IntPtr hwndOwner, NETRESOURCE netResource, string password, string username, uint flags);

		private static System.Collections.Generic.IEnumerable<NetworkInterface> UpInterfaces()
		{
			return NetworkInterface.GetAllNetworkInterfaces()
				.Where(nic => nic.OperationalStatus == OperationalStatus.Up
					&& nic.NetworkInterfaceType != NetworkInterfaceType.Loopback);
		}
	}

	/// <summary>
	/// The Windows NETRESOURCE structure; the numeric fields take the values in <see cref="DEFINES"/>.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
	public class NETRESOURCE
	{
		public uint Scope;
		public uint RType;
		public uint DisplayType;
		public uint Usage;
		public string LocalName;
		public string RemoteName;
		public string Comment;
		public string Provider;
	}
}

/*
 * Picks a local unicast address by scanning adapters that are up, non-virtual and Ethernet (or
 * Wi-Fi when allowed). Call FindMatch before reading Match or IsExactMatch. It walks adapters in
 * order and stops at the first address equal to AddressToMatch. Along the way it ranks the
 * addresses that don't match by how many leading bytes they share with the target, and keeps the
 * best one as a fallback. When the target is null, Any or None, the first eligible address wins.
 */
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;

namespace ContentManager.Util
{
	public class IPAddressMatcher
	{
		/// <summary>
		/// Leading bytes the current fallback shares with AddressToMatch; -1 means no fallback has
		/// been recorded in this FindMatch pass.
		/// </summary>
		private int _ipMerit;
		private UnicastIPAddressInformation _exactMatch;
		private UnicastIPAddressInformation _closestMatch;

		/// <summary>
		/// Null, Any and None all act as wildcards, so FindMatch(nicProps) accepts the first
		/// eligible address it sees.
		/// </summary>
		private bool MatchAny => (AddressToMatch?.Equals(IPAddress.Any) ?? true) || AddressToMatch.Equals(IPAddress.None);

		public IPAddress AddressToMatch { get; }

		public bool CanUseWirelessNetwork { get; set; }

		public UnicastIPAddressInformation Match => _exactMatch ?? _closestMatch;

		/// <summary>
		///	True if the Match is an exact one.
		/// </summary>
		public bool IsExactMatch => _exactMatch != null;

		public IPAddressMatcher() : this(IPAddress.Any)
		{
		}

		public IPAddressMatcher(IPAddress addressToMatch)
		{
			AddressToMatch = addressToMatch;
			CanUseWirelessNetwork = true;
		}

		public void FindMatch()
		{
			// Reset so that the first qualifying address in this pass can become the fallback,
			// whatever merit earlier passes reached.
			_ipMerit = -1;
			UnicastIPAddressInformation match = null;
			foreach (var ipProps in NetworkInterface.GetAllNetworkInterfaces()
					 .Where(IsNicAvailable)
					 .Select(nic => nic.GetIPProperties())
					 .Where(props => props != null))
			{
				match = FindMatch(ipProps);
				if (match != null)
					break;
			}
			_exactMatch = match;
			if (_exactMatch != null)
				_closestMatch = null;
		}

		/// <summary>
		/// The name checks are case-insensitive, so an adapter named "VirtualBox Host" is rejected
		/// even if it reports itself as Ethernet.
		/// </summary>
		private bool IsNicAvailable(NetworkInterface nic)
		{
			if ((nic.NetworkInterfaceType == NetworkInterfaceType.Ethernet
					|| (CanUseWirelessNetwork && nic.NetworkInterfaceType == NetworkInterfaceType.Wireless80211))
				&& nic.OperationalStatus == OperationalStatus.Up
				&& nic.NetworkInterfaceType != NetworkInterfaceType.Loopback
				&& nic.Name.IndexOf("loopback", System.StringComparison.OrdinalIgnoreCase) == -1
				&& nic.Name.IndexOf("virtual", System.StringComparison.OrdinalIgnoreCase) == -1
				&& nic.Name.IndexOf("vEthernet", System.StringComparison.OrdinalIgnoreCase) == -1)
			{
				return true;
			}
			return false;
		}

		private UnicastIPAddressInformation FindMatch(IPInterfaceProperties nicProps)
		{
			// Only addresses with a non-zero IPv4 mask are considered. Each address checked before
			// the exact one is offered to FindClosestMatch as a fallback.
			UnicastIPAddressInformation exactMatch = null;

			// Address information contains both IP addresses and subnet masks.
			foreach (var address in nicProps.UnicastAddresses.Where(info =>
				         !info.IPv4Mask.Equals(IPAddress.Any)))
			{
				if (MatchAny || (AddressToMatch?.Equals(address.Address) ?? false))
				{
					exactMatch = address;
					break;
				}

				FindClosestMatch(address);
			}

			return exactMatch;
		}

		private void FindClosestMatch(UnicastIPAddressInformation ipInfo)
		{
			if (AddressToMatch == null)
				return;
			var chosenIpBytes = ipInfo.Address.GetAddressBytes();
			var addressBytes = AddressToMatch.GetAddressBytes();
			var sharedPrefix = 0;
			while (sharedPrefix < 4 && chosenIpBytes[sharedPrefix] == addressBytes[sharedPrefix])
				sharedPrefix++;
			// Look for a matching address by most sig. byte, or less sig. byte as fall back.
			for (var matchMerit = 0; matchMerit < 4; matchMerit++)
			{
				if (chosenIpBytes[matchMerit] == addressBytes[matchMerit] && sharedPrefix > _ipMerit)
				{
					_closestMatch = ipInfo;
					_ipMerit = sharedPrefix;
					return;
				}
			}
		}

		public static IPAddress FirstAvailableBindingAddress()
		{
			return FirstAvailableAdapter().Address;
		}

		/// <summary>
		/// Uses the wildcard target, so it returns the first address of the first eligible adapter,
		/// or throws when there is none.
		/// </summary>
		public static UnicastIPAddressInformation FirstAvailableAdapter()
		{
			var ipAddressMatcher = new IPAddressMatcher();
			ipAddressMatcher.FindMatch();
			var sourceIP = ipAddressMatcher.Match;
			if (sourceIP == null)
				throw new System.Exception("Could not find matching network adapter for any IP address.");
			return sourceIP;
		}
	}
}

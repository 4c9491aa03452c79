using System;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace ZalvaTro.Download.Layers
{
	/// <summary>
	/// A static class with functions to retreive TCP connection information on the local computer
	/// and of the option to destroy TCP connections and free up local sockets
	/// </summary>
	public static class MyIPProperties
	{
		/// <summary>
		/// Win32 error codes returned by the IP Helper calls below.
		/// </summary>
		private const int ERROR_INSUFFICIENT_BUFFER = 122;
		private const int ERROR_NO_DATA = 232;
		private const uint NO_ERROR = 0;
		private const uint AF_INET = 2;
		private const uint AF_INET6 = 23;

		[DllImport("iphlpapi.dll")]
		internal static extern uint GetTcpTable(SafeLocalFree pTcpTable, ref uint dwOutBufLen, bool order);

		[DllImport("iphlpapi.dll")]
		internal static extern uint GetExtendedTcpTable(SafeLocalFree pTcpTable, ref uint dwOutBufLen, bool order, uint IPVersion, TcpTableClass tableClass, uint reserved);

		public static MyTcpConnectionInformation[] GetActiveTcpConnections()
		{
			// Listening sockets are excluded, leaving only connections with a peer.
			return (from i in GetAllTcpConnections()
					where i.State != TcpState.Listen
					select i).ToArray();
		}

		private static List<MyTcpConnectionInformation> GetAllTcpConnections()
		{
			List<MyTcpConnectionInformation> retval = new List<MyTcpConnectionInformation>();
			// On IPv6-capable systems both tables are read, with IPv4 rows added first.
			if (Socket.OSSupportsIPv6)
			{
				UseExtendedTcpTableIPv4(retval);
				UseExtendedTcpTableIPv6(retval);
			}
			else if (Socket.OSSupportsIPv4)
			{
				UseExtendedTcpTableIPv4(retval);
			}
			return retval;
		}

		private static void UseExtendedTcpTableIPv4(List<MyTcpConnectionInformation> list)
		{
			SafeLocalFree tcpTable = null;
			uint tcpTableLength = 0;

			// This first call passes no buffer and only writes the required size into
			// tcpTableLength. The loop retries while the table grows between calls. Each pass
			// allocates a fresh buffer and frees it in finally.
			uint result = GetExtendedTcpTable(SafeLocalFree.Zero, ref tcpTableLength, true, AF_INET, TcpTableClass.TcpTableOwnerPidAll, 0);
			while (result == ERROR_INSUFFICIENT_BUFFER)
			{
				try
				{
					tcpTable = SafeLocalFree.LocalAlloc((int)tcpTableLength);
					result = GetExtendedTcpTable(tcpTable, ref tcpTableLength, true, AF_INET, TcpTableClass.TcpTableOwnerPidAll, 0);
					if (result == NO_ERROR)
					{
						IntPtr t = tcpTable.DangerousGetHandle();
						MibTcpTableOwnerPid tableStruct = (MibTcpTableOwnerPid)Marshal.PtrToStructure(t, typeof(MibTcpTableOwnerPid));
						// The table is a DWORD entry count followed by rows. Rows are read at a
						// fixed stride equal to the row struct size.
						if (tableStruct.numberOfEntries > 0)
						{
							// Skips the 4-byte count field to reach the first row.
							t = new IntPtr((long)t + Marshal.SizeOf(tableStruct.numberOfEntries));
							for (int i = 0; i < tableStruct.numberOfEntries; i++)
							{
								MibTcpRowOwnerPid row = (MibTcpRowOwnerPid)Marshal.PtrToStructure(t, typeof(MibTcpRowOwnerPid));
								list.Add(new MyTcpConnectionInformation(row));
								t = new IntPtr((long)t + Marshal.SizeOf(row));
							}
						}
					}
				}
				finally
				{
					if (tcpTable != null)
						tcpTable.Close();
				}
			}

			// ERROR_NO_DATA is treated as an empty table, not a failure.
			if (result != NO_ERROR && result != ERROR_NO_DATA)
			{
				throw new NetworkInformationException((int)result);
			}
		}

		private static void UseExtendedTcpTableIPv6(List<MyTcpConnectionInformation> list)
		{
			SafeLocalFree tcpTable = null;
			uint tcpTableLength = 0;

			uint result = GetExtendedTcpTable(SafeLocalFree.Zero, ref tcpTableLength, true, AF_INET6, TcpTableClass.TcpTableOwnerPidAll, 0);
			// The IPv6 table uses the same size-query and retry pattern as the IPv4 one.
			while (result == ERROR_INSUFFICIENT_BUFFER)
			{
				try
				{
					tcpTable = SafeLocalFree.LocalAlloc((int)tcpTableLength);
					result = GetExtendedTcpTable(tcpTable, ref tcpTableLength, true, AF_INET6, TcpTableClass.TcpTableOwnerPidAll, 0);
					if (result == NO_ERROR)
					{
						IntPtr t = tcpTable.DangerousGetHandle();
						MibTcp6TableOwnerPid tableStruct = (MibTcp6TableOwnerPid)Marshal.PtrToStructure(t, typeof(MibTcp6TableOwnerPid));
						if (tableStruct.numberOfEntries > 0)
						{
							t = new IntPtr((long)t + Marshal.SizeOf(tableStruct.numberOfEntries));
							for (int i = 0; i < tableStruct.numberOfEntries; i++)
							{
								MibTcp6RowOwnerPid row = (MibTcp6RowOwnerPid)Marshal.PtrToStructure(t, typeof(MibTcp6RowOwnerPid));
								list.Add(new MyTcpConnectionInformation(row));
								t = new IntPtr((long)t + Marshal.SizeOf(row));
							}
						}
					}
				}
				finally
				{
					if (tcpTable != null)
						tcpTable.Close();
				}
			}

			if (result != NO_ERROR && result != ERROR_NO_DATA)
			{
				throw new NetworkInformationException((int)result);
			}
		}
	}

	/// <summary>
	/// A representation of a connection in the TCP Table from the iphlpapi.dll (IP Helper API).
	/// This representation will let you inspect a connection's details and even destroy
	/// the socket (useful when a socket connection is stuck and hanging for some unknown reason).
	/// This class inherits from the TcpConnectionInformation class.
	/// </summary>
	public class MyTcpConnectionInformation : TcpConnectionInformation
	{
		// private IP Table row holders
		private readonly object _sourceRow;

		// give this class the means to remember IPEndPoints and TcpState
		private IPEndPoint _localEndPoint;
		private IPEndPoint _remoteEndPoint;
		private bool _hasState;
		private TcpState _state;
		private bool _hasOwningPid;
		private int _owningPid;

		/// <summary>
		/// Creates the connection information from an IPv4 TCP table entry.
		/// </summary>
		/// <param name="row">The IPv4 TCP table entry that contains the local and remote connection information.</param>
		internal MyTcpConnectionInformation(MibTcpRowOwnerPid row)
		{
			// Keeps the row as a boxed copy. Properties decode it on first access and cache the
			// result.
			_sourceRow = row;
		}

		/// <summary>
		/// Creates the connection information from an IPv6 TCP table entry.
		/// </summary>
		/// <param name="row">The IPv6 TCP table entry that contains the local and remote connection information.</param>
		internal MyTcpConnectionInformation(MibTcp6RowOwnerPid row)
		{
			_sourceRow = row;
		}

		public override IPEndPoint LocalEndPoint
		{
			get
			{
				if (_localEndPoint == null)
				{
					if (_sourceRow is MibTcpRowOwnerPid)
					{
						MibTcpRowOwnerPid row = (MibTcpRowOwnerPid)_sourceRow;

						_localEndPoint = new IPEndPoint(new IPAddress(row.localAddr), (int)row.localPort);
					}
					else
					{
						MibTcp6RowOwnerPid row = (MibTcp6RowOwnerPid)_sourceRow;
						// The IPv6 row stores the port as two bytes, high byte first. Example:
						// 0x1F and 0x90 give 0x1F90 = 8080.
						int localPort = row.localPort1 << 8 | row.localPort2;

						_localEndPoint = new IPEndPoint(new IPAddress(row.localAddr, row.localScopeId), localPort);
					}
				}
				return _localEndPoint;
			}
		}

		public override IPEndPoint RemoteEndPoint
		{
			get
			{
				if (_remoteEndPoint == null)
				{
					if (_sourceRow is MibTcpRowOwnerPid)
					{
						MibTcpRowOwnerPid row = (MibTcpRowOwnerPid)_sourceRow;
						// Listening rows report remote port 0.
						uint port = row.state == TcpState.Listen ? 0 : row.remotePort;

						_remoteEndPoint = new IPEndPoint(new IPAddress(row.remoteAddr), (int)port);
					}
					else
					{
						MibTcp6RowOwnerPid row = (MibTcp6RowOwnerPid)_sourceRow;
						// Same two-byte port rule as the local port, with 0 for listening rows.
						int remotePort = row.state == TcpState.Listen ? 0 : (row.remotePort1 << 8 | row.remotePort2);

						_remoteEndPoint = new IPEndPoint(new IPAddress(row.remoteAddr, row.remoteScopeId), remotePort);
					}
				}
				return _remoteEndPoint;
			}
		}

		public override TcpState State
		{
			get
			{
				if (_hasState == false)
				{
					if (_sourceRow is MibTcpRowOwnerPid)
						_state = ((MibTcpRowOwnerPid)_sourceRow).state;
					else
						_state = ((MibTcp6RowOwnerPid)_sourceRow).state;

					_hasState = true;
				}
				return _state;
			}
		}

		public int OwningPid
		{
			get
			{
				if (_hasOwningPid == false)
				{
					if (_sourceRow is MibTcpRowOwnerPid)
						_owningPid = (int)((MibTcpRowOwnerPid)_sourceRow).owningPid;
					else
						_owningPid = (int)((MibTcp6RowOwnerPid)_sourceRow).owningPid;

					_hasOwningPid = true;
				}
				return _owningPid;
			}
		}

		#region Constants

		public const int
			ERROR_ACCESS_DENIED = 5,
			ERROR_NOT_SUPPORTED = 50,
			ERROR_INVALID_PARAMETER = 87,
			ERROR_NOT_ELEVATED = 317;

		#endregion

		/// <summary>
		/// Destroys the specific socket connection by setting its row in the
		/// TCP table of the IP Helper API (iphlpapi.dll) to the delete state, which frees up
		/// the connection and removes it from the table.
		/// </summary>
		/// <returns>The status of the freeing operation, int, 0 is success.</returns>
		public int DestroySocket()
		{
			object row;
			if (_sourceRow is MibTcpRowOwnerPid)
			{
				MibTcpRowOwnerPid r = (MibTcpRowOwnerPid)_sourceRow;
				// Changes an unboxed copy. The cached row is untouched, so State still reports the
				// original value.
				r.state = TcpState.DeleteTcb;
				row = r;
			}
			else
			{
				// SetTcpEntry accepts only IPv4 rows; IPv6 connections cannot be deleted this way.
				return ERROR_NOT_SUPPORTED;
			}

			// The row is marshalled to unmanaged memory for SetTcpEntry and freed right after the
			// call.
			IntPtr pTcpRow = Marshal.AllocCoTaskMem(Marshal.SizeOf(row));
			Marshal.StructureToPtr(row, pTcpRow, false);
			// 0 means success; other values are Win32 error codes such as those in Constants.
			int result = SetTcpEntry(pTcpRow);
			Marshal.FreeCoTaskMem(pTcpRow);
			return result;
		}

		[DllImport("iphlpapi.dll")]
		internal static extern int SetTcpEntry(IntPtr pTcpRow);
	}
}

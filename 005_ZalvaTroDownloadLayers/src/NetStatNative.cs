using System;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace ZalvaTro.Download.Layers
{
    /// <summary>
    /// The IP Helper API's TCP_TABLE_CLASS: which table GetExtendedTcpTable fills.
    /// </summary>
    internal enum TcpTableClass
    {
        TcpTableBasicListener,
        TcpTableBasicConnections,
        TcpTableBasicAll,
        TcpTableOwnerPidListener,
        TcpTableOwnerPidConnections,
        TcpTableOwnerPidAll,
        TcpTableOwnerModuleListener,
        TcpTableOwnerModuleConnections,
        TcpTableOwnerModuleAll
    }

    /// <summary>
    /// MIB_TCPTABLE_OWNER_PID: the entry count that heads the IPv4 table; the rows follow it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct MibTcpTableOwnerPid
    {
        public uint numberOfEntries;
    }

    /// <summary>
    /// MIB_TCPROW_OWNER_PID: one IPv4 connection. Addresses are in network byte order, as
    /// IPAddress(long) takes them.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct MibTcpRowOwnerPid
    {
        public TcpState state;
        public uint localAddr;
        public uint localPort;
        public uint remoteAddr;
        public uint remotePort;
        public uint owningPid;
    }

    /// <summary>
    /// MIB_TCP6TABLE_OWNER_PID: the entry count that heads the IPv6 table.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct MibTcp6TableOwnerPid
    {
        public uint numberOfEntries;
    }

    /// <summary>
    /// MIB_TCP6ROW_OWNER_PID: one IPv6 connection; each port is a DWORD whose first two bytes
    /// hold the port, high byte first.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct MibTcp6RowOwnerPid
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] localAddr;
        public uint localScopeId;
        public byte localPort1;
        public byte localPort2;
        public byte localPort3;
        public byte localPort4;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] remoteAddr;
        public uint remoteScopeId;
        public byte remotePort1;
        public byte remotePort2;
        public byte remotePort3;
        public byte remotePort4;
        public TcpState state;
        public uint owningPid;
    }

    /// <summary>
    /// A LocalAlloc buffer, freed with LocalFree when closed. Zero is the null buffer passed to
    /// ask a size-querying API for the size it needs.
    /// </summary>
    internal sealed class SafeLocalFree : SafeHandleZeroOrMinusOneIsInvalid
    {
        private const uint LMEM_FIXED = 0;

        public static readonly SafeLocalFree Zero = new SafeLocalFree(false);

        private SafeLocalFree() : base(true)
        {
        }

        private SafeLocalFree(bool ownsHandle) : base(ownsHandle)
        {
        }

        public static SafeLocalFree LocalAlloc(int cb)
        {
            SafeLocalFree result = LocalAlloc(LMEM_FIXED, (UIntPtr)(uint)cb);
            if (result.IsInvalid)
            {
                result.SetHandleAsInvalid();
                throw new OutOfMemoryException();
            }
            return result;
        }

        protected override bool ReleaseHandle()
        {
            return LocalFree(handle) == IntPtr.Zero;
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern SafeLocalFree LocalAlloc(uint uFlags, UIntPtr sizetdwBytes);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr LocalFree(IntPtr handle);
    }
}

using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace ContentManager.UI.Channels
{
    /// <summary>
    /// Lists the computers (or, with the domain-enumeration type bit, the domains) that the network
    /// browser reports for a domain, through NetServerEnum. Where the call fails, or the platform
    /// lacks it, the list is empty and LastError tells why.
    /// </summary>
    public class CompEnum : IEnumerable<CompEnum.NetworkComputers>, IDisposable
    {
        private const int MaxPreferredLength = -1;
        private const int ErrorMoreData = 234;

        private readonly List<NetworkComputers> _computers = new List<NetworkComputers>();

        /// <param name="serverTypes">SV_TYPE_* bits: the kinds of computer to list.</param>
        /// <param name="domainName">The domain searched; null for the primary domain.</param>
        public CompEnum(uint serverTypes, string domainName)
        {
            DomainName = domainName;
            LastError = string.Empty;
            IntPtr buffer = IntPtr.Zero;
            try
            {
                int result = NetServerEnum(null, 100, out buffer, MaxPreferredLength, out int entriesRead, out _, serverTypes, domainName, IntPtr.Zero);
                if (result != 0 && result != ErrorMoreData)
                {
                    LastError = new Win32Exception(result).Message;
                    return;
                }

                int size = Marshal.SizeOf(typeof(ServerInfo100));
                for (int i = 0; i < entriesRead; i++)
                {
                    var info = (ServerInfo100)Marshal.PtrToStructure(new IntPtr(buffer.ToInt64() + i * size), typeof(ServerInfo100));
                    _computers.Add(new NetworkComputers(info.Name));
                }
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
            {
                LastError = ex.Message;
            }
            finally
            {
                if (buffer != IntPtr.Zero)
                {
                    NetApiBufferFree(buffer);
                }
            }
        }

        public string DomainName { get; }

        /// <summary>
        /// Empty when the enumeration succeeded.
        /// </summary>
        public string LastError { get; }

        public int Length => _computers.Count;

        public IEnumerator<NetworkComputers> GetEnumerator() => _computers.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public void Dispose()
        {
            _computers.Clear();
        }

        /// <summary>
        /// One computer (or domain) found.
        /// </summary>
        public struct NetworkComputers
        {
            public NetworkComputers(string name)
            {
                Name = name;
            }

            public string Name { get; }

            public override string ToString() => Name;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct ServerInfo100
        {
            public int PlatformId;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string Name;
        }

        [DllImport("netapi32.dll", CharSet = CharSet.Unicode)]
        private static extern int NetServerEnum(string serverName, int level, out IntPtr bufPtr, int prefMaxLen, out int entriesRead, out int totalEntries, uint serverType, string domain, IntPtr resumeHandle);

        [DllImport("netapi32.dll")]
        private static extern int NetApiBufferFree(IntPtr buffer);
    }
}

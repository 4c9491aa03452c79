using System;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;
using System.Text;
using Microsoft.Win32.SafeHandles;

namespace ZalvaTro.Deploy
{
	public static class PInvoke
	{
		[DllImport("mpr.dll", CharSet = CharSet.Auto)]
		public static extern int WNetCancelConnection2(string Name, int Flags, bool Force);

		/// <summary>
		/// Call after a WNet function returns ERROR_EXTENDED_ERROR to read the provider's own error
		/// code, message and provider name into the two buffers.
		/// </summary>
		[DllImport("mpr.dll", CharSet = CharSet.Auto)]
		public static extern int WNetGetLastError(out int Error, [MarshalAs(UnmanagedType.LPTStr)]StringBuilder ErrorBuf, int ErrorBufSize, [MarshalAs(UnmanagedType.LPTStr)]StringBuilder NameBuf, int NameBufSize);

		/// <summary>
		/// Win32 system error codes a WNet call may return, matched against the int results above.
		/// </summary>
		public enum SystemErrorCode
		{
			ERROR_ACCESS_DENIED = 0x5,
			ERROR_INVALID_PASSWORD = 0x56,
			ERROR_EXTENDED_ERROR = 0x4c8,
			ERROR_CANCELLED = 0x4d7,
		}
	}
}

using System;
using System.Runtime.InteropServices;
using System.Text;

namespace ContentManager.Util
{
	/// <summary>
	/// Window messages exchanged between the Content Player (P) and its monitor (M), and lookup of
	/// their windows by title and window class.
	/// </summary>
	public static class ContentPlayerUtil
	{
		/// <summary>
		/// WPF top-level windows have a class name beginning with this text.
		/// </summary>
		public const string WpfWindowClassNamePrefix = "HwndWrapper[";

		// Private messages in the WM_APP range (0x8000 to 0xBFFF).
		private const int WM_APP = 0x8000;

		// Monitor to player.
		public const int UWM_M2P_MONITORLAUNCHED = WM_APP + 0x101;
		public const int UWM_M2P_CLOSEPLAYER = WM_APP + 0x102;

		// Player to monitor.
		public const int UWM_P2M_REGISTERPLAYER = WM_APP + 0x201;
		public const int UWM_P2M_PLAYERHEARTBEAT = WM_APP + 0x202;
		public const int UWM_P2M_STOP = WM_APP + 0x203;
		public const int UWM_P2M_CLOSE = WM_APP + 0x204;
		public const int UWM_P2M_SHUTDOWN = WM_APP + 0x205;
		public const int UWM_P2M_RESTARTPLAYER = WM_APP + 0x206;
		public const int UWM_P2M_SHOW = WM_APP + 0x207;
		public const int UWM_P2M_HIDE = WM_APP + 0x208;

		/// <summary>
		/// The first top-level window with exactly this title whose class name starts with the
		/// prefix; IntPtr.Zero when there is none.
		/// </summary>
		public static IntPtr FindDotNetWindow(string windowName, string classNamePrefix)
		{
			var result = IntPtr.Zero;
			EnumWindows((hWnd, lParam) =>
			{
				if (GetWindowTitle(hWnd) == windowName && GetWindowClassName(hWnd).StartsWith(classNamePrefix ?? string.Empty, StringComparison.Ordinal))
				{
					result = hWnd;
					return false; // stop enumerating
				}
				return true;
			}, IntPtr.Zero);
			return result;
		}

		public static IntPtr GetContentPlayerMonitorWindowHandle(string classNamePrefix)
		{
			return FindDotNetWindow(ContentPlayerConstants.ContentPlayerMonitorWindowName(), classNamePrefix);
		}

		private static string GetWindowTitle(IntPtr hWnd)
		{
			var length = GetWindowTextLength(hWnd);
			var sb = new StringBuilder(length + 1);
			GetWindowText(hWnd, sb, sb.Capacity);
			return sb.ToString();
		}

		private static string GetWindowClassName(IntPtr hWnd)
		{
			var sb = new StringBuilder(256);
			GetClassName(hWnd, sb, sb.Capacity);
			return sb.ToString();
		}

		private delegate bool EnumWindowsProc(IntPtr hWnd, IntPtr lParam);

		[DllImport("user32.dll")]
		[return: MarshalAs(UnmanagedType.Bool)]
		private static extern bool EnumWindows(EnumWindowsProc lpEnumFunc, IntPtr lParam);

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		private static extern int GetWindowText(IntPtr hWnd, StringBuilder lpString, int nMaxCount);

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		private static extern int GetWindowTextLength(IntPtr hWnd);

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		private static extern int GetClassName(IntPtr hWnd, StringBuilder lpClassName, int nMaxCount);
	}
}

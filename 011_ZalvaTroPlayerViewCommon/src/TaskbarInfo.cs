/*
 * Reads where the Windows taskbar sits and how it behaves, and can hide, show or lower it. The
 * constructor finds the taskbar window by its class name and sends two shell app-bar messages. The
 * first gets the docked edge and the screen rectangle, and the second gets the always-on-top and
 * auto-hide bits. All values are captured once into read-only fields, so a new instance is needed
 * after the taskbar changes. The static methods act on the window directly and share no state with
 * instances.
 */
namespace ZalvaTro.PlayerViewCommon
{
    using System;
	using System.ComponentModel;
    using System.Runtime.InteropServices;
	using System.Windows;
	using ZalvaTro.PlayerManagerLink;
	
	/// <summary>
	/// Provides position of the windows taskbar.
	/// </summary>
	public class TaskbarInfo
	{
		#region Class specific consts

		private const string WindowClassName = "Shell_TrayWnd";

		#endregion
		#region Data objects

		public readonly TaskbarPosition Position;
		public readonly double Left;
		public readonly double Top;
		public readonly double Right;
		public readonly double Bottom;
		public readonly Boolean AlwaysOnTop;
		public readonly Boolean AutoHide;

		#endregion
		#region P/Invokes

		/// <summary>
		/// These are message codes for SHAppBarMessage, of which this class sends only
		/// GetTaskbarPos and GetState.
		/// </summary>
		public enum ABM : uint
		{
			New = 0x00000000,
			Remove = 0x00000001,
			QueryPos = 0x00000002,
			SetPos = 0x00000003,
			GetState = 0x00000004,
			GetTaskbarPos = 0x00000005,
			Activate = 0x00000006,
			GetAutoHideBar = 0x00000007,
			SetAutoHideBar = 0x00000008,
			WindowPosChanged = 0x00000009,
			SetState = 0x0000000a,
		}

		public enum ABE : uint
		{
			Left = 0,
			Top = 1,
			Right = 2,
			Bottom = 3
		}

		public static class ABS
		{
			public const int Autohide = 0x0000001;
			public const int AlwaysOnTop = 0x0000002;
		}

		public struct APPBARDATA
		{
			public uint cbSize;
			public IntPtr hWnd;
			public uint uCallbackMessage;
			public ABE uEdge;
			public PInvoke.RECT rc;
			public int lParam;
		}

		[DllImport("shell32.dll", EntryPoint = "SHAppBarMessage", SetLastError = true)]
		public static extern IntPtr SHAppBarMessage(ABM dwMessage, [In] ref APPBARDATA pData);

		#endregion

		public TaskbarInfo()
        {
			APPBARDATA abd = new APPBARDATA
			{
				cbSize = (uint)Marshal.SizeOf(typeof(APPBARDATA)),
				hWnd = PInvoke.FindWindow(WindowClassName, null)
			};

			// A zero result means the position query failed, and Win32Exception then reports the
			// last error, which SetLastError on the import keeps.
			if (SHAppBarMessage(ABM.GetTaskbarPos, ref abd) == IntPtr.Zero)
			{
				throw new Win32Exception();
			}

			// Edge values 0 to 3 line up with Left to Bottom, so an edge of 3 becomes Bottom and
			// Unknown is never produced here.
			this.Position = (TaskbarPosition)abd.uEdge;
			this.Left = abd.rc.Left;
			this.Top = abd.rc.Top;
			this.Right = abd.rc.Right;
			this.Bottom = abd.rc.Bottom;

			// The size field is set again so the GetState message also receives a valid structure
			// size.
			abd.cbSize = (uint)Marshal.SizeOf(typeof(APPBARDATA));

			int state = SHAppBarMessage(ABM.GetState, ref abd).ToInt32();
			// A state of 3 sets both flags, while 2 sets only AlwaysOnTop.
			this.AlwaysOnTop = (state & ABS.AlwaysOnTop) != 0;
			this.AutoHide = (state & ABS.Autohide) != 0;
		}

		public double Width
        {
			// For a taskbar spanning 0 to 1920, Width is 1920.
			get { return this.Right - this.Left; }
        }

		public double Height
        {
			get { return this.Bottom - this.Top; }
        }

		public static void SendToBack()
        {
			// Send a window to the back / bottom.
			// https://www.pinvoke.net/default.aspx/user32.AttachThreadInput

			IntPtr hWnd = PInvoke.FindWindow(WindowClassName, null);

			// The flags keep size and position and avoid activation, so only the z-order changes
			// and the zero coordinates are ignored.
			PInvoke.SetWindowPos(hWnd, PInvoke.HWND_BOTTOM, 0, 0, 0, 0, (uint)
				(PInvoke.WindowPositionFlags.SWP_NOSIZE | PInvoke.WindowPositionFlags.SWP_NOMOVE | PInvoke.WindowPositionFlags.SWP_NOACTIVATE)
			);
		}

		/// <summary>
		/// Hides the taskbar window, so a full-screen player is not covered by it.
		/// </summary>
		public static void Hide()
		{
			PInvoke.ShowWindow(PInvoke.FindWindow(WindowClassName, null), PInvoke.SW_HIDE);
		}

		/// <summary>
		/// Shows the taskbar window again after <see cref="Hide"/>.
		/// </summary>
		public static void Show()
		{
			PInvoke.ShowWindow(PInvoke.FindWindow(WindowClassName, null), PInvoke.SW_SHOW);
		}

        /// <summary>
        /// Because Unknown is declared first as -1, Left to Bottom take 0 to 3.
        /// </summary>
        public enum TaskbarPosition
        {
            Unknown = -1,
            Left,
            Top,
            Right,
            Bottom,
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace ZALVATRO.ContentPlayerTasks
{
    /// <summary>
    /// The drive on which a removable volume arrived, for example "E:\".
    /// </summary>
    public class DeviceArrivedEventArgs : EventArgs
    {
        public DeviceArrivedEventArgs(string drive)
        {
            Drive = drive;
        }

        public string Drive { get; }
    }

    /// <summary>
    /// Reports removable drives that appear, for deploy to disk. This one looks at the drives
    /// every few seconds; a service with a window gets the messages through WinFormsDriveDetector.
    /// </summary>
    public class DriveDetector : IDisposable
    {
        private readonly HashSet<string> _known;
        private readonly System.Threading.Timer _timer;

        public DriveDetector() : this(TimeSpan.FromSeconds(5))
        {
        }

        protected DriveDetector(TimeSpan pollInterval)
        {
            _known = new HashSet<string>(RemovableDrives(), StringComparer.OrdinalIgnoreCase);
            if (pollInterval > TimeSpan.Zero)
            {
                _timer = new System.Threading.Timer(_ => Poll(), null, pollInterval, pollInterval);
            }
        }

        public event EventHandler<DeviceArrivedEventArgs> DeviceArrived;

        protected virtual void OnDeviceArrived(DeviceArrivedEventArgs e)
        {
            DeviceArrived?.Invoke(this, e);
        }

        private static IEnumerable<string> RemovableDrives()
        {
            return DriveInfo.GetDrives()
                .Where(d => d.DriveType == DriveType.Removable && d.IsReady)
                .Select(d => d.Name);
        }

        /// <summary>
        /// A drive is reported once when it appears; one that goes away is reported again when it
        /// comes back.
        /// </summary>
        protected void Poll()
        {
            var now = RemovableDrives().ToList();
            List<string> arrived;
            lock (_known)
            {
                arrived = now.Where(d => !_known.Contains(d)).ToList();
                _known.Clear();
                _known.UnionWith(now);
            }
            foreach (var drive in arrived)
            {
                OnDeviceArrived(new DeviceArrivedEventArgs(drive));
            }
        }

        public void Dispose()
        {
            _timer?.Dispose();
        }
    }

    /// <summary>
    /// Takes WM_DEVICECHANGE messages from a window's WndProc and reports arrived volumes.
    /// </summary>
    public class WinFormsDriveDetector : DriveDetector
    {
        private const int WM_DEVICECHANGE = 0x0219;
        private const int DBT_DEVICEARRIVAL = 0x8000;
        private const int DBT_DEVTYP_VOLUME = 0x00000002;

        public WinFormsDriveDetector() : base(TimeSpan.Zero)
        {
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct DEV_BROADCAST_VOLUME
        {
            public int dbcv_size;
            public int dbcv_devicetype;
            public int dbcv_reserved;
            public int dbcv_unitmask;
            public short dbcv_flags;
        }

        public void WndProc(ref Message m)
        {
            if (m.Msg != WM_DEVICECHANGE || m.WParam.ToInt32() != DBT_DEVICEARRIVAL || m.LParam == IntPtr.Zero)
            {
                return;
            }
            var volume = (DEV_BROADCAST_VOLUME)Marshal.PtrToStructure(m.LParam, typeof(DEV_BROADCAST_VOLUME));
            if (volume.dbcv_devicetype != DBT_DEVTYP_VOLUME)
            {
                return;
            }
            for (int i = 0; i < 26; i++)
            {
                if ((volume.dbcv_unitmask & (1 << i)) != 0)
                {
                    OnDeviceArrived(new DeviceArrivedEventArgs((char)('A' + i) + ":\\"));
                }
            }
        }
    }
}

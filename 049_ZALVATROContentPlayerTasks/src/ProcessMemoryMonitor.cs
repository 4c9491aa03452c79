using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace ZALVATRO.ContentPlayerTasks
{
    /// <summary>
    /// The player processes found at one poll, with their memory against the threshold.
    /// </summary>
    internal class ProcessPollEventArgs : EventArgs
    {
        public ProcessPollEventArgs(IEnumerable<PolledProcessInfo> infos)
        {
            Infos = infos.ToList();
        }

        public IReadOnlyList<PolledProcessInfo> Infos { get; }
    }

    /// <summary>
    /// Polls the memory of every process with the given name while enabled, and reports each poll.
    /// </summary>
    internal class ProcessMemoryMonitor : IDisposable
    {
        private readonly string _processName;
        private readonly System.Threading.Timer _timer;

        public ProcessMemoryMonitor(string processName) : this(processName, TimeSpan.FromSeconds(30))
        {
        }

        public ProcessMemoryMonitor(string processName, TimeSpan pollInterval)
        {
            _processName = processName;
            _timer = new System.Threading.Timer(_ => Poll(), null, pollInterval, pollInterval);
        }

        public bool IsEnabled { get; set; }

        public ProcessMemoryMonitorThresholdType ThresholdType { get; set; }

        public ulong AbsoluteThreshold { get; set; }

        public double FracThreshold { get; set; }

        public event EventHandler<ProcessPollEventArgs> ProcessesPolled;

        internal void Poll()
        {
            if (!IsEnabled)
            {
                return;
            }
            ulong total = new Microsoft.VisualBasic.Devices.ComputerInfo().TotalPhysicalMemory;
            var infos = new List<PolledProcessInfo>();
            foreach (var process in Process.GetProcessesByName(_processName))
            {
                using (process)
                {
                    infos.Add(new PolledProcessInfo(total, ThresholdType, FracThreshold, AbsoluteThreshold, process.Id,
                        (ulong)process.PrivateMemorySize64, (ulong)process.VirtualMemorySize64, (ulong)process.WorkingSet64));
                }
            }
            ProcessesPolled?.Invoke(this, new ProcessPollEventArgs(infos));
        }

        public void Dispose()
        {
            IsEnabled = false;
            _timer.Dispose();
        }
    }
}

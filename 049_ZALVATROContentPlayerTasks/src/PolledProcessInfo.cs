using ContentManager.Util;
using ZalvaTro.ContentPlayerShared.DeploymentManagement;
using static Logging;
using System;

namespace ZALVATRO.ContentPlayerTasks
{
    /// <summary>
    /// Type of thresholding to perform per-poll, when determining if the player process is too hungry for memory. 
    /// </summary>
    public enum ProcessMemoryMonitorThresholdType
    {
        /// <summary>
        /// The threshold is an absolute size of physical memory, in bytes.
        /// </summary>
        Absolute,

        /// <summary>
        /// The threshold is a fraction of total physical memory in use.
        /// </summary>
        FractionOfTotal,
    }

    /// <summary>
    /// Passed to a user callback when the content player executable is polled with respect to its memory usage.
    /// </summary>
    internal class PolledProcessInfo
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public PolledProcessInfo(ulong totalPhysicalMemory, 
            ProcessMemoryMonitorThresholdType thresholdType,
            double fracThreshold,
            ulong absoluteThreshold,
            int processId,
            ulong privateMemorySize,
            ulong virtualMemorySize,
            ulong workingSet)
        {
            TotalPhysicalMemory = totalPhysicalMemory;
            ThresholdType = thresholdType;
            FracThreshold = fracThreshold;
            AbsoluteThreshold = absoluteThreshold;
            ProcessId = processId;
            PrivateMemorySize = privateMemorySize;
            VirtualMemorySize = virtualMemorySize;
            WorkingSet = workingSet;
        }

        /// <summary>
        /// Total system physical memory, in bytes.
        /// </summary>
        public readonly ulong TotalPhysicalMemory;

        /// <summary>
        /// Threshold type used when querying process memory.
        /// </summary>
        public readonly ProcessMemoryMonitorThresholdType ThresholdType;

        /// <summary>
        /// Fraction threshold used when querying process memory. Only valid if <see cref="ThresholdType"/> is <see cref="ProcessMemoryMonitorThresholdType.FractionOfTotal"/>.
        /// </summary>
        public readonly double FracThreshold;

        /// <summary>
        /// Absolute threshold used when querying process memory. Only valid if <see cref="ThresholdType"/> is <see cref="ProcessMemoryMonitorThresholdType.Absolute"/>.
        /// </summary>
        public readonly ulong AbsoluteThreshold;

        /// <summary>
        /// The content player process id.
        /// </summary>
        public readonly int ProcessId;

        /// <summary>
        /// Memory, in bytes, currently used by the player process.
        /// </summary>
        public readonly ulong PrivateMemorySize;

        /// <summary>
        /// Size, in bytes, of the virtual memory currently used by the player process.
        /// </summary>
        public readonly ulong VirtualMemorySize;

        /// <summary>
        /// Memory, in bytes, currently in the working set of the player process.
        /// </summary>
        public readonly ulong WorkingSet;

        /// <summary>
        /// Whether the current usage exceeds the configured threshold. 
        /// </summary>
        public bool ExceedsThreshold
        {
            get
            {
                // Only the working set is tested. Private and virtual memory are reported but
                // never compared with the threshold.
                return ThresholdType == ProcessMemoryMonitorThresholdType.FractionOfTotal ?
                    FracMemoryUsed(WorkingSet) > FracThreshold
                    : 
                    WorkingSet > AbsoluteThreshold;
            }
        }

        /// <summary>
        /// Converts process memory use to fractional format.
        /// </summary>
        private double FracMemoryUsed(ulong processMemoryUsed)
        {
            // If TotalPhysicalMemory is 0, this gives Infinity or NaN, and NaN makes the fraction
            // comparison false.
            return (double)processMemoryUsed / (double)TotalPhysicalMemory;
        }

        /// <summary>
        /// Converts a byte value to kilobytes.
        /// </summary>
        private static ulong BytesToKilobytes(ulong bytes)
        {
            // Integer division truncates. For example, 1536 bytes gives 1 KB.
            return bytes / 1024UL;
        }

        /// <summary>
        /// Gets a string describing why this exceeded the configured threshold. Returns null if not exceeding.
        /// </summary>
        public string WhyExceededMessage
        {
            get
            {
                if (!ExceedsThreshold)
                {
                    return null;
                }
                var processMemUsageKb = BytesToKilobytes(WorkingSet);
                // The working set is shown in KB but AbsoluteThreshold is printed as raw bytes.
                // For example, 2147483648 bytes appears as 2097152 KB against a threshold of
                // 2147483648.
                if (ThresholdType == ProcessMemoryMonitorThresholdType.Absolute)
                {
                    // absolute mode
                    return $"Player process with PID {ProcessId} is using {processMemUsageKb} KB physical memory. This exceeds the threshold of {AbsoluteThreshold}, so the machine will be restarted.";
                }
                else
                {
                    // frac mode
                    var fracThresholdPercent = 100.0 * FracThreshold;
                    // This is a percentage. For example, a 3 GiB working set out of 8 GiB total
                    // shows 37.50%.
                    var fracProcessMemUsage = 100.0 * FracMemoryUsed(WorkingSet);
                    return $"Player process with PID {ProcessId} is using {processMemUsageKb} KB physical memory, {fracProcessMemUsage:0.00}% of total physical memory. This exceeds the threshold of {fracThresholdPercent:0.00}%, so the machine will be restarted.";
                }
            }
        }

        /// <summary>
        /// Gets a message describing this process owner's current memory usage. Used for diagnostic purposes.
        /// </summary>
        public string DiagnosticMessage
        {
            get
            {
                var processMemUsageKb = BytesToKilobytes(WorkingSet);
                // All three fractions are relative to physical memory, so virtual memory can
                // exceed 100%.
                var processMemUsageFrac = 100.0 * FracMemoryUsed(WorkingSet);
                var privateKb = BytesToKilobytes(PrivateMemorySize);
                var privateFrac = 100.0 * FracMemoryUsed(PrivateMemorySize);
                var virtualKb = BytesToKilobytes(VirtualMemorySize);
                var virtualFrac = 100.0 * FracMemoryUsed(VirtualMemorySize);
                return $"Player process with PID {ProcessId}: working set = {processMemUsageKb} KB = {processMemUsageFrac:0.00}% of total physical memory. private memory = {privateKb} KB = {privateFrac:0.00}% of total physical memory. virtual memory = {virtualKb} KB = {virtualFrac:0.00}% of total physical memory.";
            }
        }
    }
}

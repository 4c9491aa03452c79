/*
 * Holds one polled snapshot of a player process's memory use, in bytes, together with the
 * monitor's threshold settings, and decides from it whether the working set is too high.
 * ExceedsThreshold compares the working set with an absolute byte limit for AbsoluteWorkingSet,
 * and with a fraction of total physical memory for every other threshold type. The two message
 * properties format the same numbers in KB and percent.
 */
using System;

namespace ContentPlayerService
{
    internal class PolledProcessInfo
    {
        public PolledProcessInfo(UInt64 totalPhysicalMemory, ProcessMemoryMonitorThresholdType thresholdType, double fracThreshold, UInt64 absoluteThreshold, int processId, UInt64 privateMemorySize, UInt64 virtualMemorySize, UInt64 workingSet)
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
        /// Example of the fractional case: with 8,589,934,592 bytes of total memory, a
        /// 2,147,483,648-byte working set and a FracThreshold of 0.2, the ratio is 0.25 &gt; 0.2,
        /// so the threshold is exceeded. The comparison is strict, so usage exactly at the
        /// threshold does not count.
        /// </summary>
        public bool ExceedsThreshold
        {
            get
            {
                if (ThresholdType == ProcessMemoryMonitorThresholdType.AbsoluteWorkingSet)
                {
                    return WorkingSet > AbsoluteThreshold;
                }
                else
                {
                    return FracMemoryUsed(WorkingSet) > FracThreshold;
                }
            }
        }

        /// <summary>
        /// Uses double division. A zero TotalPhysicalMemory gives infinity for nonzero usage, which
        /// counts as exceeding, and NaN for zero usage, which never does.
        /// </summary>
        private double FracMemoryUsed(UInt64 processMemoryUsed)
        {
            return ((double)processMemoryUsed) / ((double)TotalPhysicalMemory);
        }

        /// <summary>
        /// Integer division truncates, so 1,536 bytes reports as 1 KB. The threshold checks use the
        /// untruncated byte values.
        /// </summary>
        private static UInt64 BytesToKilobytes(UInt64 bytes)
        {
            return bytes / 1024UL;
        }

        /// <summary>
        /// Returns null when the threshold is not exceeded. Otherwise it states the usage against
        /// the threshold that applied, e.g. 25.00% against 20.00% for the example above.
        /// </summary>
        public string WhyExceededMessage
        {
            get
            {
                if (!ExceedsThreshold)
                    return null;

                UInt64 wsSizeKb = BytesToKilobytes(WorkingSet);
                UInt64 absoluteThresholdKb = BytesToKilobytes(AbsoluteThreshold);

                if (ThresholdType == ProcessMemoryMonitorThresholdType.AbsoluteWorkingSet)
                {
                    return string.Format("Player process with PID {0} is using {1} KB physical memory. "
                    + "This exceeds the threshold of {2} KB, so the machine will be restarted.",
                    ProcessId, wsSizeKb, absoluteThresholdKb);
                }
                else
                {
                    double fracThresholdPercent = 100.0 * FracThreshold;
                    double fracWsSizePercent = 100.0 * FracMemoryUsed(WorkingSet);
                    return string.Format("Player process with PID {0} is using {1} KB physical memory, {2:0.00}% of total physical memory. "
                    + "This exceeds the threshold of {3:0.00}%, so the machine will be restarted.",
                    ProcessId, wsSizeKb, fracWsSizePercent, fracThresholdPercent);
                }
            }
        }

        /// <summary>
        /// Unlike WhyExceededMessage, this is built whether or not the threshold is exceeded.
        /// </summary>
        public string DiagnosticMessage
        {
            get
            {
                UInt64 wsSizeKb = BytesToKilobytes(WorkingSet);
                double fracWsSizePercent = 100.0 * FracMemoryUsed(WorkingSet);

                // The privates and virtual memory sizes are as reported by Performance Monitor,
                // and they are not high resolution counters, so differences in these numbers between
                // program invocations may not indicate actual physical memory leaks.
                UInt64 privateSizeKb = BytesToKilobytes(PrivateMemorySize);
                double fracPrivatesPercent = 100.0 * FracMemoryUsed(PrivateMemorySize);
                UInt64 virtualSizeKb = BytesToKilobytes(VirtualMemorySize);
                double fracVirtualPercent = 100.0 * FracMemoryUsed(VirtualMemorySize);
                return string.Format("Player process with PID {0}: working set = {1} KB = {2:0.00}% of total physical memory. "
                                     + "private memory = {3} KB = {4:0.00}% of total physical memory. "
                                     + "virtual memory = {5} KB = {6:0.00}% of total physical memory.",
                    ProcessId, wsSizeKb, fracWsSizePercent, privateSizeKb, fracPrivatesPercent, virtualSizeKb, fracVirtualPercent);
            }
        }

        /// <summary>
        /// Every value is fixed at construction. Sizes are in bytes, and FracThreshold is a
        /// fraction, so 0.2 means 20%.
        /// </summary>
        public readonly UInt64 TotalPhysicalMemory;
        public readonly ProcessMemoryMonitorThresholdType ThresholdType;
        public readonly double FracThreshold;
        public readonly UInt64 AbsoluteThreshold;
        public readonly int ProcessId;
        public readonly UInt64 PrivateMemorySize;
        public readonly UInt64 VirtualMemorySize;
        public readonly UInt64 WorkingSet;
    }
}

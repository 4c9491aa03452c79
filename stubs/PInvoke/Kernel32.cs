// Stand-in for PInvoke.Kernel32: the process error-mode flags (SetErrorMode's SEM_* values).
using System;

namespace PInvoke
{
    public static partial class Kernel32
    {
        [Flags]
        public enum ErrorModes : uint
        {
            SEM_DEFAULT = 0,
            SEM_FAILCRITICALERRORS = 0x0001,
            SEM_NOGPFAULTERRORBOX = 0x0002,
            SEM_NOALIGNMENTFAULTEXCEPT = 0x0004,
            SEM_NOOPENFILEERRORBOX = 0x8000,
        }
    }
}

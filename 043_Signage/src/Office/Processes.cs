/*
 * Windows process helpers built on P/Invoke, with two separate paths. KillProcessTree finds every
 * descendant of a process by scanning all running processes and asking NtQueryInformationProcess
 * for each one's parent id, then kills those descendants and finally the process itself.
 * CurrentUserForProcess and ExGetProcessInfoByPID read the owner SID of a process as a string:
 * they open the process token, read its TokenUser record into a buffer, copy the SID out, and
 * convert it to text. Both paths swallow failures. The kill path logs them, and the owner lookup
 * returns "Unknown" or leaves the SID empty.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;

namespace Signage.Office
{
    public static class Processes
    {
        /// <summary>
        /// Access right passed to OpenProcessToken in DumpUserInfo; the token only needs to be
        /// read, not changed.
        /// </summary>
        public const int TOKEN_QUERY = 0x00000008;
        // (from http://msdn.microsoft.com/en-us/library/ms681381(VS.85).aspx)
        private const int ERROR_NO_MORE_ITEMS = 259;

        #region GetUser
        /// <summary>
        /// Layout must match the Windows SID_AND_ATTRIBUTES record. Sid points into the buffer
        /// filled by GetTokenInformation, so it is only usable while that buffer lives, which is
        /// why ProcessTokenToSid copies it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct _SID_AND_ATTRIBUTES
        {
            public IntPtr Sid;
            public int Attributes;
        }

        /// <summary>
        /// Marshalled from the start of the TokenUser buffer; its single field is the user entry
        /// that holds the owner SID.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct TOKEN_USER
        {
            public _SID_AND_ATTRIBUTES User;
        }

        /// <summary>
        /// Values are implicit and count up from TokenUser = 1, so the member order must stay as it
        /// is for the numbers to match what GetTokenInformation expects; only TokenUser is used
        /// here.
        /// </summary>
        private enum TOKEN_INFORMATION_CLASS
        {
            TokenUser = 1,
            TokenGroups,
            TokenPrivileges,
            TokenOwner,
            TokenPrimaryGroup,
            TokenDefaultDacl,
            TokenSource,
            TokenType,
            TokenImpersonationLevel,
            TokenStatistics,
            TokenRestrictedSids,
            TokenSessionId
        }

        [DllImport("advapi32")]
        static extern bool OpenProcessToken(IntPtr ProcessHandle, int DesiredAccess, ref IntPtr TokenHandle);

        /// <summary>
        /// reqLength is passed by reference and receives the byte count the token information
        /// needs.
        /// </summary>
        [DllImport("advapi32", CharSet = CharSet.Auto)]
        static extern bool GetTokenInformation(
            IntPtr hToken,
            TOKEN_INFORMATION_CLASS tokenInfoClass,
            IntPtr TokenInformation,
            int tokeInfoLength,
            ref int reqLength);

        [DllImport("advapi32", CharSet = CharSet.Auto)]
        static extern bool LookupAccountSid(
            [In, MarshalAs(UnmanagedType.LPTStr)] string lpSystemName,
            IntPtr pSid,
            StringBuilder Account,
            ref int cbName,
            StringBuilder DomainName,
            ref int cbDomainName,
            ref int peUse);

        [DllImport("advapi32", CharSet = CharSet.Auto)]
        static extern bool ConvertSidToStringSid(
            IntPtr pSID,
            [In, Out, MarshalAs(UnmanagedType.LPTStr)] ref string pStringSid);

        [DllImport("advapi32", CharSet = CharSet.Auto)]
        static extern bool ConvertStringSidToSid(
            [In, MarshalAs(UnmanagedType.LPTStr)] string pStringSid,
            ref IntPtr pSID);

        [DllImport("advapi32")]
        static extern int GetLengthSid(IntPtr pSid);

        [DllImport("advapi32")]
        static extern bool CopySid(int nDestinationSidLength, IntPtr pDestinationSid, IntPtr pSourceSid);
        #endregion

        #region ListProcessModules

        [Flags]
        enum eDesiredAccess
        {
            DELETE = 0x00010000,
            READ_CONTROL = 0x00020000,
            WRITE_DAC = 0x00040000,
            WRITE_OWNER = 0x00080000,
            SYNCHRONIZE = 0x00100000,
            STANDARD_RIGHTS_ALL = 0x001F0000,

            PROCESS_TERMINATE = (0x0001),
            PROCESS_CREATE_THREAD = (0x0002),
            PROCESS_SET_SESSIONID = (0x0004),
            PROCESS_VM_OPERATION = (0x0008),
            PROCESS_VM_READ = (0x0010),
            PROCESS_VM_WRITE = (0x0020),
            PROCESS_DUP_HANDLE = (0x0040),
            PROCESS_CREATE_PROCESS = (0x0080),
            PROCESS_SET_QUOTA = (0x0100),
            PROCESS_SET_INFORMATION = (0x0200),
            PROCESS_QUERY_INFORMATION = (0x0400),
            PROCESS_ALL_ACCESS = (SYNCHRONIZE |
                0xFFF)
        }
        /// <summary>
        /// Members take implicit values starting at zero, so ProcessBasicInformation is 0;
        /// reordering would change the class requested from NtQueryInformationProcess.
        /// </summary>
        enum PROCESSINFOCLASS
        {
            ProcessBasicInformation,
            ProcessQuotaLimits,
            ProcessIoCounters,
            ProcessVmCounters,
            ProcessTimes,
            ProcessBasePriority,
            ProcessRaisePriority,
            ProcessDebugPort,
            ProcessExceptionPort,
            ProcessAccessToken,
            ProcessLdtInformation,
            ProcessLdtSize,
            ProcessDefaultHardErrorMode,
            ProcessIoPortHandlers,          // Note: this is kernel mode only
            ProcessPooledUsageAndLimits,
            ProcessWorkingSetWatch,
            ProcessUserModeIOPL,
            ProcessEnableAlignmentFaultFixup,
            ProcessPriorityClass,
            ProcessWx86Information,
            ProcessHandleCount,
            ProcessAffinityMask,
            ProcessPriorityBoost,
            MaxProcessInfoClass
        };

        /// <summary>
        /// The IntPtr fields change size with process bitness, so the struct size differs between
        /// 32-bit and 64-bit; only InheritedFromUniqueProcessId, the parent id, is read.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        struct PROCESS_BASIC_INFORMATION
        {
            public Int32 ExitStatus;
            public IntPtr PebBaseAddress;
            public IntPtr AffinityMask;
            public Int32 BasePriority;
            public IntPtr UniqueProcessId;
            public IntPtr InheritedFromUniqueProcessId;

            /// <summary>
            /// Marshalled size of the structure for the current process bitness. This is the buffer
            /// length given to NtQueryInformationProcess, so it must track the fields.
            /// </summary>
            public int Size
            {
                get { return Marshal.SizeOf(typeof(PROCESS_BASIC_INFORMATION)); }
            }
        };

        /// <summary>
        /// The handle comes back as an int, and zero means the open failed; GetParentProcessId
        /// checks for that before querying.
        /// </summary>
        [DllImport("KERNEL32.DLL")]
        static extern int OpenProcess(eDesiredAccess dwDesiredAccess, bool bInheritHandle, int dwProcessId);

        [DllImport("KERNEL32.DLL")]
        static extern int CloseHandle(int hObject);

        [DllImport("kernel32")]
        static extern bool CloseHandle(IntPtr handle);

        /// <summary>
        /// Returns an NTSTATUS code, where a non-negative value means success; pSize receives the
        /// number of bytes written into pbi.
        /// </summary>
        [DllImport("NTDLL.DLL")]
        static extern int NtQueryInformationProcess(
            int hProcess,
            PROCESSINFOCLASS pic,
            ref PROCESS_BASIC_INFORMATION pbi,
            int cb,
            ref int pSize); 
        #endregion

        // Kills the process tree of a process
        public static void KillProcessTree(Process aProcess)
        {
            // Captured before the try block so the catch can still log which process the tree
            // belonged to.
            var parentProcessId = aProcess.Id;

            try
            {
                // Descendants are found while the parent still runs, then killed depth-first
                // before the parent. A child that has already exited is skipped; any other
                // exception stops all remaining kills and is only logged, never rethrown.
                foreach (var childProcessId in GetChildProcessIds(parentProcessId))
                {
                    try
                    {
                        // The using block disposes the Process wrapper returned for each child,
                        // whether or not Kill succeeds.
                        using (var childProcess = Process.GetProcessById(childProcessId))
                        {
                            childProcess.Kill();
                        }
                    }
                    catch (ArgumentException)
                    {
                        // The child is no longer running; continue with the rest.
                    }
                }

                // Runs only after every descendant in the list has been handled, so the root is
                // always the last process killed.
                aProcess.Kill();
            }
            catch (Exception e)
            {
                // Some processes get killed by killing their children, and these
                // Can't be "retrieved" and killed again.
                // This, for instance, happens with OpenOffice.
                // I.e. it really is not a problem, but we still log it
                // for debugging and possible other unknown purposes.
                Logging.Logger.Info(
                    $"Exception while stopping process with id: {parentProcessId}. " +
                    "Certain parent processes are stopped by stopping their children (OpenOffice for one). " +
                    "Ignoring this exception.", e);
            }
        }

        // Gets the child process IDs of a parent process recursively
        // Based on http://www.codeproject.com/KB/cs/processtree.aspx
        private static int[] GetChildProcessIds(int parentProcessId)
        {
            // Each recursion level rescans every running process. For example, with A the parent
            // of B and B the parent of C, the list for A is [B, C]: B is added, then its own call
            // adds C.
            var childIds = new System.Collections.Generic.List<int>();

            foreach (var p in Process.GetProcesses())
            {
                int iId = p.Id;
                // Only the id is needed, so each Process object from the snapshot is disposed
                // right after the id is read.
                p.Dispose();

                // Processes that cannot be opened or queried report parent 0, so they never match
                // a real parent id and are left out of the tree.
                int parent = GetParentProcessId(iId);
                if (parentProcessId == parent)
                {
                    childIds.Add(iId);
                    childIds.AddRange(GetChildProcessIds(iId));
                }
            }

            return childIds.ToArray();
        }

        // Gets the parent process ID for a specific process
        // From http://www.experts-exchange.com/Programming/Programming_Languages/Dot.Net/Q_23436047.html#a21731351
        private static int GetParentProcessId(int processId)
        {
            var pid = 0;
            // Only query access is requested, which is enough for NtQueryInformationProcess to
            // read basic information.
            var hProcess = OpenProcess(eDesiredAccess.PROCESS_QUERY_INFORMATION, false, processId);
            if (hProcess != 0)
            {
                try
                {
                    PROCESS_BASIC_INFORMATION pbi = new PROCESS_BASIC_INFORMATION();
                    int dwReturned = 0;
                    // pid stays 0 when the query fails.
                    if (NtQueryInformationProcess(hProcess, PROCESSINFOCLASS.ProcessBasicInformation, ref pbi, pbi.Size, ref dwReturned) >= 0)
                        pid = pbi.InheritedFromUniqueProcessId.ToInt32();
                }
                finally
                {
                    // Runs even if the query throws, so the handle opened above is always closed
                    // once the open has succeeded.
                    CloseHandle(hProcess);
                }
            }

            // Returns 0 both when the process could not be opened and when the query failed.
            return pid;
        }

        #region GetUser

        /// <summary>
        /// Reads the TokenUser record into a fixed 256-byte unmanaged buffer. If the record needs
        /// more room, GetTokenInformation returns false and no SID is produced. On success the
        /// caller owns SID and must release it with Marshal.FreeHGlobal.
        /// </summary>
        private static bool ProcessTokenToSid(IntPtr token, out IntPtr SID)
        {
            TOKEN_USER tokUser;
            Int32 n = 256;
            IntPtr InfoBuffer = Marshal.AllocHGlobal(n);
            SID = IntPtr.Zero;
            bool success = false;

            try
            {
                int returnLength = 256;

                success = GetTokenInformation(token, TOKEN_INFORMATION_CLASS.TokenUser, InfoBuffer, returnLength, ref returnLength);
                if (success)
                {
                    tokUser = (TOKEN_USER)Marshal.PtrToStructure(InfoBuffer, typeof(TOKEN_USER));
                    int sidLength = GetLengthSid(tokUser.User.Sid);
                    // A separate allocation is required because InfoBuffer, which tokUser.User.Sid
                    // points into, is freed in the finally block below.
                    SID = Marshal.AllocHGlobal(sidLength);
                    CopySid(sidLength, SID, tokUser.User.Sid);
                }

                return success;
            }
            catch (Exception)
            {
                // Failure is suppressed; the caller recovers when no SID is returned.
                return false;
            }
            finally
            {
                // Frees the token buffer on every path, including the success path, after the SID
                // has been copied out.
                Marshal.FreeHGlobal(InfoBuffer);
            }
        }



        /// <summary>
        /// Improved version of GetProcessInfoByPID to use process handle, and get owner SID when get owner fails
        /// </summary>
        /// <param name="PID"></param>
        /// <param name="SID"></param>
        /// <returns></returns>
        public static string ExGetProcessInfoByPID(int PID, out string SID)
        {
            IntPtr SIDPtr = IntPtr.Zero;
            SID = string.Empty;

            try
            {
                // Throws ArgumentException when no process has this id. Reading process.Handle can
                // also throw, for example when access is denied. Both cases end in the catch and
                // return "Unknown", with SID still empty.
                var process = Process.GetProcessById(PID);
                
                // Prioritize getting the token via the process handle
                bool queryResult = DumpUserInfo(process.Handle, out SIDPtr);

                if (queryResult)
                {
                    // Fills SID with the string form of the SID; the unmanaged copy made in
                    // ProcessTokenToSid is released right after, since only the string is needed
                    // from here on.
                    ConvertSidToStringSid(SIDPtr, ref SID);
                    Marshal.FreeHGlobal(SIDPtr);
                }

                // The process name is returned even when the owner query failed, in which case SID
                // stays empty.
                return process.ProcessName;
            }
            catch
            {
                // If owner cannot be retrieved, at least return process name
                return "Unknown";
            }
        }

        /// <summary>
        /// The first argument is passed to OpenProcessToken as a process handle. The token handle
        /// it opens is closed after ProcessTokenToSid returns, and any exception makes the result
        /// false.
        /// </summary>
        private static bool DumpUserInfo(IntPtr pToken, out IntPtr SID)
        {
            int NeededAccess = TOKEN_QUERY;
            IntPtr hToken = IntPtr.Zero;

            bool success = false;
            SID = IntPtr.Zero;
            try
            {
                if (OpenProcessToken(pToken, NeededAccess, ref hToken))
                {
                    success = ProcessTokenToSid(hToken, out SID);
                    CloseHandle(hToken);
                }

                return success;
            }
            catch (Exception)
            {
                // The invoking method recovers cleanly if results indicate it should. 
                return false;
            }
        }

        /// <summary>
        /// Only the SID string is returned; the process name from ExGetProcessInfoByPID is
        /// discarded, and an empty string means the owner could not be read.
        /// </summary>
        public static string CurrentUserForProcess(Int32 ProcessID)
        {
            string SIDString = string.Empty;

            string procName;
            procName = ExGetProcessInfoByPID(ProcessID, out SIDString);

            return SIDString;
        }



        #endregion
    }
}

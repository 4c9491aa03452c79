/*
 * Holds a path length limit and a kernel32 call that returns the calling process's identifier.
 */
namespace ContentManager.Util;

public static class Windows
{
     public const int MAX_PATH = 260;
     
     [System.Runtime.InteropServices.DllImport("kernel32.dll", EntryPoint = "GetCurrentProcessId", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
     public static extern int GetCurrentProcessId();

}

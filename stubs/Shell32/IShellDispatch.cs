// Stand-in for Shell32's IShellDispatch interop interface: the Windows shell object ("Shell.Application"), called
// late-bound by name; only MinimizeAll, which the monitor calls. Where no shell object is registered, nothing is called.
using System.Runtime.InteropServices;

namespace Shell32
{
    [ComImport]
    [Guid("D8F015C0-C278-11CE-A49E-444553540000")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IShellDispatch
    {
        void MinimizeAll();
    }
}

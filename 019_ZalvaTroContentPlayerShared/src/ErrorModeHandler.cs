using System;
using System.Runtime.InteropServices;
using PInvoke;

namespace ZalvaTro.ContentPlayerShared
{
    /// <summary>
    /// For its lifetime, sets the process's error mode (so Windows shows no critical-error, fault or
    /// open-file dialog that would stall an unattended player) and reports unhandled exceptions of
    /// the app domain. Disposing puts the previous error mode back and stops reporting.
    /// </summary>
    public sealed class ErrorModeHandler : IDisposable
    {
        private readonly Kernel32.ErrorModes _previousMode;
        private readonly bool _modeSet;
        private bool _disposed;

        public ErrorModeHandler(Kernel32.ErrorModes mode)
        {
            // The error mode is a Windows setting; elsewhere there is none to set.
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                _previousMode = SetErrorMode(mode);
                _modeSet = true;
            }
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
        }

        public event UnhandledExceptionEventHandler UnhandledException;

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            UnhandledException?.Invoke(this, e);
        }

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }
            _disposed = true;
            AppDomain.CurrentDomain.UnhandledException -= CurrentDomain_UnhandledException;
            if (_modeSet)
            {
                SetErrorMode(_previousMode);
            }
        }

        [DllImport("kernel32.dll")]
        private static extern Kernel32.ErrorModes SetErrorMode(Kernel32.ErrorModes uMode);
    }
}

using System;

namespace ContentManager.Util;

public class RuntimeErrorEventArgs : EventArgs
{
    public RuntimeErrorEventArgs(RuntimeError runtimeError)
    {
        RuntimeError = runtimeError;
    }

    public RuntimeError RuntimeError { get; }
}

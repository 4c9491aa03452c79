using System;
using System.Collections.Generic;
using ZalvaTro.Base;

namespace ZalvaTro.GenericMonitorControl
{
    /// <summary>
    /// A monitor control driven by a configuration file, as the player's display control uses it.
    /// </summary>
    public interface IGenericMonitorControl : IDisposable
    {
        string? ConfigFilePath { get; }
        string? SerialPortName { get; }
        List<uint>? DisplayIDs { get; }
        bool Initialize(List<uint> displayIds, string portName, string? configFilePath);
        bool SetSettingValueForDisplays(string settingName, string settingValueTargetString);
        string GetCurrentSettingValue(string settingName, LogLevel maxLogLevel = LogLevel.Error);
    }
}

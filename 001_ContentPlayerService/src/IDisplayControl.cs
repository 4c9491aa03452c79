using System;
using ContentManager.DataModel;

namespace ContentPlayerService
{
    /// <summary>
    /// A display (monitor) controller; every call takes the request naming the display type, port and id.
    /// </summary>
    public interface IDisplayControl
    {
        void SetVolume(MonitorRs232Request request, int volumeLevel);
        void HandleGenericRs232Command(MonitorRs232Request request, string setting, string value);
        void SetPower(MonitorRs232Request request, bool powerOn);
        void SetMonitorVideoInput(MonitorRs232Request request, MonitorVideoInput input);
        void AutoAdjust(MonitorRs232Request request);
        void UpdateDisplayInfo(MonitorRs232Request request);
        void Close();
        void CloseGracefully();

        event EventHandler MonitorOpened;
        event EventHandler<MachineDisplayInfoEventArgs> DisplayInfoChanged;
    }
}

/*
 * Contract for display control as the RS-232 executors use it. Each command method takes a
 * MonitorRs232Request that names the display to address. Close and CloseGracefully end it, and two
 * events report a monitor opening and changed display info.
 */
using ContentManager.DataModel;

namespace ZALVATRO.ContentPlayerTasks
{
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

    event System.EventHandler MonitorOpened;
    event System.EventHandler<MachineDisplayInfoEventArgs> DisplayInfoChanged;
  }
}

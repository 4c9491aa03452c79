/*
 * Acts as a display controller that keeps volume, power and video input in memory and reports them
 * through DisplayInfoChanged. The setters and UpdateDisplayInfo act only on requests for RS-232
 * display types. Each accepted call stores its value and raises one event built from all three
 * stored values plus the request's display details. Close, auto-adjust and generic commands do
 * nothing.
 */
using System;
using ContentManager.DataModel;

namespace ContentPlayerService
{
    public class DisplayControlTestStub : IDisplayControl
    {
        public event EventHandler MonitorOpened;
        public event EventHandler<MachineDisplayInfoEventArgs> DisplayInfoChanged;

        public void AutoAdjust(MonitorRs232Request request)
        {
            // does nothing
        }

        public void Close()
        {
            // does nothing
        }

        public void CloseGracefully()
        {
            // does nothing
        }

        public void HandleGenericRs232Command(MonitorRs232Request request, string setting, string value)
        {
            // does nothing
        }

        public void SetMonitorVideoInput(MonitorRs232Request request, ContentManager.DataModel.MonitorVideoInput input)
        {
            // A request for any other display type changes no state and raises no event.
            if (!request.IsRs232DisplayType)
                return;
            // Stored as the enum member's name text, which is what the event later carries.
            VideoInput = input.ToString();
            SendDisplayInfoChanged(request);
        }

        public void SetPower(MonitorRs232Request request, Boolean powerOn)
        {
            if (!request.IsRs232DisplayType)
                return;
            PowerStatus = powerOn;
            SendDisplayInfoChanged(request);
        }

        public void SetVolume(MonitorRs232Request request, Int32 volumeLevel)
        {
            if (!request.IsRs232DisplayType)
                return;
            VolumeLevel = volumeLevel;
            SendDisplayInfoChanged(request);
        }

        private void SendDisplayInfoChanged(MonitorRs232Request request)
        {
            // Always reports a connected display. Only the first entry of DisplayIds is used, so a
            // request with an empty list fails here.
            var info = new MachineDisplayInfoEventArgs
                       {
                           IsDisplayConnected = true,
                           VolumeLevel = VolumeLevel,
                           IsDisplayPoweredOn = PowerStatus,
                           MonitorVideoInput = VideoInput,
                           DisplayType = request.DisplayType,
                           DisplayPort = request.DisplayPort,
                           DisplayId = request.DisplayIds[0]
                       };
            OnDisplayInfoChanged(info);
        }

        public void UpdateDisplayInfo(MonitorRs232Request request)
        {
            if (!request.IsRs232DisplayType)
                return;
            SendDisplayInfoChanged(request);
        }

        //
        // EVENTS
        //

        private void OnDisplayInfoChanged(MachineDisplayInfoEventArgs e)
        {
            if (DisplayInfoChanged != null)
                DisplayInfoChanged(this, e);
        }

        private void OnMonitorOpened(EventArgs e)
        {
            if (MonitorOpened != null)
                MonitorOpened(this, e);
        }

        #region Data Members

        /// <summary>
        /// These start at 0, false and null until a setter runs, so an early UpdateDisplayInfo
        /// reports those defaults.
        /// </summary>
        private Int32 VolumeLevel { get; set; }
        private Boolean PowerStatus { get; set; }
        private String VideoInput { get; set; }

        #endregion
    }
}

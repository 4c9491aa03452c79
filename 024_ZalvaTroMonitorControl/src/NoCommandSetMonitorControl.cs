using ContentManager.DataModel;
using System;

namespace ZalvaTro.MonitorControl
{
    /// <summary>
    /// Driver slot for a display the tree holds no command set for (Sony, SunBrite): the port is
    /// opened and every queued operation is logged as unsent; no status is read, so the display
    /// never reports connected and no input is offered.
    /// </summary>
    public abstract class NoCommandSetMonitorControl : ZalvaTro.MonitorControl.MonitorControl
    {
        private readonly string m_displayName;

        protected NoCommandSetMonitorControl(string a_displayName, string a_portName, int a_setID, string a_logDir, Action a_callback)
            : base(a_portName, 9600, 8, System.IO.Ports.Parity.None, System.IO.Ports.StopBits.One, 1000, a_logDir, a_callback)
        {
            m_displayName = a_displayName;
            m_setID = a_setID;
        }

        public override bool isInputAvailable(MonitorVideoInput a_input)
        {
            return false;
        }

        public override void closeMonitor()
        {
            ShutDown();
        }

        protected override void monitorSetPower(int a_val)
        {
            notSent("Power " + (a_val != 0 ? "ON" : "OFF"));
        }

        protected override void monitorSetInput(int a_val)
        {
            notSent("Input " + ((MonitorVideoInput)a_val).ToString());
        }

        protected override void monitorSetOSD(int a_val)
        {
            notSent("On Screen Display " + (a_val != 0 ? "ON" : "OFF"));
        }

        protected override void monitorSetVolume(int a_val)
        {
            notSent("Volume " + a_val.ToString() + "%");
        }

        protected override void monitorAutoSetup(int a_val)
        {
            notSent("Auto Setup");
        }

        protected override void readStatus()
        {
        }

        private void notSent(string a_what)
        {
            m_EventLog.LogLine(m_displayName + " Monitor " + a_what + " not sent: no command set for this display");
        }
    }
}

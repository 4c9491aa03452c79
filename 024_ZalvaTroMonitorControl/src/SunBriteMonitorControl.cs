using System;

namespace ZalvaTro.MonitorControl
{
    /// <summary>
    /// Driver slot for SunBrite displays, which makeMonitorControlObject creates; the tree holds no
    /// command set for them (see <see cref="NoCommandSetMonitorControl"/>).
    /// </summary>
    public class SunBriteMonitorControl : NoCommandSetMonitorControl
    {
        public SunBriteMonitorControl(string a_portName, int a_setID, string a_logDir, Action a_callback)
            : base("SunBrite", a_portName, a_setID, a_logDir, a_callback)
        {
        }
    }
}

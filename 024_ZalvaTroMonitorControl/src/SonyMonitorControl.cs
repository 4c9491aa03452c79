using System;

namespace ZalvaTro.MonitorControl
{
    /// <summary>
    /// Driver slot for Sony displays, which makeMonitorControlObject creates; the tree holds no
    /// command set for them (see <see cref="NoCommandSetMonitorControl"/>).
    /// </summary>
    public class SonyMonitorControl : NoCommandSetMonitorControl
    {
        public SonyMonitorControl(string a_portName, int a_setID, string a_logDir, Action a_callback)
            : base("Sony", a_portName, a_setID, a_logDir, a_callback)
        {
        }
    }
}

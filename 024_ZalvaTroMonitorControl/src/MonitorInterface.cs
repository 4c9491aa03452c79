using System;
using ContentManager.DataModel;

namespace ZalvaTro.MonitorControl
{
    /// <summary>
    /// Static wrappers for callers that use ints and plain calls. Each method forwards to the
    /// MonitorControl object passed in, which must not be null.
    /// </summary>
    public class MonitorInterface
    {
        /// <summary>
        /// Opens and starts the monitor control communication thread
        /// </summary>
        /// <param name="a_comPort">c_port number COM#</param>
        /// <param name="a_mtype">Monitor type</param>
        /// <param name="a_setID">Monitor Id (for displays that have an ID)</param>
        /// <param name="a_logDir">Logging Directory</param>
        /// <returns>MonitorControl object</returns>
        public static MonitorControl OpenMonitor(string a_comPort, MachineDisplayType a_mtype, int a_setID, string a_logDir, Action a_callback)
        {
            // The factory returns null for an unknown display type. That null passes straight
            // through.
            MonitorControl monitorControlInterface = MonitorControl.makeMonitorControlObject(a_comPort, a_mtype, a_setID, a_logDir, a_callback);

            // A driver whose port never opened is closed here, which stops its worker thread, and
            // null is returned. A non-null result therefore had an open port when this check ran.
            if (monitorControlInterface != null && monitorControlInterface.isOpen() == false)
            {
                monitorControlInterface.closeMonitor();
                monitorControlInterface = null;
            }

            return monitorControlInterface;
        }

        /// <summary>
        /// Monitor set power operation
        /// </summary>
        /// <param name="a_monitorInterface">monitor control object</param>
        /// <param name="a_onOff">0 = off, nogg = on</param>
        /// <returns>0</returns>
        public static int setPower(MonitorControl a_monitorInterface, int a_onOff)
        {
            // Any nonzero value means on, so 1, 2 and -1 all turn power on.
            a_monitorInterface.power = (a_onOff == 0) ? false : true;
            return 0;
        }

        /// <summary>
        /// Monitor onscreen display enable
        /// </summary>
        /// <param name="a_monitorInterface">monitor control object</param>
        /// <param name="a_onOff">0 = off, nogg = on</param>
        /// <returns>0</returns>
        public static int setOSD(MonitorControl a_monitorInterface, int a_onOff)
        {
            // Any nonzero value enables the display, the same rule as for power.
            a_monitorInterface.OSD = (a_onOff == 0) ? false : true;
            return 0;
        }

        /// <summary>
        /// Set monitor volume
        /// </summary>
        /// <param name="a_monitorInterface">monitor control object</param>
        /// <param name="a_volumePercent">percent of max volume</param>
        /// <returns>0</returns>
        public static int setVolume(MonitorControl a_monitorInterface, int a_volumePercent)
        {
            // Caps at 100: 150 becomes 100, 100 stays 100, and a negative input stays
            // negative.
            a_volumePercent = Math.Min(a_volumePercent, 100);
            a_monitorInterface.volumePercent = a_volumePercent;
            return 0;
        }

        /// <summary>
        /// Sets the monitor physical input
        /// </summary>
        /// <param name="a_monitorInterface">monitor control object</param>
        /// <param name="a_monitorInput">new input</param>
        /// <returns>0</returns>
        public static int setMonitorInput(MonitorControl a_monitorInterface, MonitorVideoInput a_monitorInput)
        {
            // Only queues the change. getMonitorInput keeps returning the old input until the
            // driver reads the new status.
            a_monitorInterface.monitorInput = a_monitorInput;
            return 0;
        }

        /// <summary>
        /// gets the monitor onscreen display enable
        /// </summary>
        /// <param name="a_monitorInterface">monitor control object</param>
        /// <returns>if the display is enabled</returns>
        public static bool getOnScreenDisplay(MonitorControl a_monitorInterface)
        {
            return a_monitorInterface.OSD;
        }

        public static bool isInputAvailable(MonitorControl a_monitorInterface, MonitorVideoInput a_monitorInput)
        {
            // Answered by the driver from its own list. Nothing is sent to the screen.
            return a_monitorInterface.isInputAvailable(a_monitorInput);
        }

        /// <summary>
        /// gets the current monitor physical input
        /// </summary>
        /// <param name="a_monitorInterface">monitor control object</param>
        /// <returns>current monitor physical input</returns>
        public static MonitorVideoInput getMonitorInput(MonitorControl a_monitorInterface)
        {
            return a_monitorInterface.monitorInput;
        }
        /// <summary>
        /// get the current monitor power
        /// </summary>
        /// <param name="a_monitorInterface">monitor control object</param>
        /// <returns>if the monitor is powered on</returns>
        public static bool getPower(MonitorControl a_monitorInterface)
        {
            // Returns the cached power state from the last status read, not a fresh query.
            return a_monitorInterface.power;
        }
        /// <summary>
        /// gets the current monitor volume
        /// </summary>
        /// <param name="a_monitorInterface">monitor control object</param>
        /// <returns>get the current monitor volume</returns>
        public static int getVolume(MonitorControl a_monitorInterface)
        {
            return a_monitorInterface.volumePercent;
        }

        /// <summary>
        /// gets the current monitor serial #
        /// </summary>
        /// <param name="a_monitorInterface">monitor control object</param>
        /// <returns>currnet monitor serial #</returns>
        public static string getSerialNumber(MonitorControl a_monitorInterface)
        {
            return a_monitorInterface.serialNumber;
        }
        /// <summary>
        /// gets the number of queued operations
        /// </summary>
        /// <param name="a_monitorInterface">monitor control object</param>
        /// <returns>operation queue count</returns>
        public static int getQueueCount(MonitorControl a_monitorInterface)
        {
            // The count covers only operations still waiting. A snapshot the worker is already
            // running is not counted.
            return a_monitorInterface.queueCount;
        }
        /// <summary>
        /// is the monitor connected?
        /// </summary>
        /// <param name="a_monitorInterface">monitor control object</param>
        /// <returns>if the monitor is connected</returns>
        public static bool getConnected(MonitorControl a_monitorInterface)
        {
            return a_monitorInterface.connected;
        }
        /// <summary>
        /// closes the monitor control communication thread
        /// </summary>
        /// <param name="a_monitorInterface">monitor control object</param>
        public static void closeMonitor(MonitorControl a_monitorInterface)
        {
            // Using the object again after this call is not supported.
            a_monitorInterface.closeMonitor();
        }

        /// <summary>
        /// calls the monitor auto function (may do nothing)
        /// </summary>
        /// <param name="a_monitorInterface">monitor control object</param>
        public static void autoSetupMonitor(MonitorControl a_monitorInterface)
        {
            // Queued like any other command. A driver with nothing to do for it returns without
            // effect.
            a_monitorInterface.autoSetupMonitor();
        }
    }
}

/*
 * Drives a chain of displays on one serial port that act as a single video wall. Each command has
 * a three-character data field and a "+" suffix, as in "POWR001+\r". Replies are read as one line
 * per panel, holding a value and then a monitor ID, and readLines stores each one at index ID
 * minus one. Panel 1's reply sets the wall state (m_power, m_volPercent, m_monitorInput,
 * m_connected) under m_dataLock, and every panel's reply fills m_localPower, m_localVolume and
 * m_localMonitorInputs. readStatus cycles through the power, volume and input queries, reassigns
 * monitor IDs when a panel stopped answering, and after each full cycle sends the wall state again
 * if any panel differs from it.
 */
using System;
using System.IO.Ports;
using System.Collections.Generic;
using System.Threading;
using System.ComponentModel;
using ContentManager.DataModel;

namespace ZalvaTro.MonitorControl
{
    public class SharpPNEVideoWallMonitorControl : MonitorControl
    {
        enum parms
        {
            COMMANDINTERVAL = 250,
            CMDRSPWAIT = 4000
        };

        private string PXON;
        private string PXOFF;
        private string PXQUERY;
        private string PXCMDPOWER;
        private string PXCMDVOLUME;
        private string PXCMDSOURCE;
        /// <summary>
        /// Sent in the constructor and again whenever m_connectionsInSync is false; the replies to
        /// it are counted to find the number of panels.
        /// </summary>
        private string PXCMDASSIGNMONITORIDS;

        /// <summary>
        /// Holds each write, read and pause on the port as one exchange, so replies from the panels
        /// are not split between commands.
        /// </summary>
        private Mutex m_xmitLock;
        /// <summary>
        /// Maps each input to (auxiliary command or empty, its data, source number for INPS); a
        /// reply's source number is matched against Item3.
        /// </summary>
        private Dictionary<MonitorVideoInput, Tuple<string, byte, byte>> m_inputs;
        /// <summary>
        /// Picks the next query in readStatus: 0 is power, 1 is volume and 2 is input.
        /// </summary>
        private int m_readState;

        // monitor control data, these values are specific to this video wall
        // instance and may be different if more displays were to be added
        private int m_numberMonitors;
        /// <summary>
        /// These arrays hold one entry per panel, indexed by monitor ID minus one, with length
        /// m_numberMonitors. assignMonitorId resizes them, and the query methods refill them.
        /// </summary>
        private MonitorVideoInput[] m_localMonitorInputs;
        private Boolean[] m_localPower;
        private int[] m_localVolume;
        /// <summary>
        /// Cleared when a panel misses a reply to a power, volume or input query. readStatus then
        /// reassigns IDs and skips the resync compare until assignMonitorId gets a reply.
        /// </summary>
        private bool m_connectionsInSync;

        /// <summary>
        /// Monitor IDs are assigned first so that m_numberMonitors sizes the reply arrays of the
        /// queries that follow. While it is 0, readLines allows up to 32 replies.
        /// </summary>
        public SharpPNEVideoWallMonitorControl(string a_portName, int a_setID, string a_logDir, Action a_callback)
            : base(a_portName, 9600, 8, Parity.None, StopBits.One, 4000, a_logDir, a_callback)
        {
            m_xmitLock = new Mutex();

            m_setID = a_setID;
            // Replies are compared as numbers, so "001" counts as on and "000" as off.
            PXON = "001";
            PXOFF = "000";
            PXQUERY = "???";
            PXCMDPOWER = "POWR";
            PXCMDVOLUME = "VOLM";
            PXCMDSOURCE = "INPS";
            PXCMDASSIGNMONITORIDS = "IDST";
            m_inputs = loadInputs();

            m_readState = 0;
            m_OSD = false;

            if (isOpen())
            {
                assignMonitorId();
                powerCommand(255);
                volumeCommand(255);
                readInput();
                m_noStatus = false;
            }
        }

        public override bool isInputAvailable(MonitorVideoInput a_input)
        {
            if (m_inputs.ContainsKey(a_input))
                return true;
            return false;
        }

        public override void closeMonitor()
        {
            ShutDown();
        }

        /// <summary>
        /// 0 turns the wall off, 255 only queries, and any other value turns it on.
        /// </summary>
        protected override void monitorSetPower(int a_val)
        {
            powerCommand((byte)a_val);
        }

        /// <summary>
        /// Values that are not keys of m_inputs are ignored by inputCommand.
        /// </summary>
        protected override void monitorSetInput(int a_val)
        {
            inputCommand((MonitorVideoInput)a_val);
        }

        protected override void monitorSetOSD(int a_val)
        {

        }

        /// <summary>
        /// 255 only reads the volume; any other value is a percentage.
        /// </summary>
        protected override void monitorSetVolume(int a_val)
        {
            volumeCommand((byte)a_val);
        }

        protected override void monitorAutoSetup(int a_val)
        {
        }

        /// <summary>
        /// Runs one query per call in rotation, after first reassigning IDs if a panel stopped
        /// answering.
        /// </summary>
        protected override void readStatus()
        {
            // if our monitor IDs are lost, re-assigned them
            if (!m_connectionsInSync)
                assignMonitorId();

            //read the power status of the monitor
            int rdState = m_readState++;
            switch (rdState)
            {
                case 0: powerCommand(255); break;
                case 1: if (m_power) volumeCommand(255); break;
                case 2: if (m_power) readInput(); break;
            }
            m_readState %= 3;
            // The counter wraps to 0 right after the input query, so this compare runs once per
            // full cycle. For example, if panel 3 reports off while m_power is true, doPowerSet
            // becomes true and setPower(true) sends the wall state to all panels again.
            if (m_readState == 0)
            {
                bool powerToSet = false;
                MonitorVideoInput setInput = default(MonitorVideoInput);
                int volumeToSet = 0;
                bool doPowerSet = false;
                bool doVolumeSet = false;
                bool doInputSet = false;

                // once both loops have run the for the connected number of monitors
                // if there used to be a difference between the OR board and the PNE
                // monitors, set them back to sync with video wall rule that all
                // volume, power, and input settings should be the same
                using (MutexLock tmpLock = new MutexLock(m_dataLock))
                {
                    // Skipped while a panel is missing, because that panel's entries were not
                    // refreshed.
                    if (m_connectionsInSync)
                    {
                        for (int i = 0; i < m_numberMonitors; i++)
                        {
                            if (m_localPower[i] != m_power)
                            {
                                powerToSet = m_power;
                                doPowerSet = true;
                            }
                            if (m_localVolume[i] != m_volPercent)
                            {
                                volumeToSet = m_volPercent;
                                doVolumeSet = true;
                            }
                            if(m_localMonitorInputs[i] != m_monitorInput)
                            {
                                setInput = m_monitorInput;
                                doInputSet = true;
                            }
                        }
                    }
                }

                // do the power set outside of the lock, to prevent a thread deadlock since the
                // power set function also locks this object
                if(doPowerSet)
                    setPower(powerToSet);
                // Volume and input are sent again after power, and likewise outside the lock.
                if (doVolumeSet)
                    setVolume(volumeToSet);
                if (doInputSet)
                    setMonitorInput(setInput);
            }
        }

        /// <summary>
        /// a_data fills a three-character field, so "001" and "???" need no padding, and the result
        /// is "POWR001+\r". Passing false for a_knowConnections lets readLines accept up to 32
        /// replies even when the panel count is known.
        /// </summary>
        private void sendCommand(string a_cmd, string a_data, out string[] a_retData, out bool[] a_connected, bool a_knowConnections = true)

        {
            a_connected = new bool[(m_numberMonitors == 0 ? 30 : m_numberMonitors)];
            string cmd = a_cmd;
            for (int i = a_data.Length; i < 3; i++)
                cmd += " ";
            cmd += a_data;
            cmd += "+";
            cmd += "\r";

            // Clears earlier replies, writes, collects one line per panel, and pauses 250 ms while
            // still holding the lock, so the next command waits.
            using (MutexLock tmpLock = new MutexLock(m_xmitLock))
            {
                m_serialPort.DiscardInBuffer();
                m_serialPort.Write(cmd);
                readLines(out a_retData, out a_connected, a_knowConnections);
                Thread.Sleep(250);
            }
        }

        /// <summary>
        /// Counts the panels whose reply to IDST "001" carried a parsable ID; that count becomes
        /// m_numberMonitors.
        /// </summary>
        private void assignMonitorId()
        {
            m_EventLog.LogLine("Sending assign Monitor IDs Command");
            string[] retData;
            bool[] connected;
            int numMonitors = 0;
            sendCommand(PXCMDASSIGNMONITORIDS, "001", out retData, out connected, false);
            // connected has 32 entries here because a_knowConnections is false, so up to 32 panels
            // can be counted.
            for (int i = 0; i < connected.Length; i++)
            {
                if (connected[i])
                    numMonitors++;
            }

            using (MutexLock tmpLock = new MutexLock(m_dataLock))
            {
                // When the count changes, new per-panel arrays are built. Values from the old
                // arrays are copied for indices they already had, and the other entries start off,
                // at volume 0, and on the default input.
                if ((m_numberMonitors != numMonitors) && (numMonitors > 0))  // set the class variables that track thsi
                {
                    MonitorVideoInput[] localMonitorInputs = new MonitorVideoInput[numMonitors];
                    bool[] localPower = new bool[numMonitors];
                    int[] localVolume = new int[numMonitors];

                    for (int i = 0; i < numMonitors; i++)
                    {
                        if (i > m_numberMonitors)
                        {
                            localMonitorInputs[i] = default(MonitorVideoInput);
                            localPower[i] = false;
                            localVolume[i] = 0;
                        }
                        else
                        {
                            if ((m_localMonitorInputs != null) && (m_localMonitorInputs.Length > i))
                                localMonitorInputs[i] = m_localMonitorInputs[i];
                            if ((m_localPower != null) && (m_localPower.Length > i))
                                localPower[i] = m_localPower[i];
                            if ((m_localVolume != null) && (m_localVolume.Length > i))
                                localVolume[i] = m_localVolume[i];
                        }
                    }

                    m_numberMonitors = numMonitors;
                    m_localMonitorInputs = localMonitorInputs;
                    m_localVolume = localVolume;
                    m_localPower = localPower;
                    // Reached only when the panel count changed.
                    m_connected = true;
                }
                // Any panel reply restores the sync flag; with no reply the flag stays as it was,
                // and readStatus retries the assignment on its next call.
                if (numMonitors > 0)
                    m_connectionsInSync = true;
            }
            // This is logged even when no panel answered.
            m_EventLog.LogLine("Found " + numMonitors.ToString() + "Monitors daisy Chained");
        }


        /// <summary>
        /// 255 queries; otherwise 0 sends "000" and any other value sends "001". Unlike a volume
        /// set, a power set is always followed by a query.
        /// </summary>
        private void powerCommand(byte a_pwrParm)
        {
            string[] retdata;
            bool[] isConnected;
            string poweron = PXQUERY;

            if (a_pwrParm != 255)
            {
                m_EventLog.LogLine("Sending Monitor Power " + (a_pwrParm == 0 ? "OFF" : "ON") + "Command");
                poweron = (a_pwrParm == 0 ? PXOFF : PXON);
            }
            sendCommand(PXCMDPOWER, poweron, out retdata, out isConnected, true);
            if (a_pwrParm != 255)    // if we sent a power on/off command, even requery
            {
                sendCommand(PXCMDPOWER, PXQUERY, out retdata, out isConnected, true);
            }
            using (MutexLock tmpLock = new MutexLock(m_dataLock))
            {
                // Only panel 1 (index 0) decides m_connected and m_power. Index 0 always exists,
                // because the reply arrays have m_numberMonitors entries, or 32 when that is 0.
                if (isConnected[0] != m_connected)
                {
                    m_EventLog.LogLine("Send Monitor Power Command caused Connection to Change to " + (isConnected[0] ? "TRUE" : "FALSE"));
                    m_connected = isConnected[0];
                    m_statusChanged = true;
                }
                if (isConnected[0])
                {
                    int retValue = 0;
                    int ValueForOn = 0;
                    // For example, "001" parses to 1, which equals PXON, so the wall is on. "000",
                    // or a reply that does not parse and leaves 0, counts as off.
                    int.TryParse(retdata[0], out retValue);
                    int.TryParse(PXON, out ValueForOn);

                    bool onState = (retValue == ValueForOn);
                    if (m_power != onState)
                    {
                        m_EventLog.LogLine("Monitor Power Changed to " + (onState ? "ON" : "OFF"));
                        m_power = onState;
                        m_statusChanged = true;
                    }
                    // read all of the other data in while we have the lock
                    for (int i = 0; i < m_numberMonitors; i++)
                    {
                        if (isConnected[i])
                        {
                            int.TryParse(retdata[i], out retValue);
                            m_localPower[i] = (retValue == ValueForOn);
                        }
                        else
                        {
                            m_connectionsInSync = false;
                        }
                    }
                }
            }
        }

        // set the meteor volume level in percent, 255 reads the current volume of all monitors
        private void volumeCommand(byte a_vol)
        {
            string[] retdata;
            bool[] isConnected;
            string voltoset = PXQUERY;

            if (!m_power)
                return;
            if (a_vol != 255)
            {
                m_EventLog.LogLine("Sending Monitor Volumne Command to Stet Volume " + a_vol.ToString() + "%");
                // Scales by 31/100 and formats with three digits. For example, 50 becomes 15,
                // which is sent as "015".
                voltoset = ((a_vol * 31) / 100).ToString("D3");
            }
            sendCommand(PXCMDVOLUME, voltoset, out retdata, out isConnected, true);
            // Queries again only if panel 1 answered the set.
            if ((a_vol != 255) && isConnected[0])      // if we sent a volume command, even requery
            {
                sendCommand(PXCMDVOLUME, PXQUERY, out retdata, out isConnected, true);
            }
            using (MutexLock tmpLock = new MutexLock(m_dataLock))
            {
                if (isConnected[0] != m_connected)
                {
                    m_EventLog.LogLine("Send Monitor Power Command caused Connection to Change to " + (isConnected[0] ? "TRUE" : "FALSE"));
                    m_connected = isConnected[0];
                    m_statusChanged = true;
                }
                if (isConnected[0])
                {
                    int volInt = 0;
                    // Panel 1's reply sets m_volPercent. A reply of "015" gives 1500/31 = 48.
                    if (int.TryParse(retdata[0].Trim(), out volInt))
                    {
                        volInt = (volInt * 100) / 31;
                        if (m_volPercent != volInt)
                        {
                            m_EventLog.LogLine("Monitor Volume Changed to " + volInt.ToString("D2") + "%");
                            m_volPercent = volInt;
                            m_statusChanged = true;
                        }
                    }
                    // Stores each panel's volume as a percentage, using the same scaling as above.
                    for (int i = 0; i < m_numberMonitors; i++)
                    {
                        if (isConnected[i])
                        {
                            if (int.TryParse(retdata[i].Trim(), out volInt))
                            {
                                volInt = (volInt * 100) / 31;
                            }
                            m_localVolume[i] = volInt;
                        }
                        else
                        {
                            m_connectionsInSync = false;
                        }
                    }
                }
            }
        }


        // command a digital input
        private void inputCommand(MonitorVideoInput a_input)
        {
            string[] retdata;
            bool[] isConnected;

            // this monitor does not support setting inputs while in the off state
            if (!m_power)
                return;

            // look up the command to set the input
            Tuple<string, byte, byte> items;
            if (!m_inputs.TryGetValue(a_input, out items))
                return;

            m_EventLog.LogLine("Sending Monitor Input Command to set Input " + a_input.ToString());

            // send the auxillary command if one is needed
            if (!String.IsNullOrEmpty(items.Item1))
            {
                // The auxiliary data is sent with three digits, so 1 becomes "001".
                sendCommand(items.Item1, items.Item2.ToString("D3"), out retdata, out isConnected, true);
            }

            // send the input command
            sendCommand(PXCMDSOURCE, items.Item3.ToString("D3"), out retdata, out isConnected, true);

            // The connection state comes from panel 1's reply to the source command; the auxiliary
            // reply is discarded.
            using (MutexLock tmpLock = new MutexLock(m_dataLock))
            {
                if (m_connected != isConnected[0])
                {
                    m_EventLog.LogLine("Send Monitor Input Command caused Connection to Change to " + (isConnected[0] ? "TRUE" : "FALSE"));
                    m_connected = isConnected[0];
                    m_statusChanged = true;
                }
            }

            // readInput runs after the lock is released and takes m_dataLock itself.
            if (isConnected[0])
            {
                // read back the current source;
                readInput();
            }

        }

        /// <summary>
        /// Returns false when panel 1 did not answer the source query, and true without querying
        /// while the wall is off.
        /// </summary>
        private bool readInput()
        {
            if (!m_power)
                return true;

            string[] retdata;
            bool[] isConnected;
            sendCommand(PXCMDSOURCE, PXQUERY, out retdata, out isConnected, true);
            if (!isConnected[0])
                return false;
            byte src = 0;
            // An unparsed reply leaves 0, and an unknown number finds no entry; either way the
            // input is default(MonitorVideoInput).
            byte.TryParse(retdata[0], out src);
            MonitorVideoInput input = default(MonitorVideoInput);
            foreach (var item in m_inputs)
            {
                if (item.Value.Item3 == src)
                {
                    input = item.Key;
                    break;
                }
            }

            using (MutexLock tmpLock = new MutexLock(m_dataLock))
            {
                if (m_connected != isConnected[0])
                {
                    m_EventLog.LogLine("Send Monitor Input Query Command caused Connection to Change to " + (isConnected[0] ? "TRUE" : "FALSE"));
                    m_connected = isConnected[0];
                    m_statusChanged = true;
                }
                if (m_monitorInput != input)
                {
                    m_EventLog.LogLine("Monitor Input Changed to " + input.ToString());
                    m_monitorInput = input;
                    m_statusChanged = true;
                }
                // Maps each panel's source number to an input in the same way. A panel without a
                // reply clears the sync flag.
                for (int i=0; i < m_numberMonitors; i++)
                {
                    if (isConnected[i])
                    {
                        byte monitorSrc = 0;
                        byte.TryParse(retdata[i], out monitorSrc);
                        input = default(MonitorVideoInput);
                        foreach (var item in m_inputs)
                        {
                            if (item.Value.Item3 == monitorSrc)
                            {
                                input = item.Key;
                                break;
                            }
                        }
                        m_localMonitorInputs[i] = input;
                    }
                    else
                        m_connectionsInSync = false;
                }
            }
            return true;
        }

        // read each response on the bus, one per connected monitor, each tagged with its monitor ID
        private int readLines(out string[] a_retData, out bool[] a_connected, bool a_knowConnections = true)
        {
            // When IDs have not yet been counted, up to 32 replies are accepted.
            int arraySize = 32;
            int returnValue = 0;
            int parsedConnections = 0;

            string cur_retData;
            bool cur_connected;
            
            if (a_knowConnections)
            {
                if (m_numberMonitors > 0)
                {
                    arraySize = m_numberMonitors;
                }
            }
            a_retData = new string[arraySize];
            a_connected = new bool[arraySize];

            for (int i = 0; i < a_connected.Length; i++)
                a_connected[i] = false;
            
            // Reads at most one line per array slot and stops at the first failed read, such as no
            // reply or "ERR".
            for (int i = 0; i < arraySize; i++)
            {
                returnValue = readSingleLine(out cur_retData, out cur_connected);
                if (returnValue != 0)
                    break;
                if (String.IsNullOrEmpty(cur_retData))
                {
                    if (i>0)
                        return 0;
                    return (-1);
                }
                cur_retData = cur_retData.Trim();
                // A reply such as "003 2" splits at its first space into the value "003" and
                // monitor ID 2, which is stored at index 1. Lines without a space or with a
                // non-numeric ID are not stored, but they still use up one loop pass.
                int dataIndex = cur_retData.IndexOf(' ');
                if (dataIndex > 0)
                {
                    string dispIndex = cur_retData.Substring(dataIndex).Trim();
                    int intIndex = 0;

                    if (int.TryParse(dispIndex, out intIndex))
                    {
                        // IDs larger than the array are not stored.
                        if (intIndex <= a_retData.Length)
                        {

                            a_retData[intIndex - 1] = cur_retData.Substring(0, dataIndex).Trim();
                            a_connected[intIndex - 1] = true;
                            parsedConnections++;
                        }
                    }
                }
            }
            // Returns 0 if any panel's line was stored; callers look only at the arrays.
            if (parsedConnections > 0)
                return 0;
            else
                return (-1);
        }

        /// <summary>
        /// Returns 0 with a non-empty line, -1 when no line ends in CR or LF, and -2 for an error
        /// reply.
        /// </summary>
        private int readSingleLine(out string a_retData, out bool a_connected)
        {
            while (true)
            {
                a_connected = false;
                a_retData = m_serialPort.ReadLine(false);
                if (a_retData.Length == 0 || ((a_retData[a_retData.Length - 1] != '\r') && (a_retData[a_retData.Length - 1] != '\n')))
                    return (-1);
                a_retData = a_retData.Replace("\r", " ");
                a_retData = a_retData.Replace("\n", " ");
                a_retData = a_retData.Trim();
                if (!String.IsNullOrEmpty(a_retData))
                {
                    a_connected = true;
                    // ERR and WAIT are matched as prefixes, so a reply that carries a monitor ID
                    // after them is still caught. A WAIT reply makes the loop read another line.
                    if (a_retData.StartsWith("ERR", StringComparison.Ordinal))
                        return (-2);
                    if (a_retData.StartsWith("WAIT", StringComparison.Ordinal))
                        continue;
                    break;
                }
            }
            // accept a response of OK or a valid response
            return (0);
        }

        /// <summary>
        /// This is the same table as the single-display class; Item3 is sent as three digits, so 10
        /// becomes "010".
        /// </summary>
        private Dictionary<MonitorVideoInput, Tuple<string, byte, byte>> loadInputs()
        {
            return new Dictionary<MonitorVideoInput, Tuple<string, byte, byte>>()
            {
                { MonitorVideoInput.HDMI01,      new Tuple<string, byte, byte>("BNSL", 1, 3) },
                { MonitorVideoInput.HDMI02,      new Tuple<string, byte, byte>("BNSL", 0, 6) },
                { MonitorVideoInput.VGA01,       new Tuple<string, byte, byte>(String.Empty, 0, 4) },
                { MonitorVideoInput.VGA02,       new Tuple<string, byte, byte>(String.Empty, 0, 8) },
                { MonitorVideoInput.Component01,  new Tuple<string, byte, byte>(String.Empty, 0, 2) },
                { MonitorVideoInput.Composite01,     new Tuple<string, byte, byte>("DVSL", 0, 1) },
                { MonitorVideoInput.Composite02,     new Tuple<string, byte, byte>("DVSL", 1, 7) },
                { MonitorVideoInput.DVI01,       new Tuple<string, byte, byte>("HDSL", 0, 10) },
                { MonitorVideoInput.DVI02,       new Tuple<string, byte, byte>("HDSL", 1, 9) },
            };
        }
    }
}

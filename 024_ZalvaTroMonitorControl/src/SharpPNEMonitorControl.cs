/*
 * Drives one display over a serial line. Each command is a four-letter code, a data field
 * right-aligned to four characters, and a carriage return, as in "POWR   1\r". The overridden
 * base-class hooks forward to the private command methods, and readStatus queries power, volume or
 * input in turn, one per call. Each command goes through sendCommand, which holds m_xmitLock for
 * the whole exchange, and then updates the shared state (m_connected, m_power, m_volPercent,
 * m_monitorInput) under m_dataLock, setting m_statusChanged on any change. Power has to be known
 * first, because the volume and input methods do nothing while m_power is false.
 */
using System;
using System.IO.Ports;
using System.Collections.Generic;
using System.Threading;
using System.ComponentModel;
using ContentManager.DataModel;

namespace ZalvaTro.MonitorControl
{
    public class SharpPNEMonitorControl : MonitorControl
    {
        enum parms
        {
            COMMANDINTERVAL = 250,
            CMDRSPWAIT = 10000
        };

        private string PXON;
        private string PXOFF;
        private string PXQUERY;
        private string PXCMDPOWER;
        private string PXCMDVOLUME;
        private string PXCMDSOURCE;


        /// <summary>
        /// Serializes each full write, read and pause on the port, so one command cannot read the
        /// reply meant for another.
        /// </summary>
        private Mutex m_xmitLock;
        /// <summary>
        /// Maps each supported input to (auxiliary command or empty, data for that command, source
        /// number sent with INPS). The source number is also used to turn an INPS query reply back
        /// into an input.
        /// </summary>
        private Dictionary<MonitorVideoInput, Tuple<string, byte, byte>> m_inputs;
        /// <summary>
        /// Picks the next query in readStatus: 0 is power, 1 is volume and 2 is input.
        /// </summary>
        private int m_readState;

        /// <summary>
        /// Initial queries run only when the port opened. Power is queried first because the volume
        /// and input reads return early while m_power is false. m_noStatus is cleared only after
        /// these reads.
        /// </summary>
        public SharpPNEMonitorControl(string a_portName, int a_setID, string a_logDir, Action a_callback)
            : base(a_portName, 9600, 8, Parity.None, StopBits.One, 3000, a_logDir, a_callback)
        {
            m_xmitLock = new Mutex();

            m_setID = a_setID;
            PXON = "1";
            PXOFF = "0";
            PXQUERY = "?";
            PXCMDPOWER = "POWR";
            PXCMDVOLUME = "VOLM";
            PXCMDSOURCE = "INPS";
            m_inputs = loadInputs();

            m_readState = 0;
            m_OSD = false;
            if (isOpen())
            {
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
        /// The value is cast to byte: 255 only queries, 0 turns the display off, and any other
        /// value turns it on.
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
        /// 255 only reads the volume; any other value is treated as a percentage and scaled in
        /// volumeCommand.
        /// </summary>
        protected override void monitorSetVolume(int a_val)
        {
            volumeCommand((byte)a_val);
        }

        protected override void monitorAutoSetup(int a_val)
        {
        }

        /// <summary>
        /// Successive calls run the power, volume, input and then power query again. The counter is
        /// incremented before the modulo, so it stays in 0..2. Volume and input are skipped while
        /// the display is off, but the rotation still advances.
        /// </summary>
        protected override void readStatus()
        {
            //read the power status of the monitor
            int rdState = m_readState++;
            switch (rdState)
            {
                case 0: powerCommand(255); break;
                case 1: if (m_power) volumeCommand(255); break;
                case 2: if (m_power) readInput(); break;
            }
            m_readState %= 3;
        }

        /// <summary>
        /// Pads so the data ends in column eight. For example, "POWR" and "1" give "POWR   1\r",
        /// and "VOLM" and "15" give "VOLM  15\r".
        /// </summary>
        private void sendCommand(string a_cmd, string a_data, out string a_retData, out bool a_connected)
        {
            a_connected = false;
            string cmd = a_cmd;
            for (int i = a_data.Length; i < 4; i++)
                cmd += " ";
            cmd += a_data;
            cmd += "\r";

            using (MutexLock tmpLock = new MutexLock(m_xmitLock))
            {
                // Drops any late reply left over from an earlier command before writing. The 250
                // ms sleep stays inside the lock so that the next command waits at least that
                // long. The return code of readLine is ignored; callers use a_connected and
                // a_retData, which holds "ERR" for an error reply.
                m_serialPort.DiscardInBuffer();
                m_serialPort.Write(cmd);
                readLine(out a_retData, out a_connected);
                Thread.Sleep(250);
            }
        }
        /// <summary>
        /// 255 queries the power state. Otherwise 0 sends PXOFF and any other value sends PXON.
        /// </summary>
        private void powerCommand(byte a_pwrParm)
        {
            string retdata;
            bool isConnected;
            string poweron = PXQUERY;

            if (a_pwrParm != 255)
            {
                m_EventLog.LogLine("Sending Monitor Power " + (a_pwrParm == 0 ? "OFF" : "ON") + "Command");
                poweron = (a_pwrParm == 0 ? PXOFF : PXON);
            }
            sendCommand(PXCMDPOWER, poweron, out retdata, out isConnected);
            // After a set, the state is queried again so that retdata holds the display's actual
            // state. If the set got no reply, the requery is skipped and the disconnect is
            // recorded below.
            if ((a_pwrParm != 255) && isConnected)      // if we sent a power on/off command, even requery
            {
                sendCommand(PXCMDPOWER, PXQUERY, out retdata, out isConnected);
            }
            using (MutexLock tmpLock = new MutexLock(m_dataLock))
            {
                if (isConnected != m_connected)
                {
                    m_EventLog.LogLine("Send Monitor Power Command caused Connection to Change to " + (isConnected ? "TRUE" : "FALSE"));
                    m_connected = isConnected;
                    m_statusChanged = true;
                }
                if (isConnected && retdata != "ERR")
                {
                    // When connected, readLine returned a non-empty trimmed string, so index 0
                    // exists. "ON" means the first character matches PXON; any other reply but
                    // ERR, which leaves the state as it was, counts as off.
                    char RetChar = retdata[0];
                    char OnChar = PXON[0];
                    bool onState = (RetChar == OnChar);
                    if (m_power != onState)
                    {
                        m_EventLog.LogLine("Monitor Power Changed to " + (onState ? "ON" : "OFF"));
                        m_power = onState;
                        m_statusChanged = true;
                    }
                }
            }
        }

        // set the meteor volume level in percent, 255 reads the current volume
        private void volumeCommand(byte a_vol)
        {
            string retdata;
            bool isConnected;
            string voltoset = PXQUERY;

            if (!m_power)
                return;
            if (a_vol != 255)
            {
                m_EventLog.LogLine("Sending Monitor Volumne Command to Stet Volume " + a_vol.ToString() + "%");
                // Scales the percentage by 31/100 with integer division. For example, 50 becomes
                // 1550/100 = 15, which is sent as "15".
                voltoset = ((a_vol * 31) / 100).ToString("D2");
            }
            sendCommand(PXCMDVOLUME, voltoset, out retdata, out isConnected);
            if ((a_vol != 255) && isConnected)      // if we sent a volume command, even requery
            {
                sendCommand(PXCMDVOLUME, PXQUERY, out retdata, out isConnected);
            }
            using (MutexLock tmpLock = new MutexLock(m_dataLock))
            {
                if (isConnected != m_connected)
                {
                    m_EventLog.LogLine("Send Monitor Power Command caused Connection to Change to " + (isConnected ? "TRUE" : "FALSE"));
                    m_connected = isConnected;
                    m_statusChanged = true;
                }
                if (isConnected)
                {
                    int volInt = 0;
                    // A reply that does not parse, such as "ERR", leaves m_volPercent unchanged. A
                    // reply of 15 gives 1500/31 = 48, so the value read back can differ from the
                    // one requested.
                    if (int.TryParse(retdata.Trim(), out volInt))
                    {
                        volInt = (volInt * 100) / 31;
                        if (m_volPercent != volInt)
                        {
                            m_EventLog.LogLine("Monitor Volume Changed to " + volInt.ToString("D2") + "%");
                            m_volPercent = volInt;
                            m_statusChanged = true;
                        }
                    }
                }
            }
        }


        // command a digital input
        private void inputCommand(MonitorVideoInput a_input)
        {
            string retdata;
            bool isConnected;

            // this monitor does not support setting inputs while in the off state
            if (!m_power)
                return;

            // look up the command to set the input
            Tuple<string, byte, byte> items;
            if (!m_inputs.TryGetValue(a_input, out items))
                return;

            m_EventLog.LogLine("Sending Monitor Input Command to set Input " + a_input.ToString());

            // send the auxillary command if one is needed
            if(!String.IsNullOrEmpty(items.Item1))
                sendCommand(items.Item1, items.Item2.ToString("D1"), out retdata, out isConnected);

            // send the input command
            sendCommand(PXCMDSOURCE, items.Item3.ToString("D1"), out retdata, out isConnected);

            // isConnected here reflects only the source command; the reply to the auxiliary
            // command is discarded. The result of readInput then becomes the connection state
            // stored below.
            if (isConnected)
            {
                // read back the current source;
                isConnected = readInput();
            }

            using (MutexLock tmpLock = new MutexLock(m_dataLock))
            {
                if (m_connected != isConnected)
                {
                    m_EventLog.LogLine("Send Monitor Input Command caused Connection to Change to " + (isConnected ? "TRUE" : "FALSE"));
                    m_connected = isConnected;
                    m_statusChanged = true;
                }
            }
        }

        /// <summary>
        /// Returns false only when the source query got no reply. Returns true without querying
        /// while the display is off, and true without changes on an "ERR" reply.
        /// </summary>
        private bool readInput()
        {
            if (!m_power)
                return true;

            string retdata;
            bool isConnected;
            sendCommand(PXCMDSOURCE, PXQUERY, out retdata, out isConnected);
            if (!isConnected)
                return false;
            if (retdata == "ERR")
                return true;
            byte src = 0;
            // If parsing fails, src stays 0. No table entry uses 0, so as with any unknown number
            // the input falls back to default(MonitorVideoInput).
            byte.TryParse(retdata, out src);
            MonitorVideoInput input = default(MonitorVideoInput);
            // Every Item3 in the table is distinct, so the first match is the only one.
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
                // isConnected is true at this point, so this branch only restores a connection
                // that was marked lost.
                if (m_connected != isConnected)
                {
                    m_EventLog.LogLine("Send Monitor Input Query Command caused Connection to Change to " + isConnected.ToString());
                    m_connected = isConnected;
                    m_statusChanged = true;
                }
                if (m_monitorInput != input)
                {
                    m_EventLog.LogLine("Monitor Input Changed to " + input.ToString());
                    m_monitorInput = input;
                    m_statusChanged = true;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns 0 with a non-empty reply, -1 with a_connected false when a line is empty or does
        /// not end in a carriage return, and -2 with a_retData "ERR" for an error reply.
        /// </summary>
        private int readLine(out string a_retData, out bool a_connected)
        {
            while (true)
            {
                a_connected = false;
                a_retData = m_serialPort.ReadLine(false);
                if (a_retData.Length == 0 || a_retData[a_retData.Length - 1] != '\r')
                    return (-1);
                // Line endings become spaces and are trimmed. A line that is blank after trimming
                // is skipped, and the loop reads another line.
                a_retData = a_retData.Replace("\r", " ");
                a_retData = a_retData.Replace("\n", " ");
                a_retData = a_retData.Trim();
                if (!String.IsNullOrEmpty(a_retData))
                {
                    a_connected = true;
                    if (a_retData == "ERR")
                        return (-2);
                    // A "WAIT" reply marks the display as busy, so reading continues until a real
                    // reply arrives.
                    if (a_retData == "WAIT")
                        continue;
                    break;
                }
            }
            // accept a response of OK or a valid response
            return (0);
        }

        /// <summary>
        /// Item1 is an auxiliary command sent before the source selection, Item2 is its data digit,
        /// and Item3 is the INPS source number. isInputAvailable accepts exactly these nine keys.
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

/*
 * Drives a monitor over a serial port with a binary frame protocol: STX, set id, message type, a
 * three-letter command, an optional parameter byte, then ETX. The base class calls the monitorSet
 * overrides for changes and readStatus for polling. Each operation holds m_xmitMutex while it
 * sends one frame, reads the reply and waits 500 ms. It then compares the reply with the shared
 * status fields under m_dataLock, sets m_statusChanged and writes a line to m_EventLog when
 * something differs. OSD and auto setup are accepted but send nothing.
 */
using ContentManager.DataModel;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;

namespace ZalvaTro.MonitorControl
{
    public class ChilinMonitorControl : ZalvaTro.MonitorControl.MonitorControl
    {
        /// <summary>
        /// CMDPOWER and CMDREADPOWER are the same three letters; the message type byte, not the
        /// command, tells a read from a write.
        /// </summary>
        static string CMDPOWER = "POW";
        static string CMDVOLUME = "VOL";
        static string CMDINPUT = "MIN";
        static string CMDREADPOWER = "POW";
        /// <summary>
        /// Sent as the second byte of every frame; the constructor overwrites this default.
        /// </summary>
        byte m_setId = 1;

        /// <summary>
        /// Polling position for readStatus, cycling 0, 1, 2.
        /// </summary>
        private int m_readState;
        /// <summary>
        /// Held across send, reply and the 500 ms pause so that frames from different threads never
        /// interleave on the port.
        /// </summary>
        private Mutex m_xmitMutex;

        Dictionary<MonitorVideoInput, byte> m_inputs;

        /// <summary>
        /// Along with the port name, the base receives 115200, 8 data bits, no parity, one stop bit
        /// and 1000.
        /// </summary>
        public ChilinMonitorControl(string a_portName, int a_setID, string a_logDir, Action a_callback )
            : base(a_portName, 115200, 8, System.IO.Ports.Parity.None, System.IO.Ports.StopBits.One, 1000, a_logDir, a_callback )
        {
            m_xmitMutex = new Mutex();
            m_readState = 0;

            // Each instance sends with the set id it was built with.
            m_setId = (byte)a_setID;
            m_inputs = loadInputs();

            // Power is read first because readVolume and readMonitorInput return at once unless
            // m_power is already true.
            if (isOpen())
            {
                readPower();
                readVolume();
                readMonitorInput();
                // m_noStatus is cleared here only when the port opened.
                m_noStatus = false;
            }
        }
        public override bool isInputAvailable(MonitorVideoInput a_input)
        {
            if (m_inputs.ContainsKey(a_input))
            {
                return true;
            }
            return false;
        }

        public override void closeMonitor()
        {
            ShutDown();
        }
        protected override void monitorSetPower(int a_val)
        {
            sendPowerCmd((byte)a_val);
        }
        protected override void monitorSetInput(int a_val)
        {
            sendMonitorInputCmd((MonitorVideoInput)a_val);
        }
        protected override void monitorSetOSD(int a_val)
        {
            return;
        }
        protected override void monitorSetVolume(int a_val)
        {
            sendVolumeCmd((byte)a_val);
        }

        protected override void monitorAutoSetup(int a_val)
        {
            return;
        }
        /// <summary>
        /// readCmd takes the old value. For example, state 2 yields readCmd 2 and wraps m_readState
        /// to 0, so successive calls poll power, volume, input, power and so on.
        /// </summary>
        protected override void readStatus()
        {
            int readCmd;

            using (new MutexLock(m_dataLock))
            {
                readCmd = m_readState++;
                m_readState = m_readState % 3;
            }

            switch (readCmd)
            {
                case 0:
                    readPower();
                    break;
                case 1:
                    readVolume();
                    break;
                case 2:
                default:
                    readMonitorInput();
                    break;
            }
            return;
        }
        private void sendPowerCmd(byte a_powerOn)
        {
            m_EventLog.LogLine("Sending Monitor Power " + ((a_powerOn != 0) ? "ON" : "OFF" ) + "Command" );
            ChilinRcvPkt returnPkt;

            bool localConnected;
            string logLine = string.Empty;

            using (new MutexLock(m_xmitMutex))
            {
                // A write frame carries ON or OFF as its parameter byte.
                sendCommand(CMDPOWER, (byte)parms.WRITETYPE, (a_powerOn != 0 ? (byte)parms.ON : (byte)parms.OFF));
                // The reply's result code is ignored here; only the connection flag and the packet
                // are used.
                readReply(out returnPkt, out localConnected);

                Thread.Sleep((int)parms.COMMANDINTERVAL);
            }

            using (new MutexLock(m_dataLock))
            {
                // If both connection and power change, logLine is overwritten and only the power
                // message is logged.
                if (m_connected != localConnected)
                {
                    logLine = "Sending Power Command caused Connect to change to " + (localConnected == true ? "TRUE" : "FALSE");
                    m_connected = localConnected;
                    m_statusChanged = true;
                }

                if (localConnected == true)
                {
                    // If the reply broke off after STX, localConnected is true but msgCmd is still
                    // null, so this error line is logged.
                    if (returnPkt.msgCmd != CMDPOWER)
                    {
                        logLine = "? - Error Sending Power Command";
                    }
                    else
                    {
                        // Any reply byte other than OFF counts as on.
                        bool pwr = returnPkt.msgRsp[0] != (byte)parms.OFF;

                        if (pwr != m_power)
                        {
                            m_power = pwr;
                            m_statusChanged = true;
                            logLine = "Power Set to " + ((pwr == true) ? "ON" : "OFF");
                        }
                    }
                }

                if (!string.IsNullOrEmpty(logLine))
                {
                    m_EventLog.LogLine(logLine);
                }

            }
        }

        private void sendVolumeCmd(byte a_vol)
        {
            using (new MutexLock(m_dataLock))
            {
                // Volume and input writes are skipped without logging while disconnected or
                // powered off.
                if (m_connected != true || m_power != true)
                {
                    return;
                }
            }

            // A byte formatted with ToString("N2") shows 50 as "50.00".
            m_EventLog.LogLine("Sending Monitor Volume Command to set volume to  " + a_vol.ToString("N2") + "%");

            ChilinRcvPkt returnPkt;

            using (new MutexLock(m_xmitMutex))
            {
                sendCommand(CMDVOLUME, (byte)parms.WRITETYPE, a_vol);
                // readReply returns 0 on a full frame and RETURNTYPE is 0, so this returns on any
                // read failure. In that case the pause is skipped and m_connected is left as it
                // was.
                if (readReply(out returnPkt, out bool localConnected) != (int)parms.RETURNTYPE || localConnected == false)
                {
                    return;
                }

                Thread.Sleep((int)parms.COMMANDINTERVAL);
            }

            string logLine = string.Empty;

            using (new MutexLock(m_dataLock))
            {
                if (returnPkt.msgCmd != CMDVOLUME)
                {
                    logLine = "? - Error Sending Volume Command";
                }
                else
                {
                    // Unlike readVolume, a reply of 255 is stored as is.
                    int vol = returnPkt.msgRsp[0];

                    if (vol != m_volPercent)
                    {
                        m_volPercent = vol;
                        m_statusChanged = true;
                        logLine = "Volume Level set to " + vol.ToString() + "%";
                    }
                }
            }

            if (!string.IsNullOrEmpty(logLine))
            {
                m_EventLog.LogLine(logLine);
            }

            return;
        }
        private void sendMonitorInputCmd(MonitorVideoInput a_input)
        {
            using (new MutexLock(m_dataLock))
            {
                if (m_connected != true || m_power != true)
                {
                    return;
                }
            }

            // Inputs missing from m_inputs are ignored silently.
            if (!m_inputs.TryGetValue( a_input, out byte dataByte ) )
            {
                return;
            }

            m_EventLog.LogLine("Sending Monitor Input Command to change input to  " + a_input.ToString());

            ChilinRcvPkt returnPkt;

            using (new MutexLock(m_xmitMutex))
            {
                sendCommand(CMDINPUT, (byte)parms.WRITETYPE, dataByte);
                if (readReply(out returnPkt, out bool localConnected) != (int)parms.RETURNTYPE || localConnected == false)
                {
                    return;
                }

                Thread.Sleep((int)parms.COMMANDINTERVAL);
            }

            string logLine = string.Empty;
            MonitorVideoInput enumInput = default(MonitorVideoInput);

            // Reverse lookup of the echoed code; an unknown code leaves enumInput at the enum
            // default. m_inputs is not modified after construction.
            foreach ( KeyValuePair<MonitorVideoInput, byte> item in m_inputs)
            {
                if (item.Value == returnPkt.msgRsp[0] )
                {
                    enumInput = item.Key;
                    break;
                }
            }

            using (new MutexLock(m_dataLock))
            {
                if (returnPkt.msgCmd != CMDINPUT)
                {
                    logLine = "? - Error Sending MonitorInput Command";
                }
                else
                {
                    if ( enumInput != m_monitorInput)
                    {
                        m_monitorInput = enumInput; ;
                        m_statusChanged = true;
                        logLine = "Monitor Input Set to " + ( enumInput.ToString() );
                    }
                }
            }

            if (!string.IsNullOrEmpty(logLine))
            {
                m_EventLog.LogLine(logLine);
            }

            return;
        }
        private void readPower()
        {
            readMonitorValue(CMDREADPOWER, out byte readValue, out bool localConnected ) ;
            // On a failed read, readValue stays 0 and localConnected is false. m_connected
            // therefore drops, the power block below is skipped and m_power is left unchanged.
            bool localPower = readValue != (byte)parms.RPOOFF;
            string logLine = string.Empty;

            using (new MutexLock(m_dataLock))
            {
                if (localConnected != m_connected)
                {
                    m_connected = localConnected;
                    m_statusChanged = true;
                    logLine = "Connection State Changed to " + (localConnected == true ? "Connected" : "Not Connected");
                }

                if (m_connected == true)
                {
                    if (m_power != localPower )
                    {
                        logLine = "Monitor Power has changed to " + ( localPower == true ? "ON" : "OFF");
                        m_power = localPower;
                        m_statusChanged = true;
                    }
                }
            }

            if (!string.IsNullOrEmpty(logLine))
            {
                m_EventLog.LogLine(logLine);
            }
        }
        private void readVolume()
        {
            // if the monitor is off, no reason to check volume
            using (new MutexLock(m_dataLock))
            {
                // Volume is only polled while the monitor is on.
                if (m_power != true)
                {
                    return;
                }
            }

            // On a failed read nothing changes, including m_connected; only readPower and
            // sendPowerCmd update the connection state.
            if (readMonitorValue(CMDVOLUME, out byte readValue, out bool localConnected ) )
            {
                // A reading of 255 is recorded as 0%.
                int volume = readValue == 255 ? 0 : readValue;
                string logLine = string.Empty;

                using (new MutexLock(m_dataLock))
                {
                    if (m_volPercent != volume)
                    {
                        logLine = "Monitor Volume has changed to " + volume.ToString("N2") + "%";
                        m_volPercent = volume;
                        m_statusChanged = true;
                    }
                }

                if (!string.IsNullOrEmpty(logLine))
                {
                    m_EventLog.LogLine(logLine);
                }
            }
            return;
        }
        private void readMonitorInput()
        {
            using (new MutexLock(m_dataLock))
            {
                if (m_power != true)
                {
                    return;
                }
            }

            if( readMonitorValue(CMDINPUT, out byte readValue, out bool localConnected ) )
            {
                // Codes not in m_inputs become the enum default.
                MonitorVideoInput localInput = default(MonitorVideoInput);

                foreach (KeyValuePair<MonitorVideoInput, byte> item in m_inputs )
                {
                    if (item.Value == readValue)
                    {
                        localInput = item.Key;
                        break;
                    }
                }

                string logLine = string.Empty;

                using (new MutexLock(m_dataLock))
                {
                    if (m_monitorInput != localInput)
                    {
                        logLine = "Monitor Input has changed to " + localInput.ToString();
                        m_monitorInput = localInput;
                        m_statusChanged = true;
                    }
                }


                if (!string.IsNullOrEmpty(logLine))
                {
                    m_EventLog.LogLine(logLine);
                }
            }
            return;
        }

        /// <summary>
        /// Returns true and the first response byte only when a complete frame arrived; otherwise
        /// a_retVal is 0 and a_connected is false.
        /// </summary>
        private bool readMonitorValue( string a_cmd, out byte a_retVal, out bool a_connected )
        {
            a_connected = false;
            a_retVal = 0;
            ChilinRcvPkt returnPkt;
            bool returnConnected;
            bool valueRead = false;
            int replyResult = -1;

            using (new MutexLock(m_xmitMutex))
            {
                // sendCommand drops the 0 parameter for read frames.
                sendCommand(a_cmd, (byte)parms.READTYPE, 0);
                replyResult = readReply(out returnPkt, out returnConnected);

                Thread.Sleep((int)parms.COMMANDINTERVAL);
            }

            if (replyResult == (int)parms.RETURNTYPE)
            {
                if ( returnConnected == true )
                {
                    a_connected = returnConnected;
                    a_retVal = returnPkt.msgRsp[0];
                    valueRead = true;
                }
            }
            return valueRead;
        }


        /// <summary>
        /// a_cmd must have at least three characters, and only the first three are sent. For
        /// example, power on for set 1 is 07 01 02 'P' 'O' 'W' 01 08, eight bytes; a read frame has
        /// no parameter and is seven bytes.
        /// </summary>
        private void sendCommand(string a_cmd, byte a_msgType, byte a_msgParm)
        {
            byte[] cmdBytes = new byte[8];
            int cmdLen = 0;

            cmdBytes[cmdLen++] = (byte)parms.STX;
            cmdBytes[cmdLen++] = m_setId;
            cmdBytes[cmdLen++] = a_msgType;
            cmdBytes[cmdLen++] = (byte)a_cmd[0];
            cmdBytes[cmdLen++] = (byte)a_cmd[1];
            cmdBytes[cmdLen++] = (byte)a_cmd[2];
            if(a_msgType == (byte)parms.WRITETYPE)
            {
                cmdBytes[cmdLen++] = a_msgParm;
            }
            cmdBytes[cmdLen++] = (byte)parms.ETX;

            using (new MutexLock(m_xmitMutex))
            {
                // Clearing pending input first keeps stale bytes from being parsed as this
                // command's reply.
                m_serialPort.DiscardInBuffer();
                m_serialPort.Write(cmdBytes, 0, cmdLen);
            }
        }

        /// <summary>
        /// Returns 0 when a frame from STX to ETX was read and parsed, and -1 otherwise.
        /// a_connected turns true as soon as STX is seen, even if the rest of the read later fails.
        /// </summary>
        private int readReply(out ChilinRcvPkt a_retPkt, out bool a_connected)
        {
            a_connected = false;

            a_retPkt = new ChilinRcvPkt();

            byte[] rcvBytes = new byte[64];
            int bytesRead = 0;

            // Bytes before STX are discarded one at a time.
            do
            {
                if (m_serialPort.Read(rcvBytes, 0, 1) != 1)
                {
                    return -1;      // connection lost or no response
                }
            } while (rcvBytes[0] != (byte)parms.STX);

            a_connected = true;

            // Seven more bytes make the shortest frame: eight bytes with one response byte.
            if (m_serialPort.Read(rcvBytes, 1, 7) != 7)
            {
                return -1;      // connection lost after stx
            }
            bytesRead = 8;

            // Longer frames are read one byte at a time until the last byte is ETX or the 64-byte
            // buffer is full.
            while (rcvBytes[bytesRead-1] != (byte)parms.ETX)
            {
                if (bytesRead >= rcvBytes.Length)
                {
                    return -1;
                }
                if (m_serialPort.Read(rcvBytes, bytesRead, 1) != 1)
                {
                    return -1;      // connection lost or no response
                }
                bytesRead++;
            }

            a_retPkt.msgCmd = string.Empty;
            // Everything except STX, id, type, the three command bytes and ETX is response data.
            // Reading 8 bytes gives one response byte; reading 10 gives three.
            a_retPkt.msgRsp = new byte[bytesRead - 7];

            int index = 0;

            a_retPkt.stx = rcvBytes[index++];
            a_retPkt.msgMonId = rcvBytes[index++];
            a_retPkt.msgType = rcvBytes[index++];
            for (int cmdIndex = 0; cmdIndex < 3; cmdIndex++)
            {
                a_retPkt.msgCmd += ((char)rcvBytes[index++]).ToString();
            }
            for (int outputIndex = 0; outputIndex < a_retPkt.msgRsp.Length; outputIndex++ )
            {
                a_retPkt.msgRsp[outputIndex] = rcvBytes[index++];
            }
            a_retPkt.etx = rcvBytes[index++];

            return 0;
        }

        /// <summary>
        /// Only these five inputs are available; isInputAvailable and sendMonitorInputCmd both
        /// depend on this table.
        /// </summary>
        private Dictionary<MonitorVideoInput, byte> loadInputs()
        {
            Dictionary<MonitorVideoInput, byte> temp = new Dictionary<MonitorVideoInput, byte>()
            {
                { MonitorVideoInput.Component01,    0x05 },
                { MonitorVideoInput.VGA01,     0x03 },
                { MonitorVideoInput.SVideo01,  0x00 },
                { MonitorVideoInput.HDMI01,    0x09 },
                { MonitorVideoInput.VGA02,  0x02 },
            };

            return temp;
        }

        /// <summary>
        /// The fields keep the wire order of a received frame.
        /// </summary>
        private struct ChilinRcvPkt
        {
            public byte stx;
            public byte msgMonId;
            public byte msgType;
            public string msgCmd;
            public byte[] msgRsp;
            public byte etx;
        }
        /// <summary>
        /// Combines the 500 ms pause with protocol byte values. ON/OFF are write parameters,
        /// RPOON/RPOOFF are power read results, and RETURNTYPE is also compared against readReply's
        /// 0 success code.
        /// </summary>
        private enum parms
        {
            COMMANDINTERVAL = 500,
            STX = 0x07,
            ETX = 0x08,
            ON = 0x01,
            OFF = 0x00,
            RPOON = 0x01,
            RPOOFF = 0x00,
            RETURNTYPE = 0x00,
            READTYPE = 0x01,
            WRITETYPE = 0x02
        };

    }
}

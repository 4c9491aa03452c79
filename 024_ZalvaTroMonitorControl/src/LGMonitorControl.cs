/*
 * Controls a monitor over a serial port with a text protocol. Each command is two letters, then
 * the set id and a data value as two-digit hex, then a carriage return; the monitor answers with a
 * fixed 10-byte reply. One method per feature both sets and reads, using 255 as the read value.
 * Each sends under m_sendLock, pauses 1000 ms, then updates the shared status fields under
 * m_dataLock, flags m_statusChanged and logs any change. readStatus polls power, volume, OSD and
 * input in turn, reading only power while the monitor is off.
 */
using ContentManager.DataModel;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Threading;

namespace ZalvaTro.MonitorControl
{
    public class LGMonitorControl : ZalvaTro.MonitorControl.MonitorControl
    {
        /// <summary>
        /// Polling position for readStatus, cycling 0 to 3.
        /// </summary>
        private int m_readState;
        /// <summary>
        /// Serializes each send, its reply and the 1000 ms pause that follows.
        /// </summary>
        private Mutex m_sendLock;
        /// <summary>
        /// Counts visits to the volume step while OSD is on, so that volume is read only every 20th
        /// time.
        /// </summary>
        private int m_volCheckCount;

        Dictionary<MonitorVideoInput, byte> m_inputs;

        /// <summary>
        /// Along with the port name, the base receives 9600, 8 data bits, no parity, one stop bit
        /// and 1000. m_setID is a base field.
        /// </summary>
        public LGMonitorControl(string a_portName, int a_setID, string a_logDir, Action a_callback)
            : base(a_portName, 9600, 8, System.IO.Ports.Parity.None, System.IO.Ports.StopBits.One, 1000, a_logDir, a_callback)
        {
            m_sendLock = new Mutex();

            m_readState = 0;
            m_volCheckCount = 0;

            m_setID = a_setID;
            m_inputs = loadInputs();

            if(m_serialPort.IsOpen == true)
            {
                // Power must be read first, because the volume, OSD and input commands return at
                // once while m_power is false.
                readPower();
                readVolume();
                readOnScreenDisplay();
                readMonitorInput();
                m_noStatus = false;
            }

            // The one-second pause and the m_noStatus clear happen whether or not the port opened.
            Thread.Sleep(1000);
            m_noStatus = false;
        }
        public override bool isInputAvailable(MonitorVideoInput a_input)
        {
            return m_inputs.ContainsKey(a_input);
        }

        public override void closeMonitor()
        {
            ShutDown();
        }

        protected override void monitorSetPower(int a_val)
        {
            powerCommand( (byte)( a_val != 0 ? 1 : 0 ) );
        }
        /// <summary>
        /// 255 asks for the current state instead of setting it; the other read methods work the
        /// same way.
        /// </summary>
        private void readPower()
        {
            powerCommand(255);
        }
        protected override void monitorSetInput(int a_val)
        {
            byte dataByte = 0;

            // Unlisted inputs are ignored before anything is logged or sent.
            if (!m_inputs.TryGetValue((MonitorVideoInput)a_val, out dataByte))
            {
                return;
            }

            m_EventLog.LogLine("Sending Monitor Set Input command Command - " + ((MonitorVideoInput)a_val).ToString());
            monitorInputCommand(dataByte);
        }
        private void readMonitorInput()
        {
            monitorInputCommand(255);
        }
        protected override void monitorSetOSD(int a_val)
        {
            onScreenDisplayCommand((byte)(a_val != 0 ? 1 : 0));
        }
        private void readOnScreenDisplay()
        {
            onScreenDisplayCommand(255);
        }
        protected override void monitorSetVolume(int a_val)
        {
            volumeCommand((byte)a_val);
        }
        private void readVolume()
        {
            volumeCommand(255);
        }

        protected override void monitorAutoSetup(int a_val)
        {
            autoConfigureCommand();
        }

        /// <summary>
        /// Not gated on power, so it can switch the monitor on and poll it while it is off.
        /// </summary>
        private void powerCommand(byte a_pwrParm)
        {
            byte retData = 0;
            bool localConnection = false;

            if (a_pwrParm != 255)
            {
                m_EventLog.LogLine("Sending Monitor Power Command - " + (a_pwrParm != 0 ? "ON" : "OFF"));
            }

            // For set id 1, power on sends "ka 01 01" plus CR, and a read sends "ka 01 FF".
            sendCommand('k', 'a', a_pwrParm, out retData, out localConnection);

            using (new MutexLock(m_dataLock))
            {
                if (m_connected != localConnection)
                {
                    m_EventLog.LogLine("Send Monitor Power Command caused Connection to Change to " + (localConnection == true ? "TRUE" : "FALSE"));
                    m_connected = localConnection;
                    m_statusChanged = true;
                }

                if(localConnection == true)
                {
                    // Any nonzero data byte counts as on.
                    bool pwr = retData != 0;

                    if(m_power != pwr)
                    {
                        m_EventLog.LogLine("Monitor Power Changed to " + (pwr == true ? "ON" : "OFF"));
                        m_power = pwr;
                        m_statusChanged = true;
                    }
                }
            }
        }

        private void volumeCommand(byte a_volParm)
        {
            byte retData = 0;
            bool localConnection = false;

            // Volume, OSD and input commands do nothing while the monitor is believed off, so
            // writes made then are dropped.
            using (new MutexLock(m_dataLock))
            {
                if (m_power == false)
                {
                    return;
                }
            }

            if (a_volParm != 255)
            {
                m_EventLog.LogLine("Sending Monitor Volume Command " + a_volParm.ToString() + "%");
            }

            sendCommand('k', 'f', a_volParm, out retData, out localConnection);

            using (new MutexLock(m_dataLock))
            {
                if (m_connected != localConnection)
                {
                    m_EventLog.LogLine("Send Monitor Volume Command caused Connection to Change to " + (localConnection == true ? "TRUE" : "FALSE"));
                    m_connected = localConnection;
                    m_statusChanged = true;
                }

                if (localConnection == true)
                {
                    // The reply byte is taken directly as a percentage.
                    int vol = retData;

                    if (m_volPercent != vol)
                    {
                        m_EventLog.LogLine("Monitor Volume Changed from " + m_volPercent.ToString() + "% to " + vol.ToString() + "%");
                        m_volPercent = vol;
                        m_statusChanged = true;
                    }
                }
            }

            return;
        }

        private void onScreenDisplayCommand(byte a_osdParm)
        {
            byte retData = 0;
            bool localConnection = false;

            using (new MutexLock(m_dataLock))
            {
                if (m_power == false)
                {
                    return;
                }
            }

            if (a_osdParm != 255)
            {
                m_EventLog.LogLine("Sending Monitor On Screen Display Command - " + (a_osdParm != 0 ? "ON" : "OFF"));
            }

            sendCommand('k', 'l', a_osdParm, out retData, out localConnection);

            using (new MutexLock(m_dataLock))
            {
                if (m_connected != localConnection)
                {
                    m_EventLog.LogLine("Send Monitor On Screen Display Command caused Connection to Change to " + (localConnection == true ? "TRUE" : "FALSE"));
                    m_connected = localConnection;
                    m_statusChanged = true;
                }

                if (localConnection == true)
                {
                    bool osd = retData != 0;

                    if (m_OSD != osd)
                    {
                        m_EventLog.LogLine("Monitor On Screen Display Changed to " + (osd == true ? "ON" : "OFF"));
                        m_OSD = osd;
                        m_statusChanged = true;
                    }
                }
            }

            return;
        }

        private void monitorInputCommand(byte a_inputParm)
        {
            byte retData = 0;
            bool localConnection = false;

            using (new MutexLock(m_dataLock))
            {
                if (m_power == false)
                {
                    return;
                }
            }

            sendCommand('x', 'b', a_inputParm, out retData, out localConnection);
 
            using (new MutexLock(m_dataLock))
            {
                if (m_connected != localConnection)
                {
                    m_EventLog.LogLine("Send Monitor Set Input Command caused Connection to Change to " + (localConnection == true ? "TRUE" : "FALSE"));
                    m_connected = localConnection;
                    m_statusChanged = true;
                }

                if (localConnection == true)
                {
                    // Reply codes not in m_inputs become the enum default.
                    MonitorVideoInput enumInput = default(MonitorVideoInput);

                    foreach (KeyValuePair<MonitorVideoInput, byte> item in m_inputs)
                    {
                        if (item.Value == retData)
                        {
                            enumInput = item.Key;
                            break;
                        }
                    }
                    if (m_monitorInput != enumInput)
                    {
                        m_EventLog.LogLine("Monitor Input Changed to " + enumInput.ToString());
                        m_monitorInput = enumInput;
                        m_statusChanged = true;
                    }
                }
            }
            return;

        }

        private void autoConfigureCommand()
        {
            byte retData = 0;
            bool localConnection = false;

            // Sends 1 as its data byte; the reply only updates the connection state.
            sendCommand('j', 'u', 1, out retData, out localConnection);

            using (new MutexLock(m_dataLock))
            {
                if (m_connected != localConnection)
                {
                    m_EventLog.LogLine("Send Monitor Auto Configure Command caused Connection to Change to " + (localConnection == true ? "TRUE" : "FALSE"));
                    m_connected = localConnection;
                    m_statusChanged = true;
                }
            }
        }

        protected override void readStatus()
        {
            int readCmd;
            bool localOSD = false;
            bool localPower = false;

            using (new MutexLock(m_dataLock))
            {
                readCmd = m_readState++;

                // Power and OSD are copied under the lock so the switch below works on one
                // snapshot without holding the lock during serial traffic.
                localOSD = m_OSD;
                localPower = m_power;

                // m_readState runs 0, 1, 2, 3 and resets once it reaches 4, so readCmd covers all
                // four cases.
                if (m_readState > 3)
                {
                    m_readState = 0;
                }
            }

            switch (readCmd)
            {
                case 0:
                    readPower();
                    break;
                case 1:
                    if (localOSD == true & localPower == true)
                    {
                        // With OSD and power on, count 0 reads volume and becomes 1, counts 1 to
                        // 19 skip, and 20 wraps to 0 and reads again. While both stay on, that is
                        // one volume read per 80 readStatus calls.
                        m_volCheckCount %= 20;
                        if (m_volCheckCount++ == 0)
                        {
                            // OSD is turned off around the volume read and back on two seconds
                            // later; each switch is an extra command with its own one-second
                            // pause.
                            monitorSetOSD(0);
                            readVolume();
                            Thread.Sleep(2000);
                            monitorSetOSD(1);
                        }
                    }
                    else
                    {
                        if (localPower == true)
                        {
                            readVolume();
                        }
                    }
                    break;
                case 2:
                    if (localPower == true)
                    {
                        readOnScreenDisplay();
                    }
                    break;
                case 3:
                default:
                    if (localPower == true)
                    {
                        readMonitorInput();
                    }
                    break;
            }
            return;
        }

        /// <summary>
        /// Returns 0 when a good reply was parsed, and -1 on a failed write, a short read or a
        /// non-OK status. a_connected is true only in the 0 case.
        /// </summary>
        private int sendCommand(char a_cmd1, char a_cmd2, byte a_data, out byte a_retData, out bool a_connected)
        {
            byte lsetId;
            int returnValue = 0;

            byte returnedSetId = 0;
            char returnedCmd2 = ' ';
            bool returnedValue = false;

            string hexData = a_data.ToString("X2");

            a_retData = 0;
            a_connected = false;

            using (new MutexLock(m_dataLock))
            {
                lsetId = (byte)m_setID;
            }

            string sndString = a_cmd1.ToString();

            sndString += a_cmd2.ToString();
            sndString += " " + lsetId.ToString("X2");
            sndString += " " + hexData;
            sndString += "\r";

            using (new MutexLock(m_sendLock))
            {
                // Discarding pending input keeps an old reply from being read as this one.
                m_serialPort.DiscardInBuffer();
                if (m_serialPort.Write(sndString) == false)
                {
                    return -1;
                }

                returnValue = readResponse( out returnedSetId, out returnedCmd2, out returnedValue, out a_retData ) ;
                if(returnValue == 0 && returnedValue == true )
                {
                    a_connected = true;
                }
                // The pause stays inside the lock, so the next command cannot start for a second.
                Thread.Sleep((int)parms.COMMANDINTERVAL);
            }

            return returnValue;
        }

        private int readResponse(out byte a_setId, out char a_cmd2, out bool a_good, out byte a_data )
        {
            a_setId = 0;
            a_cmd2 = ' ';
            a_good = false;
            a_data = 0;
            byte[] cmdBuffer = new byte[10];

            // The reply must be exactly 10 bytes; a short read counts as failure, with all outputs
            // left at their defaults.
            if ( m_serialPort.Read(cmdBuffer, 0, 10) != 10 )
            {
                return -1;
            }

            string rtn = Utilities.getStringFromByteArray(cmdBuffer);

            // Characters 5 and 6 must read "OK". The set id, command letter and data are still
            // parsed when they don't.
            if (rtn[(int)pktOffsets.rcvStatus] == 'O' && rtn[(int)pktOffsets.rcvStatus + 1] == 'K')
            {
                a_good = true;
            }

            // For each two-character hex field, the first character's value from hexValue is
            // shifted left 4 and the second's is added. For "3C" that gives 0x30 + 0x0C = 0x3C,
            // which is 60.
            a_setId = (byte)Utilities.hexValue(rtn[(int)pktOffsets.rcvSetId]);

            a_setId = (byte)(a_setId << 4);
            a_setId += (byte)Utilities.hexValue(rtn[(int)pktOffsets.rcvSetId + 1]);

            a_cmd2 = rtn[(int)pktOffsets.rcvCmd2];
            a_data = (byte)Utilities.hexValue(rtn[(int)pktOffsets.rcvData]);
            a_data = (byte)(a_data << 4);
            a_data += (byte)Utilities.hexValue(rtn[(int)pktOffsets.rcvData + 1]);

            if (a_good == false)
            {
                return -1;
            }

            return 0;
        }

        /// <summary>
        /// VGA01 and VGA03 share code 0x20, so a reported 0x20 maps to whichever of them the
        /// dictionary enumerates first.
        /// </summary>
        private Dictionary<MonitorVideoInput, byte> loadInputs()
        {
            Dictionary<MonitorVideoInput, byte> temp = new Dictionary<MonitorVideoInput, byte>()
            {
                { MonitorVideoInput.Component01,    0x40 },
                { MonitorVideoInput.Component02,    0x41 },
                { MonitorVideoInput.Component03,    0x42 },
                { MonitorVideoInput.VGA01,     0x20 },
                { MonitorVideoInput.VGA02,     0x21 },
                { MonitorVideoInput.VGA03,  0x20 },
                { MonitorVideoInput.SVideo01,  0x60 },
                { MonitorVideoInput.HDMI01,    0x90 },
                { MonitorVideoInput.HDMI02,    0x91 },
                { MonitorVideoInput.HDMI03,    0x92 },
                { MonitorVideoInput.HDMI04,    0x93 },
                { MonitorVideoInput.DVI01,     0x10 },
                { MonitorVideoInput.DVI02,     0x11 },
                { MonitorVideoInput.DisplayPort01,       0x00 },
                { MonitorVideoInput.HDMI05,      0x01 },
            };

            return temp;
        }

        /// <summary>
        /// Character positions in the reply: command letter, space, two set-id digits, space, two
        /// status characters, then two data digits.
        /// </summary>
        private enum pktOffsets
        {
            rcvCmd2 = 0,
            rcvSpace1 = 1,
            rcvSetId = 2,
            rcvSpace2 = 4,
            rcvStatus = 5,
            rcvData = 7,
        };
        /// <summary>
        /// COMMANDINTERVAL is the pause in milliseconds after each command.
        /// </summary>
        private enum parms {
            COMMANDINTERVAL = 1000,
            VOLUMEINTERVAL = 0x000ea60,
        };
    }
}

/////////////////////////////////////////////////////////////////////////////////////
//
//   MonitorControl
//
//    Contains code to control monitors using RS-232
//
//////////////////////////////////////////////////////////////////////////////////////


using ContentManager.DataModel;
using ZalvaTro.Base;
using System;
using System.IO.Ports;
using System.Threading;


namespace ZalvaTro.MonitorControl
{
  /// <summary>
  /// Drives a monitor over the serial port inherited from MonitorControl. Each operation frames an
  /// ASCII-hex command with sendCommand and waits for the answer with readReply. It then copies the
  /// decoded value into the shared status fields under m_dataLock and sets m_statusChanged when
  /// anything differs. Lock order is always m_sendLock outside and m_dataLock inside. The power
  /// pre-checks take and release m_dataLock before asking for m_sendLock, so no path here waits for
  /// m_sendLock while holding m_dataLock.
  /// </summary>
  public class NECMonitorControl : MonitorControl
  {

      /// <summary>
      /// Mixes a timing value with framing bytes. The byte members are cast to byte or int where
      /// they are written into a frame, and COMMANDINTERVAL is only passed to Thread.Sleep.
      /// </summary>
      private enum parms : int 
      {
          /// <summary>
          /// Each exchange that gets a reply sleeps this long while still holding m_sendLock, so
          /// the next command from any thread starts at least 650 ms after that reply. Exchanges
          /// that fail to write or read return at once, without the pause.
          /// </summary>
          COMMANDINTERVAL = 650,     // milliseconds between commands
          NECSOH  = 0x01, // Start of Header
          NECSTX  = 0x02,   // Start of Transmission
          NECETX  = 0x03,   // End of Transmission
          NECCR   = 0x0d  // Carraige return
      };

      /// <summary>
      /// Slot of the next status read done by readStatus, cycling 0 to 4. It is read and advanced
      /// only under m_dataLock.
      /// </summary>
      private int m_readState;
      /// <summary>
      /// Held across one whole write, reply and pause. This keeps replies from concurrent callers
      /// from interleaving, so each readReply consumes the answer to its own command.
      /// </summary>
      private Mutex m_sendLock;

      //========================================================================
      //
      //  Name:  NECMonitorControl
      //
      //  Parms: 
      //            string a_portName   : Name of Comm Port
      //            int a_setId ;       : Set ID
      //            string a_logDir     : Directory where event and error logs are stored
      //
      //  Returns: 
      //
      //  Description:  Constructor for class.  Fills in member variables and reads
      //                the initial monitor status
      //
      //
      //
      // 
      //========================================================================
      public NECMonitorControl(string a_portName, int a_setID, string a_logDir, Action a_callback) :base(a_portName, 9600, 8, Parity.None, StopBits.One, 2000, a_logDir, a_callback)
      {
 
          m_readState = 0;
          m_sendLock = new Mutex();

          // Initial status is read only when the base constructor left the port open. readPower
          // must run first because the other three reads return early while m_power is false, so a
          // monitor found off gets no volume, OSD or input read here.
          if (m_serialPort.IsOpen)
          {
              readPower();
              readVolume();
              readOnScreenDisplay();
              readMonitorInput();

              // Cleared after these reads whether or not they succeeded; a failed read shows up
              // through m_connected instead.
              m_noStatus = false;
          }

      }

      //========================================================================
      //
      //  Name:  closeMonitor
      //
      //  Parms: 
      //
      //  Returns: 
      //
      //  Description:  Stops threads and waits for them
      //
      //
      // 
      //========================================================================

      public override void closeMonitor()
      {
          ShutDown();
      }

      //========================================================================
      //
      //  Name:  isInputAvailable
      //
      //        Checks to see if input is supported on this monitor
      //
      //  Parms: 
      //
      //      MonitorVideoInput a_monitorInput
      //
      //  Returns: 
      //           Returns true if input is available on monitor
      //
      //  Description: 
      //
      //========================================================================
      public override bool isInputAvailable(ContentManager.DataModel.MonitorVideoInput a_monitorInput)
      {

          int iInput;
          // 0 is what mapFromMonitorInput returns for an unlisted input, so any enum value outside
          // its switch is reported as unavailable.
          iInput = mapFromMonitorInput(a_monitorInput);

          return (iInput != 0);

      }


      protected override void monitorSetPower(int a_powerOn)
      {
          string sMsg;
          byte msgType;

          // Power set body is a fixed prefix plus a four-character value: on gives "C203D60001"
          // and off gives "C203D60004". Unlike the other setters, this command is not gated on
          // m_power, so it can be sent while the monitor is believed off.
          sMsg = "C203D6";

          if (a_powerOn != 0)
              sMsg += "0001";
          else
              sMsg += "0004";

          msgType = 0;

          // Checked before taking m_sendLock so a closed port returns without waiting; sendCommand
          // checks IsOpen again.
          if (!m_serialPort.IsOpen)
              return;

          using (new MutexLock(m_sendLock))
          {
              // On a write failure the link is marked lost. Only the first failure after a
              // connected period is logged and flags a status change; repeated failures stay
              // silent until a good reply restores m_connected.
              if (!sendCommand('A', sMsg))
              {
                  using (new MutexLock(m_dataLock))
                  {
                      if (m_connected)
                      {
                          m_EventLog.LogLine("? Error Writing to Monitor from Power Command");
                          m_connected = false;
                          m_statusChanged = true;
                      }
                  }
                  return;
              }

              byte[] reply;

              // readReply returns false on a short read or a checksum mismatch. Both are handled
              // the same way as a write failure.
              if (!readReply(out msgType, out reply))
              {
                  using (new MutexLock(m_dataLock))
                  {
                      if (m_connected)
                      {
                          m_EventLog.LogLine("? Error Reading From to Monitor from Power Command");
                          m_connected = false;
                          m_statusChanged = true;
                      }
                  }
                  return;
              }


              // Bytes 2 and 3 of the power reply body must both be '0' (0x30). Any other reply
              // leaves m_power and m_connected untouched but still takes the pause below.
              if ((reply[2] == 0x30) && (reply[3] == 0x30))
              {
                  // Only byte 11 is examined: '4', the same digit sent in "0004" for off, gives
                  // off, and any other character gives on.
                  bool power = (reply[11] == '4') ? false : true;

                  using (new MutexLock(m_dataLock))
                  {
                      if (m_power != power)
                      {
                          m_EventLog.LogLine("Power State Changed to " + (power?"ON":"OFF") );
                          m_power = power;
                          m_statusChanged = true;
                      }

                      // A well-formed reply shows the link works, so it restores m_connected after
                      // an earlier failure and flags the change once.
                      if (!m_connected)
                      {
                          m_EventLog.LogLine("Power Command Changed Connected State to TRUE");
                          m_connected = true;
                          m_statusChanged = true;
                      }

                  }

              }

              Thread.Sleep((int)parms.COMMANDINTERVAL);
          }

      }


      protected override void monitorSetVolume(int a_volPercent)
      {
          string sMsg;
          byte msgType;

          // The volume is appended as four uppercase hex digits. For example, 50 becomes "0032",
          // giving the body "00620032".
          sMsg = "0062";

          sMsg += a_volPercent.ToString("X4");

          msgType = 0;

          if (!m_serialPort.IsOpen)
            return;

          // Volume, OSD, input, auto-setup and most status reads are skipped entirely while the
          // cached power state is off. m_dataLock is released before m_sendLock is taken, which
          // keeps the lock order.
          using (new MutexLock(m_dataLock))
          {
              if (!m_power)
                return;
          }

          using (new MutexLock(m_sendLock))
          {
              if (!sendCommand('E', sMsg))
              {
                  using (new MutexLock(m_dataLock))
                  {
                      if (m_connected)
                      {
                          m_EventLog.LogLine("? Error Writing to Monitor from Set Volume Command");
                          m_connected = false;
                          m_statusChanged = true;
                      }
                  }
                  return;
              }

              byte[] reply;

              if (!readReply(out msgType, out reply))
              {
                  using (new MutexLock(m_dataLock))
                  {
                      if (m_connected)
                      {
                          m_EventLog.LogLine("? Error Reading From to Monitor from Set Volume Command");
                          m_connected = false;
                          m_statusChanged = true;
                      }
                  }
                  return;
              }

              // For these replies the result code sits in bytes 0 and 1 of the body, not bytes 2
              // and 3 as in the power replies.
              if ((reply[0] == 0x30) && (reply[1] == 0x30))
              {
                  // Only the two characters at bytes 14 and 15 are used, combined as high*16 +
                  // low. For example, if hexValue gives 3 and 2, the stored volume is 3*16+2 = 50,
                  // which matches what was sent.
                  int vol = Utilities.hexValue((char)reply[14]) * 16;
                  vol += Utilities.hexValue((char)reply[15]);

                  using (new MutexLock(m_dataLock))
                  {
                      if (m_volPercent != vol)
                      {
                          m_EventLog.LogLine("Volume Changed from " + m_volPercent.ToString() + " to " + vol.ToString());
                          m_volPercent = vol;

                          m_statusChanged = true;
                      }

                      if (!m_connected)
                      {
                          m_EventLog.LogLine("Set Volume Command Changed Connected State to TRUE");
                          m_connected = true;
                          m_statusChanged = true;
                      }

                  }

              }

              Thread.Sleep((int)parms.COMMANDINTERVAL);
          }
      }

      protected override void monitorSetOSD(int a_OSD)
      {
          string sMsg;
          byte msgType;

          // OSD body: on sends "023D0003" and off sends "023D0000".
          sMsg = "023D";

          if(a_OSD != 0)
              sMsg += "0003";
          else
              sMsg += "0000";

          msgType = 0;

          if (!m_serialPort.IsOpen)
            return;

          using (new MutexLock(m_dataLock))
          {
              if (!m_power)
                return;
          }

          using (new MutexLock(m_sendLock))
          {

              if (!sendCommand('E', sMsg))
              {
                  using (new MutexLock(m_dataLock))
                  {
                      if (m_connected)
                      {
                          m_EventLog.LogLine("? Error Writing to Monitor from Set OSD Command");
                          m_connected = false;
                          m_statusChanged = true;
                      }
                  }
                  return;
              }

              byte[] reply;

              if (!readReply(out msgType, out reply))
              {
                  using (new MutexLock(m_dataLock))
                  {
                      if (m_connected)
                      {
                          m_EventLog.LogLine("? Error Reading From to Monitor from Set OSDe Command");
                          m_connected = false;
                          m_statusChanged = true;
                      }
                  }
                  return;
              }

              if ((reply[0] == 0x30) && (reply[1] == 0x30))
              {
                  // Any nonzero decoded value counts as on, so m_OSD stays a boolean even though
                  // the value sent for on is 3.
                  int osd = Utilities.hexValue((char)reply[14]) * 16 + Utilities.hexValue((char)reply[15]);

                  using (new MutexLock(m_dataLock))
                  {

                      if (m_OSD != (osd != 0))
                      {
                          m_EventLog.LogLine("OSD Changed  to " + ((osd != 0)?"ON":"OFF"));
                          m_OSD = (osd != 0);

                          m_statusChanged = true;
                      }

                      if (!m_connected)
                      {
                          m_EventLog.LogLine("Set OSD Command Changed Connected State to TRUE");
                          m_connected = true;
                          m_statusChanged = true;
                      }

                  }

              }

              Thread.Sleep((int)parms.COMMANDINTERVAL);
          }
      }
      protected override void monitorSetInput(int a_input)
      {
          // The int is cast back to MonitorVideoInput. Inputs with no monitor code map to 0 and
          // are dropped here, before the port or any lock is touched.
          int val = mapFromMonitorInput((MonitorVideoInput)a_input);

          if (val == 0)
              return;

          string sMsg;
          byte msgType;

          sMsg = "0060";

          // For example, HDMI01 maps to 3, giving the body "00600003".
          sMsg += val.ToString("X4");

          msgType = 0;

          if (!m_serialPort.IsOpen)
            return;

          using (new MutexLock(m_dataLock))
          {
              if (!m_power)
                return;
          }

          using (new MutexLock(m_sendLock))
          {

              if (!sendCommand('E', sMsg))
              {
                  using (new MutexLock(m_dataLock))
                  {
                      if (m_connected)
                      {
                          m_EventLog.LogLine("? Error Writing to Monitor from Set Input Command");
                          m_connected = false;
                          m_statusChanged = true;
                      }
                  }
                  return;
              }

              byte[] reply;

              if (!readReply(out msgType, out reply))
              {
                  using (new MutexLock(m_dataLock))
                  {
                      if (m_connected)
                      {
                          m_EventLog.LogLine("? Error Reading From to Monitor from Set Input Command");
                          m_connected = false;
                          m_statusChanged = true;
                      }
                  }
                  return;
              }

              if ((reply[0] == 0x30) && (reply[1] == 0x30))
              {
                  int vol = Utilities.hexValue((char)reply[14]) * 16;
                  vol += Utilities.hexValue((char)reply[15]);

                  // The input reported back is what gets cached, not the one requested. Codes
                  // missing from mapToMonitorInput become MonitorVideoInput.Unknown.
                  MonitorVideoInput monitorInput = this.mapToMonitorInput(vol);

                  using (new MutexLock(m_dataLock))
                  {
                      if(m_monitorInput != monitorInput)
                      {
                          m_EventLog.LogLine("Monitor Input Changed  to " + monitorInput.ToString());
                          m_monitorInput = monitorInput;

                          m_statusChanged = true;
                      }

                      if (!m_connected)
                      {
                          m_EventLog.LogLine("Set Monitor Input Command Changed Connected State to TRUE");
                          m_connected = true;
                          m_statusChanged = true;
                      }

                  }

              }

              Thread.Sleep((int)parms.COMMANDINTERVAL);
          }
      }
      protected override void monitorAutoSetup(int a_val)
      {
          string sMsg;
          byte msgType;

          // a_val is not consulted; the body is always "001E0001".
          sMsg = "001E";

          sMsg += "0001";

          msgType = 0;

          if (!m_serialPort.IsOpen)
              return;

          using (new MutexLock(m_dataLock))
          {
              if (!m_power)
                  return;
          }

          using (new MutexLock(m_sendLock))
          {

              if (!sendCommand('E', sMsg))
              {
                  using (new MutexLock(m_dataLock))
                  {
                      if (m_connected)
                      {
                          m_EventLog.LogLine("? Error Writing to Monitor from Auto Setup Command");
                          m_connected = false;
                          m_statusChanged = true;
                      }
                  }
                  return;
              }

              byte[] reply;

              if (!readReply(out msgType, out reply))
              {
                  using (new MutexLock(m_dataLock))
                  {
                      if (m_connected)
                      {
                          m_EventLog.LogLine("? Error Reading From to Monitor from Auto Setup Command");
                          m_connected = false;
                          m_statusChanged = true;
                      }
                  }
                  return;
              }

              // A good reply updates only the connection state, since there is no cached
              // auto-setup value.
              if ((reply[0] == 0x30) && (reply[1] == 0x30))
              {
                  using (new MutexLock(m_dataLock))
                  {
                      if (!m_connected)
                      {
                          m_EventLog.LogLine("Set OSD Command Changed Connected State to TRUE");
                          m_connected = true;
                          m_statusChanged = true;
                      }
                  }

              }

              Thread.Sleep((int)parms.COMMANDINTERVAL);
          }
      }

      protected override void readStatus()
      {
          int state;

          using (new MutexLock(m_dataLock))
          {
              // Post-increment returns the current slot and then advances. After slot 4 the
              // counter reaches 5 and is reset to 0, so five consecutive calls do the power,
              // volume, OSD, input and serial-number reads once each.
              state = m_readState++;
              if (m_readState > 4)
                  m_readState = 0;

          }


          // Only one query runs per call, so each call costs at most one exchange plus the 650 ms
          // pause. While power is off, slots 1 to 4 return without sending anything.
          switch (state)
          {
              default:
                  break;

              case 0:
                  readPower();
                  break;

              case 1:
                  readVolume();
                  break;

              case 2:
                  readOnScreenDisplay();
                  break;

              case 3:
                  readMonitorInput();
                  break;

              case 4:
                  readSerialNumber();
                  break;



          }

      }

      private void readPower()
      {
          string sMsg;
          byte msgType;

          // The power query uses type 'A' like the power set. The volume, OSD and input queries
          // use 'C', and their setters use 'E'.
          sMsg = "01D6";

          msgType = 0;

          // Not gated on m_power, so power is the only value polled while the monitor is off.
          // Besides monitorSetPower, this is how m_power becomes true again and the other reads
          // resume.
          if (!m_serialPort.IsOpen)
            return;


          using (new MutexLock(m_sendLock))
          {

              if (!sendCommand('A', sMsg))
              {
                  using (new MutexLock(m_dataLock))
                  {
                      if (m_connected)
                      {
                          m_EventLog.LogLine("? Error Writing to Monitor from Read Power");
                          m_connected = false;
                          m_statusChanged = true;
                      }
                  }
                  return;
              }

              byte[] reply;

              if (!readReply(out msgType, out reply))
              {
                  using (new MutexLock(m_dataLock))
                  {
                      if (m_connected)
                      {
                          m_EventLog.LogLine("? Error Reading From to Monitor from Read Power");
                          m_connected = false;
                          m_statusChanged = true;
                      }
                  }
                  return;
              }


              // Uses the same result check as monitorSetPower (bytes 2 and 3), but the state
              // character is taken from byte 15 rather than 11. Again '4' means off and anything
              // else means on.
              if ((reply[2] == 0x30) && (reply[3] == 0x30))
              {
                  bool power = (reply[15] == '4') ? false : true;

                  using (new MutexLock(m_dataLock))
                  {
                      if (m_power != power)
                      {
                          m_EventLog.LogLine("Power State Changed to " + (power ? "ON" : "OFF"));
                          m_power = power;
                          m_statusChanged = true;
                      }

                      if (!m_connected)
                      {
                          m_EventLog.LogLine("Read Power Changed Connected State to TRUE");
                          m_connected = true;
                          m_statusChanged = true;
                      }

                  }

              }

              Thread.Sleep((int)parms.COMMANDINTERVAL);
          }

      }

      private void readVolume()
      {

          string sMsg;
          byte msgType;

          // Same "0062" code as monitorSetVolume but with no value appended. The reply is parsed
          // exactly as in the setter.
          sMsg = "0062";

          msgType = 0;

          if (!m_serialPort.IsOpen)
            return;

          using (new MutexLock(m_dataLock))
          {
              if (!m_power)
                return;
          }

          using (new MutexLock(m_sendLock))
          {
              if (!sendCommand('C', sMsg))
              {
                  using (new MutexLock(m_dataLock))
                  {
                      if (m_connected)
                      {
                          m_EventLog.LogLine("? Error Writing to Monitor from Read Volume");
                          m_connected = false;
                          m_statusChanged = true;
                      }
                  }
                  return;
              }

              byte[] reply;

              if (!readReply(out msgType, out reply))
              {
                  using (new MutexLock(m_dataLock))
                  {
                      if (m_connected)
                      {
                          m_EventLog.LogLine("? Error Reading From to Monitor from Read Volume");
                          m_connected = false;
                          m_statusChanged = true;
                      }
                  }
                  return;
              }

              if ((reply[0] == 0x30) && (reply[1] == 0x30))
              {
                  // Decoded from bytes 14 and 15 as high*16 + low, so the cached volume ranges
                  // over 0 to 255.
                  int vol = Utilities.hexValue((char)reply[14]) * 16;
                  vol += Utilities.hexValue((char)reply[15]);

                  using (new MutexLock(m_dataLock))
                  {
                      if (m_volPercent != vol)
                      {
                          m_EventLog.LogLine("Volume Changed from " + m_volPercent.ToString() + " to " + vol.ToString());
                          m_volPercent = vol;

                          m_statusChanged = true;
                      }

                      if (!m_connected)
                      {
                          m_EventLog.LogLine("Read Volume Changed Connected State to TRUE");
                          m_connected = true;
                          m_statusChanged = true;
                      }

                  }

              }

              Thread.Sleep((int)parms.COMMANDINTERVAL);
          }
      }

      private void readSerialNumber()
      {

          string sMsg;
          byte msgType;

          // The serial-number query is sent with type 'A' and is only polled from readStatus slot
          // 4, never from the constructor.
          sMsg = "C216";

          msgType = 0;

          if (!m_serialPort.IsOpen)
              return;

          using (new MutexLock(m_dataLock))
          {
              if (!m_power)
                  return;
          }

          using (new MutexLock(m_sendLock))
          {
              if (!sendCommand('A', sMsg))
              {
                  using (new MutexLock(m_dataLock))
                  {
                      if (m_connected)
                      {
                          m_EventLog.LogLine("? Error Writing to Monitor from Read Serial Number");
                          m_connected = false;
                          m_statusChanged = true;
                      }
                  }
                  return;
              }

              byte[] reply;

              if (!readReply(out msgType, out reply))
              {
                  using (new MutexLock(m_dataLock))
                  {
                      if (m_connected)
                      {
                          m_EventLog.LogLine("? Error Reading From to Monitor from Read Serial Number");
                          m_connected = false;
                          m_statusChanged = true;
                      }
                  }
                  return;
              }

              // This reply is accepted only when it starts with "C3", not with the "00" result
              // code the other queries expect.
              if ((reply[0] == 'C') && (reply[1] == '3') )
              {
                  string serNum = string.Empty;

                  // Starting at byte 4, each pair of characters becomes one character via high*16
                  // + low. For example, a pair giving 0x41 appends 'A'. The loop stops at a zero
                  // byte, which includes the extra zero element readReply leaves at the end of
                  // a_msg, or at a pair decoding to 0.
                  for (int i = 4 ; i < reply.Length; i+=2)
                  {
                      if (reply[i] == 0)
                          break;

                      int sn = Utilities.hexValue((char)reply[i]) * 16;
                      sn += Utilities.hexValue((char)reply[i+1]);

                      if (sn == 0)
                          break;
                      else
                          serNum += ((char)sn).ToString();
                  }

                  using (new MutexLock(m_dataLock))
                  {
                      // On the first successful read, the log line shows whatever value
                      // m_serialNumber held beforehand.
                      if (m_serialNumber != serNum)
                      {
                          m_EventLog.LogLine("Serial Number Changed from " + m_serialNumber + " to " + serNum);
                          m_serialNumber = serNum;

                          m_statusChanged = true;
                      }

                      if (!m_connected)
                      {
                          m_EventLog.LogLine("Read Serial Number Changed Connected State to TRUE");
                          m_connected = true;
                          m_statusChanged = true;
                      }
                  }

              }

              Thread.Sleep((int)parms.COMMANDINTERVAL);
          }
      }


      private void readOnScreenDisplay()
      {
          string sMsg;
          byte msgType;

          // Same "023D" code as monitorSetOSD, sent with type 'C' and no value.
          sMsg = "023D";

          msgType = 0;

          if (!m_serialPort.IsOpen)
            return;

          using (new MutexLock(m_dataLock))
          {
              if (!m_power)
                return;
          }

          using (new MutexLock(m_sendLock))
          {
              if (!sendCommand('C', sMsg))
              {
                  using (new MutexLock(m_dataLock))
                  {
                      if (m_connected)
                      {
                          m_EventLog.LogLine("? Error Writing to Monitor from Read OSD");
                          m_connected = false;
                          m_statusChanged = true;
                      }
                  }
                  return;
              }

              byte[] reply;

              if (!readReply(out msgType, out reply))
              {
                  using (new MutexLock(m_dataLock))
                  {
                      if (m_connected)
                      {
                          m_EventLog.LogLine("? Error Reading From to Monitor from Read OSD");
                          m_connected = false;
                          m_statusChanged = true;
                      }
                  }
                  return;
              }


              if ((reply[0] == 0x30) && (reply[1] == 0x30))
              {
                  // Nonzero means on, the same rule as monitorSetOSD.
                  int osd = Utilities.hexValue((char)reply[14]) * 16 + Utilities.hexValue((char)reply[15]);

                  using (new MutexLock(m_dataLock))
                  {

                      if (m_OSD != (osd != 0))
                      {
                          m_EventLog.LogLine("OSD Changed  to " + ((osd != 0) ? "ON" : "OFF"));
                          m_OSD = (osd != 0);

                          m_statusChanged = true;
                      }

                      if (!m_connected)
                      {
                          m_EventLog.LogLine("Read OSD Changed Connected State to TRUE");
                          m_connected = true;
                          m_statusChanged = true;
                      }

                  }

              }

              Thread.Sleep((int)parms.COMMANDINTERVAL);
          }

      }
      private void readMonitorInput()
      {
          string sMsg;
          byte msgType;

          // Same "0060" code as monitorSetInput, sent with type 'C' and no value. The reply is
          // decoded and mapped the same way.
          sMsg = "0060";

          msgType = 0;

          if (!m_serialPort.IsOpen)
            return;

          using (new MutexLock(m_dataLock))
          {
              if (!m_power)
                return;
          }

          using (new MutexLock(m_sendLock))
          {

              if (!sendCommand('C', sMsg))
              {
                  using (new MutexLock(m_dataLock))
                  {
                      if (m_connected)
                      {
                          m_EventLog.LogLine("? Error Writing to Monitor from Read Input");
                          m_connected = false;
                          m_statusChanged = true;
                      }
                  }
                  return;
              }

              byte[] reply;

              if (!readReply(out msgType, out reply))
              {
                  using (new MutexLock(m_dataLock))
                  {
                      if (m_connected)
                      {
                          m_EventLog.LogLine("? Error Reading From to Monitor from Read Input");
                          m_connected = false;
                          m_statusChanged = true;
                      }
                  }
                  return;
              }

              if ((reply[0] == 0x30) && (reply[1] == 0x30))
              {
                  int vol = Utilities.hexValue((char)reply[14]) * 16;
                  vol += Utilities.hexValue((char)reply[15]);

                  // Codes missing from mapToMonitorInput are cached as MonitorVideoInput.Unknown,
                  // which counts as a change if the previous input was known.
                  MonitorVideoInput monitorInput = this.mapToMonitorInput(vol);

                  using (new MutexLock(m_dataLock))
                  {
                      if (m_monitorInput != monitorInput)
                      {
                          m_EventLog.LogLine("Monitor Input Changed  to " + monitorInput.ToString());
                          m_monitorInput = monitorInput;

                          m_statusChanged = true;
                      }

                      if (!m_connected)
                      {
                          m_EventLog.LogLine("Read Monitor Input Changed Connected State to TRUE");
                          m_connected = true;
                          m_statusChanged = true;
                      }

                  }

              }

              Thread.Sleep((int)parms.COMMANDINTERVAL);

          }

      }



      //========================================================================
      //
      //  Name:  sendCommand
      //
      //  Parms: 
      //
      //      char a_msgType
      //      string a_msg
      //
      //  Returns: 
      //
      //      true if the command was written to the port
      //
      //  Description: 
      //
      //
      //
      // 
      //========================================================================
      private Boolean sendCommand(char a_msgType, String a_msg)
      {
          // 300 bytes covers the 7-byte header, STX, up to 256 message characters, ETX, checksum
          // and CR, which is 267 bytes at most.
          byte[] msgBuf = new byte[300];
          int localIdx = 0;
          String lengthStr;
          byte checksum;
          
          
          if (!m_serialPort.IsOpen)
            return false;


          if (a_msg.Length > 256)
            return false;

          // The length field counts the message plus STX and ETX, written as two uppercase hex
          // digits. For example, "01D6" has 4 characters, so length is 6 and the field is "06".
          int length = a_msg.Length + 2;

          lengthStr = length.ToString("X2");


    
          // construct the message
          msgBuf[localIdx++] = (byte)parms.NECSOH;
          msgBuf[localIdx++] = 0x30; // always 0
          msgBuf[localIdx++] = 0x41; // allways A
          msgBuf[localIdx++] = 0x30; // Always zero for multpoint control
          // a_msgType lands at byte 4, the same position readReply reads the reply type from.
          msgBuf[localIdx++] = (byte)a_msgType;
          msgBuf[localIdx++] = (byte)lengthStr[0];
          msgBuf[localIdx++] = (byte)lengthStr[1];
          
          msgBuf[localIdx++] = (int)parms.NECSTX;


          // Each char is narrowed to one byte, so the message must be single-byte text like the
          // hex strings the callers build.
          foreach( char c in a_msg)
              msgBuf[localIdx++] = (byte)c;


          msgBuf[localIdx++] = (int)parms.NECETX;


          // Covers everything written so far except the leading SOH, that is, bytes 1 through ETX.
          // For the body "01D6", the frame is 7+1+4+1 = 13 bytes before the checksum, and bytes 1
          // to 12 are XORed.
          checksum = getCheckSum(msgBuf, localIdx);

          msgBuf[localIdx++] = checksum;

          // CR closes the frame after the checksum. readReply expects the same two trailing bytes
          // on replies.
          msgBuf[localIdx++] = (int)parms.NECCR;

          try
          {
              // Stale bytes from an earlier exchange are thrown away so the following readReply
              // starts at this command's reply.
              m_serialPort.DiscardInBuffer();
              m_serialPort.Write(msgBuf, 0, localIdx);
          }
          catch(Exception ex)
          {
              // Any write exception is logged and turned into false. Callers then mark the link
              // lost.
              String str = "? - Error Writing Serial Port to Monitor" + ex.Message;
              m_EventLog.LogLine(str);

              return false;
          }


          return true;
      }


      //========================================================================
      //
      //  Name:  readReply
      //
      //  Parms: 
      //
      //      out byte a_msgType
      //      out byte[] a_msg
      //
      //  Returns: 
      //
      //      true if a reply with a valid checksum was read
      //
      //  Description: 
      //
      //
      //
      // 
      //========================================================================
      private Boolean readReply(out byte a_msgType, out byte[]  a_msg)
      {
          // Outputs are set first so that every false return leaves a_msgType as 0 and a_msg as
          // null.
          a_msgType = 0;
          a_msg = null;


          byte[] readBuf = new byte[256];
          byte checksum;

          int bytesRead = 0;

          int totalBytes = 0;

          // Asks for the 7-byte header only. SerialPort.Read can return fewer bytes than
          // requested, and any shorter result is treated as failure with no retry.
          totalBytes = m_serialPort.Read(readBuf, totalBytes, 7);

          if (totalBytes != 7)
              return false;
          
          // Header bytes 5 and 6 carry the body length as two hex characters, matching what
          // sendCommand writes. The count covers STX, payload and ETX.
          int length = Utilities.hexValue((char)readBuf[5]) * 16;
          length += Utilities.hexValue((char)readBuf[6]);

          // For example, a length field of "12" (18) asks for 18 + 2 = 20 more bytes: STX, 16
          // payload bytes, ETX, checksum and CR, making 27 bytes in total.
          length += 2;  // need extar to get the checksum ans CR

          bytesRead = m_serialPort.Read(readBuf, totalBytes, length);


          if (bytesRead != length)
          {
              return false;
          }

          totalBytes += bytesRead;


          // Same XOR rule as sendCommand: bytes 1 through ETX at totalBytes-3, compared with the
          // checksum byte at totalBytes-2. The trailing CR is not checked.
          checksum = getCheckSum(readBuf, totalBytes - 2);

          if (checksum != readBuf[totalBytes - 2])
          {
              m_EventLog.LogLine("? - Error on Read Reply - Checksum Error - Got - " + checksum.ToString("X2") + " - Wanted - " + readBuf[totalBytes - 2].ToString("X2"));
              return false;
          }

          // Byte 4 is the same type position that sendCommand writes.
          a_msgType = readBuf[4];

          // The payload runs from byte 8 (after STX) to byte totalBytes-4 (before ETX). The array
          // is one element longer than that span, so its last element stays 0. In the 27-byte
          // example, 16 bytes are copied into a 17-element array.
          a_msg = new byte[totalBytes - 10];

          for (int i = 8; i < (totalBytes - 3); i++)
              a_msg[i - 8] = readBuf[i];


          return true;

      }

      /// <summary>
      /// XOR of bytes 1 through len-1, skipping byte 0 (SOH). For example, the bytes '0','A','0'
      /// after SOH give 0x30 ^ 0x41 = 0x71, then ^ 0x30 = 0x41. A len of 0 or 1 returns 0.
      /// </summary>
      private byte getCheckSum(byte[] a_pkt, int len)
      {
          byte checksum = 0;
          for (int i = 1; i < len; i++ )
          {
              byte pktChar = a_pkt[i];

              checksum ^= pktChar;
          }

          return checksum;

      }
      //========================================================================
      //
      //  Name:  mapFromMonitorInput
      //
      //      Maps from MonitorVideoInput enum to monitor specific input value
      //
      //        
      //
      //  Parms: 
      //
      //      MonitorVideoInput a_input
      //
      //  Returns: 
      //
      //      integer input value or 0 if error
      //
      //  Description: 
      //
      //
      //
      // 
      //========================================================================
      private int mapFromMonitorInput(MonitorVideoInput a_input)
      {
          // Zero is reserved for "not supported", and isInputAvailable and monitorSetInput rely on
          // that. Every code here needs a matching case in mapToMonitorInput, or a successful set
          // would read back as Unknown.
          switch (a_input)
          {
              case MonitorVideoInput.VGA01:
                  return 2;

              case MonitorVideoInput.VGA02:
                  return 5;

              case MonitorVideoInput.DVI01:
                  return 1;
                  
              
              case MonitorVideoInput.HDMI01:
                  return 3;

              case MonitorVideoInput.DisplayPort01:
                  return 12;  

              case MonitorVideoInput.Component01:
                  return 7;

              case MonitorVideoInput.HDMI02:
                  return 9;

              case MonitorVideoInput.HDMI03:
                  return 10;

              default:
                  return 0;
          }
      }

      //========================================================================
      //
      //  Name:  mapToMonitorInput
      //
      //      Maps from monitor specific input value to MonitorVideoInput enum 
      //
      //        
      //
      //  Parms: 
      //
      //      int a_val
      //
      //  Returns:  
      //
      //           MonitorVideoInput 
      //
      //  Description: 
      //
      //
      //
      // 
      //========================================================================
      private MonitorVideoInput mapToMonitorInput(int a_val)
      {
          // Inverse of mapFromMonitorInput; the same eight codes appear in both tables and must
          // stay paired.
          switch (a_val)
          {
              case 1:
                  return MonitorVideoInput.DVI01 ;

              case 2:
                  return MonitorVideoInput.VGA01 ;

              case 3:
                  return MonitorVideoInput.HDMI01 ;

              case 5:
                  return MonitorVideoInput.VGA02;
                

              case 7:
                  return MonitorVideoInput.Component01;

              case 9:
                  return MonitorVideoInput.HDMI02;

              case 10:
                  return MonitorVideoInput.HDMI03;


              case 12:
                  return MonitorVideoInput.DisplayPort01;

              // Any monitor code that is not in this table reads back as Unknown.
              default:
                  return MonitorVideoInput.Unknown;
          }
      }

  }
}

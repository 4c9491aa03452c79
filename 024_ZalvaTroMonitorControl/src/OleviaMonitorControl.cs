/*
 * Drives an Olevia-protocol display over a 19200-baud serial line by sending fixed five-byte
 * packets and reading back either a one-byte ACK/NAK or a full five-byte reply. The base class
 * calls the monitorSet overrides to change power, input, volume or sync, and calls readStatus to
 * poll, which queries one of power, volume or input per call in rotation. Each exchange builds a
 * packet in sendCommand, reads the answer in readReply, updates m_connected and m_statusChanged,
 * and then waits 500 ms, all while holding m_xmitMutex so that commands and queries from different
 * threads do not interleave on the port. Cached power, volume and input are changed under
 * m_dataLock.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Collections.Generic;
using System.IO.Ports;
using ContentManager.DataModel;
using ZalvaTro.Base;

namespace ZalvaTro.MonitorControl
{
  public class OleviaMonitorControl : MonitorControl
  {
    /// <summary>
    /// Wire image of one packet: start byte, type, subtype, command/value byte and checksum, in
    /// that order. readReply fills it from raw bytes, so the field order must match the byte order
    /// on the line.
    /// </summary>
    struct oleviaPkt
    {
      public byte som, msgType, msgSubType, msgCmd, checksum;
    };

    /// <summary>
    /// Serialises whole request/reply exchanges. Each send method holds it from the write through
    /// the reply and the 500 ms pause, and sendCommand takes it again inside; a Mutex allows this
    /// because the owning thread may re-acquire it.
    /// </summary>
    private Mutex               m_xmitMutex;
    /// <summary>
    /// Slot of the next query readStatus runs: 0 power, 1 volume, 2 input. It wraps modulo 3.
    /// </summary>
    private int                 m_readState;
    /// <summary>
    /// Maps each supported logical input to the source byte sent with SOURCECMD and returned by the
    /// input query; readMonitorInput searches it in reverse.
    /// </summary>
    private Dictionary<MonitorVideoInput, byte> m_inputs;

    /// <summary>
    /// Several wire values are shared (ON, SOURCE and QUERYINPUT are all 0x01; VOLDOWN, VOLUME and
    /// QUERYVOLUME are all 0x03) and are told apart only by their position in the packet.
    /// COMMANDINTERVAL is a delay in milliseconds, not a wire value.
    /// </summary>
    private enum parms
    {
      COMMANDINTERVAL = 500,
      OLEVIASOM = 0xbe,
      OLEVIAACK = 0x06,
      OLEVIANAK = 0x15,
      ON = 0x01,
      OFF = 0x00,
      VOLUP = 0x02,
      VOLDOWN = 0x03,
      SYNC = 0x50,
      SOURCE = 0x01,
      VOLUME = 0x03,
      QUERYPOWER = 0x00,
      QUERYINPUT = 0x01,
      QUERYVOLUME = 0x03,
      CMDMSG = 0x05,
      POWERCMD = 0x27,
      REMOTECMD = 0x25,
      SOURCECMD = 0x26,
      READCMD = 0x90
    }
    //---------------------------------------------------------------------
    public OleviaMonitorControl( string a_portName, int a_setID,
                                        string a_logDir,
                                        Action? a_callback)
      : base( a_portName, 19200, 8, Parity.None, StopBits.One, 1000,
              a_logDir, a_callback )
    {
      m_xmitMutex      = new Mutex();
      m_readState      = 0;
      m_inputs         = loadInputs();

      // Reads all three values once so status is filled before polling starts; if the port did not
      // open, m_noStatus is left as the base class set it.
      if( isOpen() )
      {
        readPower();
        readVolume();
        readMonitorInput();
        m_noStatus = false;
      }
    }
    //---------------------------------------------------------------------
    public override bool isInputAvailable( MonitorVideoInput a_input )
    {
      if( m_inputs.ContainsKey( a_input ) )
        return true;

      return false;
    }
    //---------------------------------------------------------------------
    public override void closeMonitor()
    {      
      ShutDown();
    }
    //---------------------------------------------------------------------
    protected override void monitorSetPower(int a_val)
    {
      // Any value whose low byte is non-zero turns the monitor on; 0 turns it off.
      sendPowerCmd((byte)a_val);
    }
    //---------------------------------------------------------------------
    protected override void monitorSetInput(int a_val)
    {
      // Inputs that are not in m_inputs are dropped silently by sendMonitorInputCmd.
      sendMonitorInputCmd((MonitorVideoInput)a_val);
    }
    //---------------------------------------------------------------------
    protected override void monitorSetOSD(int a_val)
    {
    }
    //---------------------------------------------------------------------
    protected override void monitorSetVolume(int a_val)
    {
      sendVolumeCmd( (byte)a_val );
    }
    //---------------------------------------------------------------------
    protected override void monitorAutoSetup(int a_val)
    {
      sendSyncCmd();
    }
    //---------------------------------------------------------------------
    protected override void readStatus()
    {
      int readState;

      using( new MutexLock( m_dataLock ) )
      {
        // The slot is taken and advanced under m_dataLock so concurrent pollers each get a
        // different query. The modulo keeps it in 0..2, e.g. 2 is handed out and the counter goes
        // 3 then 0.
        readState = m_readState++;
        m_readState %= 3;
      }

      // Each call performs one query, so a full refresh of power, volume and input takes three
      // calls.
      switch( readState )
      {
        case 0:
          readPower();
          break;

        case 1:
          readVolume();
          break;

        case 2:
          readMonitorInput();
          break;
      }
    }
    //---------------------------------------------------------------------
    private void sendPowerCmd( byte a_powerOn )
    {
      m_EventLog.LogLine( "Sending Monitor Power " +
                          ( a_powerOn != (byte)parms.OFF ? "ON" : "OFF" ) + 
                          "Command" );

      byte            msgType;
      oleviaPkt       retPkt;
      bool            result;

      using( MutexLock xmit = new MutexLock( m_xmitMutex ) )
      {
        // Any non-zero request is normalised to ON (0x01), and zero to OFF (0x00).
        sendCommand( (byte)parms.CMDMSG, (byte)parms.POWERCMD,
                    (byte)( a_powerOn != (byte)parms.OFF ? parms.ON : parms.OFF ) );

        // The return code of readReply is not used. The result flag and msgType decide the
        // connection state and whether an error is logged.
        readReply( out msgType, out retPkt, out result );

        // Any reply counts as connected, even a NAK or a bad checksum. Only a read that returns
        // fewer bytes than expected flips m_connected to false.
        if( m_connected != result )
        {
          m_EventLog.LogLine("Sending Power Command caused Connect to change to " +
                                (result ? "TRUE" : "FALSE"));
          m_connected = result;
          m_statusChanged = true;
        }

        if( ( result ) && ( msgType != (byte)parms.OLEVIAACK ) )
          m_EventLog.LogLine("? - Error Sending Power Command - " + msgType.ToString("X2"));
      
        // The pause is taken inside the lock, so it also delays other senders.
        Thread.Sleep( (int)parms.COMMANDINTERVAL );
      }

      // Power is read back after the lock is released, so m_power reflects what the monitor
      // reports rather than what was asked for.
      readPower();
    }
    //---------------------------------------------------------------------
    private void sendVolumeCmd( byte a_vol )
    {
      byte            msgType;
      oleviaPkt       retPkt;
      bool            result;
      int             numTicks;
      // Volume counts can be 0-100% (4% per count)
      int             nowPercent =  a_vol / 4;     // Desired Volume %
      bool            dir = true;

      m_EventLog.LogLine("Sending Monitor Volume Command to set volume to  " + a_vol.ToString( "N2" ) + "%" );

      // nowPercent is a_vol/4 in whole steps, and the current level is also converted to steps.
      // For example, a target of 60 with m_volPercent 40 gives 15 - 10 = 5 steps up, and a change
      // of less than 4 gives 0.
      using( new MutexLock( m_dataLock ) )
        numTicks = nowPercent - m_volPercent / 4;    // ticks to move

      if( numTicks < 0 )            // if negative have to turn down
      {
        numTicks = -numTicks;
        dir = false;
      }

      using( MutexLock xmit = new MutexLock( m_xmitMutex ) )
      {
        // The volume moves one remote-key press per step. Each step costs a full exchange plus two
        // 500 ms waits (one in sendCommand and one below), which is about one second per step. If
        // numTicks is 0, nothing is sent.
        for( int count = 0; count < numTicks; count++ )
        {
          sendCommand( (byte)parms.CMDMSG, (byte)parms.REMOTECMD,
                      (byte)( dir ? parms.VOLUP : parms.VOLDOWN) );

          readReply( out msgType, out retPkt, out result );
          
          if( m_connected != result )
          {
            m_EventLog.LogLine( "Sending Volume Command caused Connect to change to " +
                                  ( result ? "TRUE" : "FALSE") );
            m_connected = result;
            m_statusChanged = true;
          }

          if( ( result ) && ( msgType != (byte)parms.OLEVIAACK ) )
            m_EventLog.LogLine("? - Error Sending Volume Command - " + msgType.ToString("X2"));

          Thread.Sleep( (int)parms.COMMANDINTERVAL );
        }
      }

      // Reading the level back corrects m_volPercent from the monitor even if some steps were
      // NAKed or lost.
      readVolume();
    }
    //---------------------------------------------------------------------
    private void sendSyncCmd()
    {
      m_EventLog.LogLine("Sending Monitor Sync Command");

      byte            msgType;
      oleviaPkt       retPkt;
      bool            result;

      using( MutexLock xmit = new MutexLock( m_xmitMutex ) )
      {
        // Sync is sent as a remote key code under REMOTECMD, the same subtype that volume steps
        // use.
        sendCommand( (byte)parms.CMDMSG, (byte)parms.REMOTECMD, (byte)parms.SYNC );

        readReply( out msgType, out retPkt, out result );

        if( m_connected != result )
        {
          m_EventLog.LogLine( "Sending SyncCommand caused Connect to change to " +
                                (result ? "TRUE" : "FALSE") );
          m_connected = result;
          m_statusChanged = true;
        }
        
        if( ( result ) && ( msgType != (byte)parms.OLEVIAACK ) )
          m_EventLog.LogLine("? - Error Sending Sync Command - " + msgType.ToString("X2"));
      
        Thread.Sleep( (int)parms.COMMANDINTERVAL );
      }
    }
    //---------------------------------------------------------------------
    private void sendMonitorInputCmd( MonitorVideoInput a_input )
    {
      // An unsupported input returns before anything is logged or sent.
      if( !m_inputs.TryGetValue( a_input, out byte testInput ) )
        return;

      m_EventLog.LogLine("Sending Monitor Input Command to change input to  " + a_input.ToString() );

      byte            msgType;
      oleviaPkt       retPkt;
      bool            result;

      using( MutexLock xmit = new MutexLock( m_xmitMutex ) )
      {
        sendCommand( (byte)parms.CMDMSG, (byte)parms.SOURCECMD, testInput);
        
        readReply( out msgType, out retPkt, out result );

        if( m_connected != result )
        {
          m_EventLog.LogLine("Sending Monitor Input Command caused Connect to change to " +
                                ( result ? "TRUE" : "FALSE" ) );
          m_connected = result;
          m_statusChanged = true;
        }

        if( ( result ) && ( msgType != (byte)parms.OLEVIAACK ) )
          m_EventLog.LogLine("? - Error Sending MonitorInput Command - " + msgType.ToString("X2"));
      
        Thread.Sleep( (int)parms.COMMANDINTERVAL );
      }

      // The switch is confirmed by querying the input back rather than by trusting the ACK.
      readMonitorInput();
    }
    //---------------------------------------------------------------------
    private void readPower()
    {
      bool            connected;
      byte            retVal;

      if( readMonitorValue( (byte)parms.QUERYPOWER, out retVal, out connected ) )
      {
        // Any non-zero power byte is taken as ON.
        bool newPower = ( retVal != (byte)parms.OFF ) ? true : false;

        using( new MutexLock( m_dataLock ) )
        {
          if( m_power != newPower )
          {
            m_EventLog.LogLine("Monitor Power has changed to " + ( newPower ? "ON" : "OFF" ) ); 
            m_power = newPower;
            m_statusChanged = true;
          }
        }
      }
    }
    //---------------------------------------------------------------------
    private void readVolume()
    {
      bool            connected;
      byte            retVal;

      if( readMonitorValue( (byte)parms.QUERYVOLUME, out retVal, out connected ) )
      {
        // The monitor reports volume in steps. Multiplying by 4 returns it to the percentage scale
        // of m_volPercent, e.g. 10 steps gives 40.
        int newPercent = retVal * 4;

        using( new MutexLock( m_dataLock ) )
        {
          if( m_volPercent != newPercent )
          {
            m_EventLog.LogLine("Monitor Volume has changed to " + newPercent.ToString("N2") + "%");
            m_volPercent = newPercent;
            m_statusChanged = true;
          }
        }
      }
    }
    //---------------------------------------------------------------------
    private void readMonitorInput()
    {
      bool            connected;
      byte            retVal;

      if( readMonitorValue( (byte)parms.QUERYINPUT, out retVal, out connected ) )
      {
        // Reverse lookup of the returned code. A code that matches no entry leaves
        // (MonitorVideoInput)0, which is still stored and reported as a change.
        MonitorVideoInput newInput = (MonitorVideoInput)0;

        foreach( var x in m_inputs )
        {
          if( x.Value == retVal )
          {
            newInput = x.Key;
            break;
          }
        }
        
        using( new MutexLock( m_dataLock ) )
        {
          if( m_monitorInput != newInput )
          {
            m_EventLog.LogLine("Monitor Input has changed to " + newInput.ToString() ); 
            m_monitorInput = newInput;
            m_statusChanged = true;
          }
        }
      }
    }
    //---------------------------------------------------------------------
    private bool readMonitorValue( byte a_valToRead, out byte a_retVal, out bool a_connected )
    {
      // Sends a READCMD query for one item and takes the value from the msgCmd byte of the reply.
      // It returns false when nothing usable arrived or the monitor answered with a NAK.
      a_connected = false;
      a_retVal = 0;

      byte            msgType;
      oleviaPkt       retPkt;

      using( MutexLock xmit = new MutexLock( m_xmitMutex ) )
      {
        sendCommand( (byte)parms.CMDMSG,
                    (byte)parms.READCMD, a_valToRead );

        readReply( out msgType, out retPkt, out a_connected );

        // m_connected is updated here under the transmit lock only, not under m_dataLock.
        if( m_connected != a_connected )
        {
          m_EventLog.LogLine("Sending Monitor Read Command caused Connect to change to " +
                                ( a_connected ? "TRUE" : "FALSE" ) );
          m_connected = a_connected;
          m_statusChanged = true;
        }

        if( a_connected == false )
          return false;

        if( msgType == (byte)parms.OLEVIANAK )
        {
          m_EventLog.LogLine("? - Error Sending MonitorInput Command - " + msgType.ToString("X2"));
          return false;
        }
        else
          a_retVal = retPkt.msgCmd;

        a_connected = true;

        // The extra 500 ms pause is taken only on success; the failure paths above return without
        // it.
        Thread.Sleep( (int)parms.COMMANDINTERVAL );
      }

      return true;

    }
    //=====================================================================
    private void sendCommand( byte a_msgType, byte a_msgSubType, byte a_msgCmd )
    {
      // Builds and writes one five-byte packet.
      oleviaPkt       pkt = new oleviaPkt();

      pkt.som = (byte)parms.OLEVIASOM;
      pkt.msgType = a_msgType;
      pkt.msgSubType = a_msgSubType;
      pkt.msgCmd  = a_msgCmd;
      // The checksum must be computed last because it sums the four fields set above.
      pkt.checksum = getCheckSum( pkt );

      using( new MutexLock( m_xmitMutex ) )
      {
        // Unread input is discarded before writing, so the following readReply sees only the
        // answer to this packet.
        m_serialPort.DiscardInBuffer();
        m_serialPort.WriteStruct(pkt);

        // The 500 ms wait after writing gives the monitor time to answer before the caller reads.
        Thread.Sleep( (int)parms.COMMANDINTERVAL );
      }      
    }
    //---------------------------------------------------------------------
    private int readReply( out byte a_msgType, out oleviaPkt a_retPkt, out bool a_connected )
    {
      // Reads the first byte alone because the monitor may answer with a single ACK (0x06) or NAK
      // (0x15) instead of a full packet. Returns 0 for an ACK or a valid packet, -1 for a short
      // read (not connected), -2 for a NAK and -3 for a checksum mismatch.
      a_msgType = 0;
      a_connected = false;
      a_retPkt = new oleviaPkt();
      byte[] buf = new byte[Marshal.SizeOf(typeof(oleviaPkt))];

      if( m_serialPort.Read( buf, 0, 1 ) != 1 )
        return -1;

      if( buf[0] == (byte)parms.OLEVIAACK )
      {
        a_retPkt.som = buf[0];
        a_msgType = buf[0];
        a_connected = true;
        return 0;
      }
      else if( buf[0] == (byte)parms.OLEVIANAK )
      {
        a_retPkt.som = buf[0];
        a_msgType = buf[0];
        a_connected = true;
        return -2;
      }
         
      // Only a byte that is neither ACK nor NAK leads to reading the remaining four bytes into the
      // same buffer after it.
      if( m_serialPort.Read( buf, 1, buf.Length - 1 ) != buf.Length - 1 )
        return -1;
      
      a_retPkt = Utilities.loadStructFromArray<oleviaPkt>( buf, 0 );
      a_msgType = a_retPkt.msgType;
      a_connected = true;

      // On a checksum mismatch, -3 is returned with a_connected still true, because bytes did
      // arrive.
      if( a_retPkt.checksum != getCheckSum( a_retPkt ) )
        return -3;

      return 0;
    }
    //---------------------------------------------------------------------
    private byte getCheckSum( oleviaPkt a_pkt )
    {
      // Sum of the first four bytes, wrapped to 8 bits. For example, a volume query gives 0xBE +
      // 0x05 + 0x90 + 0x03 = 0x156, which is sent as 0x56.
      return (byte)( a_pkt.som + a_pkt.msgType + a_pkt.msgSubType + a_pkt.msgCmd );
    }
    //---------------------------------------------------------------------
    private Dictionary<MonitorVideoInput, byte> loadInputs()
    {
      // Fixed table of supported inputs and their device codes. Any MonitorVideoInput not listed
      // is reported unavailable by isInputAvailable and ignored by sendMonitorInputCmd.
      Dictionary<MonitorVideoInput, byte> ret = new Dictionary<MonitorVideoInput, byte>()
      {
        { MonitorVideoInput.VGA01,  8 },
        { MonitorVideoInput.Component01,11 },
        { MonitorVideoInput.Composite01,2 },
        { MonitorVideoInput.VGA02,      10 },
        { MonitorVideoInput.HDMI01,    12 },
        { MonitorVideoInput.SVideo01,    5 }
      };

      return ret;
    }
  }
}

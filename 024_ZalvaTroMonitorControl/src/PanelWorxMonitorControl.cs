/*
 * Drives a display over a 19200-baud serial line using framed binary messages whose first byte is
 * 0xF0 plus the count of bytes that follow. Set operations write a six-byte PXCmd through
 * sendCommand and read no reply; the cached status is then updated from the requested value.
 * Polling goes through readStatus, which sends one five-byte PXQuery per call through sendQuery
 * and decodes the length-prefixed reply in readResponse. Port exchanges are serialised by
 * m_xmitLock, and cached status is updated under m_dataLock. Volume and input are set or queried
 * only while m_power is true, so polling falls back to the power query whenever the monitor is
 * off.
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
  public class PanelWorxMonitorControl : MonitorControl
  {
    /// <summary>
    /// Pack=1 keeps the six bytes contiguous, so Marshal.SizeOf is 6 and the header becomes 0xF5.
    /// PXQuery holds only byte fields, so its default layout is also unpadded at 5 bytes (header
    /// 0xF4).
    /// </summary>
    [StructLayout( LayoutKind.Sequential, Pack=1 )]
    private struct PXCmd
    {
      public byte header;
      public byte target;
      public byte id;
      public byte getSet;
      public byte cmd;
      public byte value;
    }

    private struct PXQuery
    {
      public byte header;
      public byte target;
      public byte id;
      public byte getSet;
      public byte cmd;
    }

    private enum PanelWorxOffOn
    {
      Off = 0,
      On = 1
    }

    /// <summary>
    /// sendCommand puts Command in the target byte and sendQuery puts Enquiry there.
    /// </summary>
    private enum PanelWorxTarget
    {
      Command = 0x88,
      Enquiry = 0x89
    }

    /// <summary>
    /// Device source codes. loadInputs maps logical inputs onto these, and readInput maps them
    /// back.
    /// </summary>
    private enum PanelWorxVideoInput
    {
      Composite01 = 0x01,
      Composite02 = 0x02,
      SVideo = 0x04,
      Component = 0x07,
      HDMI = 0x0b,
      DVI = 0x0c,
      VGA = 0x0a
    }

    /// <summary>
    /// Function codes for the cmd byte. The same code is used both to set a value and to query it.
    /// </summary>
    private enum PanelWorxCommand
    {
      Power = 0xfe,
      InputSelect = 0x01,
      VolumeControl = 0x1b,
      AutoAdjust = 0x61

    }
    /// <summary>
    /// Held for each write and, for queries, for the reply read as well, so exchanges from
    /// different threads do not interleave. powerCommand also holds it through its 10 s wait.
    /// </summary>
    private Mutex               m_xmitLock;
    private Dictionary<MonitorVideoInput, byte> m_inputs;
    /// <summary>
    /// Slot of the next query readStatus runs: 0 power, 1 volume, 2 input.
    /// </summary>
    private int                 m_readState;

    //---------------------------------------------------------------------
    public PanelWorxMonitorControl( string  a_portName,
                                        int     a_setID,
                                        string  a_logDir,
                                        Action? a_callback)
      : base( a_portName, 19200, 8, Parity.None, StopBits.One, 
              1000, a_logDir, a_callback )
    {
      m_xmitLock       = new Mutex();
      m_readState      = 0;
      // m_setID becomes the id byte of every command and query sent.
      m_setID          = a_setID;
      m_inputs         = loadInputs();

      if( isOpen() )
      {
        // One readStatus call from slot 0 queries only power, so at start-up only m_power and
        // m_connected are refreshed.
        readStatus();
        m_noStatus     = false;
      }
    }
    //---------------------------------------------------------------------
    public override bool isInputAvailable( MonitorVideoInput a_input )
    {
      return m_inputs.ContainsKey( a_input );
    }
    //---------------------------------------------------------------------
    public override void closeMonitor()
    {
      ShutDown();
    }
    //---------------------------------------------------------------------
    protected override void monitorSetPower(int a_val)
    {
      PanelWorxOffOn pwrParm;
      
      // Any non-zero value means On.
      if( a_val == 0 )
        pwrParm = PanelWorxOffOn.Off;
      else
        pwrParm = PanelWorxOffOn.On;

      powerCommand( pwrParm );
    }
    //---------------------------------------------------------------------
    protected override void monitorSetInput(int a_val)
    {
      // This early test reads m_power without the lock; sendMonitorInput checks it again under
      // m_dataLock.
      if( !m_power )         // if powered off - can't do this
        return;

      sendMonitorInput( (MonitorVideoInput)a_val );
    }
    //---------------------------------------------------------------------
    protected override void monitorSetOSD(int a_val)
    {
      // Do nothing
    }
    //---------------------------------------------------------------------
    protected override void monitorSetVolume(int a_val)
    {

      if( !m_power )         // if powered off - can't do this
        return;

      volumeCommand( (byte)a_val );
    }
    //---------------------------------------------------------------------
    protected override void monitorAutoSetup(int a_val)
    {
    }
    //---------------------------------------------------------------------
    private Dictionary<MonitorVideoInput, byte> loadInputs()
    {
      Dictionary<MonitorVideoInput, byte> ret = new Dictionary<MonitorVideoInput, byte>()
      {
        {MonitorVideoInput.VGA01, (byte)PanelWorxVideoInput.Component },
        {MonitorVideoInput.Composite01, (byte)PanelWorxVideoInput.Composite01 },
        {MonitorVideoInput.Composite02, (byte)PanelWorxVideoInput.Composite02 },
        {MonitorVideoInput.VGA02, (byte)PanelWorxVideoInput.VGA },
        {MonitorVideoInput.HDMI01, (byte)PanelWorxVideoInput.HDMI },
        {MonitorVideoInput.SVideo01, (byte)PanelWorxVideoInput.SVideo },
        {MonitorVideoInput.DVI01,   (byte)PanelWorxVideoInput.DVI }
      };

      return ret;
    }
    //---------------------------------------------------------------------
    private void powerCommand( PanelWorxOffOn a_pwrParm )
    {
      m_EventLog.LogLine("Sending Monitor Power " + ( a_pwrParm == PanelWorxOffOn.On ? "ON" : "OFF" ) + " command" );      
      
      using( MutexLock xmit = new MutexLock( m_xmitLock ) )
      {
        // No reply is read for power. The 10 s sleep inside the transmit lock holds off queries
        // and other commands while the monitor changes state.
        sendCommand( PanelWorxCommand.Power, (byte)a_pwrParm );

        Thread.Sleep( 10 * 1000 );
      }

      // m_power is set from the requested state, not from the monitor; the next readPower poll
      // replaces it with the reported value.
      using( new MutexLock( m_dataLock ) )
      {
        bool newPowerVal = ( a_pwrParm == PanelWorxOffOn.On ? true : false );

        if( m_power !=  newPowerVal )
        {
          m_EventLog.LogLine("Monitor Power Changed to " + (newPowerVal ? "ON" : "OFF" ) );
          m_power = newPowerVal;
          m_statusChanged = true;
        }
      }
    }
    //---------------------------------------------------------------------
    private void volumeCommand( byte a_volParm )
    {
        using( new MutexLock( m_dataLock ) )
      {
        if( !m_power )         // can't if powered off
          return;
       }

      // A value of 255 is still sent but is not logged.
      if( a_volParm != 255 )
        m_EventLog.LogLine("Sending Set Monitor Volume to " + a_volParm.ToString() + " % command");

      int result = sendCommand( PanelWorxCommand.VolumeControl, a_volParm );

      // sendCommand fails only when the port write fails. Because no reply is read, 0 means the
      // bytes were written.
      if( result != 0 )
        return;

      using( new MutexLock( m_dataLock ) )
      {
        // The sent byte is stored as the percentage with no scaling, e.g. 40 stays 40.
        int newPctVol = (int)a_volParm;

        if( m_volPercent != newPctVol )
        {
          m_EventLog.LogLine("Monitor Volume Changed to " + newPctVol.ToString() );
          m_volPercent = newPctVol;
          m_statusChanged = true;
        }
      }
    }   
    //---------------------------------------------------------------------
    private void sendAutoSetup()
    {
      using( new MutexLock( m_dataLock ) )
      {
        if( !m_power )         // can't if powered off
          return;
       }

      m_EventLog.LogLine("Sending Monitor Autosetup Command");

      // Sends AutoAdjust with data byte 0x01 and reads no reply.
      int result = sendCommand( PanelWorxCommand.AutoAdjust, 0x01 );
    }

    //---------------------------------------------------------------------
    private void sendMonitorInput( MonitorVideoInput a_input )
    {
      using( new MutexLock( m_dataLock ) )
      {
        if( !m_power )         // can't if powered off
          return;
       }

      byte input;
      
      // An input missing from m_inputs is logged as an error, and nothing is sent.
      if( !m_inputs.TryGetValue( a_input, out input ) )
      {
        m_EventLog.LogLine("? - Error - Trying to Set Monitor Source to Invalid Input " + a_input.ToString() );
        return;
      }

      m_EventLog.LogLine("Sending Set Monitor Input to " + a_input.ToString() + " command" );
  
      // If the write fails, the cached input is left unchanged.
      if( sendCommand( PanelWorxCommand.InputSelect, input ) != 0 )
        return;

      using( new MutexLock( m_dataLock ) )
      {
        if( m_monitorInput !=  a_input )
        {
          m_EventLog.LogLine("Monitor Input Changed to " + a_input.ToString() );
          m_monitorInput = a_input;
          m_statusChanged = true;
        }
      }
    }
    //---------------------------------------------------------------------
    protected override void readStatus()         // get auto query values
    {
      using( new MutexLock( m_dataLock ) )
      {
        // While the monitor is off, the slot is forced to 0 so only power is polled until it
        // reports on.
        if( !m_power )          // if powered off - can't do this
          m_readState = 0;
      }

      // The slot is taken and advanced outside m_dataLock. After the read, a false return resets
      // it to 0 and the modulo wraps 3 to 0, so a powered monitor cycles through power, volume,
      // input, then power again.
      int readState = m_readState++;

      switch( readState )
      {
        case 0:
          // readPower returns true even when its query fails, so the cycle still moves on to
          // volume. readVolume and readInput return false only when the monitor is off.
          if( !readPower() )
            m_readState = 0;
          break;
        case 1:      
          if( !readVolume() )
            m_readState = 0;
          break;
        case 2:
          if( !readInput() )
            m_readState = 0;
         break;
       default:
          m_readState = 0;
          break;
      }

      m_readState %= 3;

    }
    //---------------------------------------------------------------------
    private bool readPower()
    {
      byte[]     rspData;
      bool       result = true;

      // Any non-zero status from sendQuery (a failed write or a missing or short reply) marks the
      // monitor not connected.
      if( sendQuery( PanelWorxCommand.Power, out rspData ) != 0 )
        result = false;

      using( new MutexLock( m_dataLock ) )
      {
        if( m_connected != result )
        {
          m_connected = result;
          m_EventLog.LogLine("Monitor State Changed to " + ( result ? "Connected" : "Not Connected" ) );
          m_statusChanged = true;
        }

        if( result )
        {
          // Only a first data byte of 0x01 counts as on; any other value means off.
          bool newPowerVal = ( rspData[0] == 0x01 ? true : false );

          if( m_power !=  newPowerVal )
          {
            m_EventLog.LogLine("Monitor Power Changed to " + (newPowerVal ? "ON" : "OFF" ) );
            m_power = newPowerVal;
            m_statusChanged = true;
          }
        }
        return true;
      }
    }
    //---------------------------------------------------------------------
    private bool readVolume()
    {
      using( new MutexLock( m_dataLock ) )
      {
        // Returning false here makes readStatus restart from the power query.
        if( !m_power )          // if powered off - can't do this
          return false;
      }

       byte[]     rspData;
      bool        newConstate;

      newConstate = ( sendQuery( PanelWorxCommand.VolumeControl, 
                              out rspData ) == 0 );
      using( new MutexLock( m_dataLock ) )
      {
        if( ( newConstate != m_connected ) )
        {
          m_connected = newConstate;
          m_EventLog.LogLine("Monitor State Changed to " + ( newConstate ? "Connected" : "Not Connected" ) );
          m_statusChanged = true;
        }

        if( newConstate )
        {
          // The first data byte is taken as the volume percentage as it stands.
          int newPctVol = (int)rspData[0];

          if( m_volPercent != newPctVol )
          {
            m_EventLog.LogLine("Monitor Volume Changed to " + newPctVol.ToString() );
            m_volPercent = newPctVol;
            m_statusChanged = true;
          }
        }
        return true;
      }
    }
    //---------------------------------------------------------------------
    private bool readInput()
    {
      
      using( new MutexLock( m_dataLock ) )
      {
        if( !m_power )          // if powered off - can't do this
          return false;
      }

      byte[]     rspData;
      bool       result;
      // If the reported code matches no entry in m_inputs, (MonitorVideoInput)0 is stored.
      MonitorVideoInput   newInput = (MonitorVideoInput)0;
      result = ( sendQuery( PanelWorxCommand.InputSelect, 
                              out rspData ) == 0 );

      if( result )
      {
        foreach( var x in m_inputs )
        {
          if( x.Value == rspData[0] )
          {
            newInput = x.Key;
            break;
          }
        }
      }
      using( new MutexLock( m_dataLock ) )
      {
        if( result != m_connected )
        {
          m_connected = result;
          m_EventLog.LogLine("Monitor State Changed to " + ( result ? "Connected" : "Not Connected" ) );
          m_statusChanged = true;
        }

        if( ( result ) && ( m_monitorInput != newInput ) )
        {
          m_EventLog.LogLine("Monitor Input Changed to " + newInput.ToString() ); 
          m_monitorInput = newInput;
          m_statusChanged = true;
        }
        return true;
      }
    }  
    //---------------------------------------------------------------------
    private int sendCommand( PanelWorxCommand a_function,
                              byte a_data)
    {
      int size = Marshal.SizeOf( typeof( PXCmd ) );
      byte[] buf = new byte[size];
      PXCmd command = new PXCmd();

      byte function = (byte)a_function;

      // The header encodes the number of bytes after it: 0xF0 + (6 - 1) = 0xF5 for a command.
      command.header  = (byte)( 0xf0 + ( size - 1 ) );
      command.target  = (byte)PanelWorxTarget.Command;
      command.id      = (byte)m_setID;
      // 0xFC in this position marks a set; sendQuery uses 0xFE here.
      command.getSet  = 0xfc;
      command.cmd     = function;
      command.value   = a_data;

      byte[] tbuf = Utilities.loadArrayFromStruct<PXCmd>( command );
      Array.Copy( tbuf, buf, tbuf.Length );
      
      using( MutexLock xmit = new MutexLock( m_xmitLock ) )
      {
        // Unread input is discarded before the write so leftover bytes from earlier exchanges are
        // dropped.
        m_serialPort.DiscardInBuffer();

        if( !m_serialPort.Write( buf, 0, size ) )
          return -1;

        // A 100 ms gap inside the lock follows each write before another message can be sent.
        Thread.Sleep( 100 );
      }
      return 0;
    }
    //---------------------------------------------------------------------
    private int sendQuery( PanelWorxCommand a_function,
                          out byte[] a_rspData )
    {
      // Starts empty, so callers get a zero-length array when the write or the read fails.
      a_rspData = new byte[0];

      int size = Marshal.SizeOf( typeof( PXQuery ) );
      byte[] buf = new byte[size];
      PXQuery command = new PXQuery();

      byte function = (byte)a_function;

      command.header  = (byte)( 0xf0 + ( size - 1 ) );
      command.target  = (byte)PanelWorxTarget.Enquiry;
      command.id      = (byte)m_setID;
      // 0xFE marks a query; the header works out to 0xF4 because four bytes follow it.
      command.getSet  = 0xfe;
      command.cmd     = function;

      byte[] tbuf = Utilities.loadArrayFromStruct<PXQuery>( command );
      Array.Copy( tbuf, buf, tbuf.Length );
      
      using( MutexLock xmit = new MutexLock( m_xmitLock ) )
      {
        m_serialPort.DiscardInBuffer();

        if( !m_serialPort.Write( buf, 0, size ) )
          return -1;

        // The reply is read while the lock is still held so that no other exchange can consume it.
        // A return of -2 means no header byte arrived or fewer data bytes than announced.
        if( !readResponse( out a_rspData ) )
          return -2;

        Thread.Sleep( 100 );
      }
      return 0;
    }
    //---------------------------------------------------------------------
    private bool readResponse( out byte[] a_data )
    {
      // Reads a one-byte header whose low four bits give the number of data bytes that follow
      // (0-15), then reads exactly that many; for example, header 0xF1 means one data byte. A
      // header announcing zero bytes succeeds with an empty array.
      a_data = new byte[0];
      byte[] nextbyte = new byte[1];

      if( m_serialPort.Read( nextbyte, 0, 1 ) < 1 )
      {
        return false;
      }
      int bytesfollowing = nextbyte[0] & 0x0f;

      if( bytesfollowing == 0 )
        return true;

      a_data = new byte[bytesfollowing];
      // A short data read fails the whole response, leaving a_data at full size but only partly
      // filled.
      if( m_serialPort.Read( a_data, 0, bytesfollowing ) != bytesfollowing )
        return false;

      return true;
    }

  }
}

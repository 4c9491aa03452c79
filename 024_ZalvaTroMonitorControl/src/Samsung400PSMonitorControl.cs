/*
 * Drives a display over a serial port with a binary, framed protocol. Each request is a 0xAA
 * header byte, a command byte, a set ID, a payload length, the payload and an additive checksum.
 * Each reply must carry a valid checksum, an ACK and an echo of the command before its payload is
 * used. The constructor builds the input table and, if the port is open, reads a full status
 * block; the overridden hooks then call per-feature command methods. Each of those sends through
 * sendCommand, which serializes exchanges on m_xmitLock, then updates the shared connection,
 * power, volume, input and OSD fields under m_dataLock, raising m_statusChanged when a value
 * differs.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using System.IO.Ports;
using ContentManager.DataModel;

namespace ZalvaTro.MonitorControl
{
	public class Samsung400PSMonitorControl : MonitorControl
	{
		#region Constructors
		/// <summary>
		/// Opens the port at 9600 baud, 8 data bits, no parity and one stop bit; a_setID becomes
		/// the ID byte in every request header.
		/// </summary>
		public Samsung400PSMonitorControl( string a_portName, int a_setID, string a_logDir, Action a_callback )
			: base( a_portName, (int)baud.baud_9600, (int)dataBits.bits_8, Parity.None, StopBits.One, 1000, a_logDir, a_callback )
		{
			// The transmit mutex must exist before readStatus below, because sendCommand locks it.
			m_xmitLock = new Mutex();

			m_setID = a_setID; 

			// Built before readStatus, which maps the reported source code back through this
			// table.
			m_inputs = loadInputs();

			if ( isOpen() )
			{
				// A successful status read fills power, volume, input and OSD; m_noStatus is
				// cleared even when that read fails or gets no reply.
				readStatus();
				m_noStatus = false;
			}
		}

		#endregion End Constructors

		#region Public Methods
		public override bool isInputAvailable( MonitorVideoInput a_input )
		{
			// True only for inputs that have a source code in the table from loadInputs.
			return m_inputs.ContainsKey( a_input );
		}

		public override void closeMonitor()
		{
			ShutDown();
		}


		#endregion End Public Methods

		#region Private Methods

		/// <summary>
		/// Maps each supported generic input to the source byte the display uses, both for
		/// selecting a source and for decoding the one reported back; the seven codes are distinct,
		/// so a reported code maps back to one input.
		/// </summary>
		private Dictionary<MonitorVideoInput,byte> loadInputs()
		{
			return new Dictionary<MonitorVideoInput,byte>()
			{
				{ MonitorVideoInput.DVI01, (byte)parms.PXSRCDVI },
				{ MonitorVideoInput.Composite01, (byte)parms.PXSRCCOMPOSITE },
				{ MonitorVideoInput.SVideo01, (byte)parms.PXSRCSVIDEO },
				{ MonitorVideoInput.VGA03, (byte)parms.PXSRCCOMPONENT  },
				{ MonitorVideoInput.DVI03, (byte)parms.PXSRCDVIHD },
				{ MonitorVideoInput.TunerA1, (byte)parms.PXSRCAV },
				{ MonitorVideoInput.VGA01, (byte)parms.PXSRCVGA }
			};
		}

		protected override void monitorSetPower( int a_val )
		{
			// Zero turns the display off; any other value turns it on.
			powerCommand( (a_val == 0 ? (byte)parms.PXOFF : (byte)parms.PXON) );
		}

		protected override void monitorSetInput( int a_val )
		{
			// Input, OSD and volume changes are dropped while the display is believed to be off.
			if ( !m_power )
				return;

			sendMonitorInput( (MonitorVideoInput)a_val );
		}

		protected override void monitorSetOSD( int a_val )
		{
			if ( !m_power )
				return;

			onScreenDisplayCommand( (a_val == 0 ? (byte)parms.PXOFF : (byte)parms.PXON) );
		}

		protected override void monitorSetVolume( int a_val )
		{
			if ( !m_power )
				return;

			volumeCommand( (byte)a_val );
		}

		protected override void monitorAutoSetup( int a_val )
		{
			byte[] retData;
			byte[] data = new byte[1];
			bool connected = false;

			if ( !m_power )
				return;

			m_EventLog.LogLine( "Sending Auto Setup Monitor command" );
			// Sent with a one-byte zero payload; only the connection state is taken from the
			// reply.
			sendCommand( (byte)parms.PXCMDAUTOSETUP, data, data.Length, out retData, out connected );

			using ( MutexLock dLock = new MutexLock( m_dataLock ) )
			{
				if ( m_connected != connected )
				{
					m_EventLog.LogLine( "Send Auto Setup Command caused Connection to Change to " + (connected ? "Connected" : "Disconnected") );
					m_connected = connected;
				}
			}

			return;
		}

		private void powerCommand( byte a_pwrParm )  // (byte)parms.PXON or (byte)parms.PXOFF
		{
			byte[] retData;
			// The payload is the single power byte, so the request is 6 bytes; with set ID 1 and
			// power on it is AA 11 01 01 01 14, the last byte being 0x11+0x01+0x01+0x01.
			byte[] data = { a_pwrParm };
			bool connected = false;

			m_EventLog.LogLine( "Sending Monitor Power " + (a_pwrParm == (byte)parms.PXON ? "ON" : "OFF") + " command" );
			sendCommand( (byte)parms.PXCMDPOWER, data, data.Length, out retData, out connected );

			using ( MutexLock dLock = new MutexLock( m_dataLock ) )
			{
				if ( m_connected != connected )
				{
					m_EventLog.LogLine( "Send Monitor Power Command caused Connection to Change to " + (connected ? "Connected" : "Disconnected") );
					m_connected = connected;
					m_statusChanged = true;
				}

				if ( connected )
				{
					// The first reply payload byte is the power state the display reports; any
					// nonzero value counts as on.
					if ( retData.Length >= 1 )
					{
						bool power = retData[0] != 0;

						if ( m_power != power )
						{
							m_EventLog.LogLine( "Monitor Power Changed to " + (power ? "ON" : "OFF") );
							m_power = power;
							m_statusChanged = true;
						}
					}
				}
			}
		}

		private void volumeCommand( byte a_volParm ) // { 0 - 100% or 255 for read only }
		{
			byte[] retData = new byte[0];
			// For 0xFF the payload is empty, so the request only asks for the current level.
			byte[] data = a_volParm != 0xFF ? new byte[1] { a_volParm } : new byte[0];
			bool connected = false;

			if ( !m_power )
				return;

			if ( a_volParm != 0xFF )
				m_EventLog.LogLine( "Sending Set Monitor Volume to " + a_volParm.ToString() + " % command" );

			sendCommand( (byte)parms.PXCMDVOLUME, data, data.Length, out retData, out connected );

			using ( MutexLock dLock = new MutexLock( m_dataLock ) )
			{
				if ( m_connected != connected )
				{
					m_EventLog.LogLine( "Send Set Monitor Volume Command caused Connection to Change to " + (connected ? "Connected" : "Disconnected") );
					m_connected = connected;
					m_statusChanged = true;
				}

				if ( connected )
				{
					// The first reply payload byte is stored as the volume percent, whether the
					// level was set or only read.
					int volPercent = retData[0];

					if ( m_volPercent != volPercent )
					{
						m_EventLog.LogLine( "Monitor Volume Changed to " + volPercent.ToString() );
						m_volPercent = volPercent;
						m_statusChanged = true;
					}
				}
			}
		}

		private void onScreenDisplayCommand( byte a_OSDParm ) // { 0 = Off, 1 = On, 255 = Read Only }
		{
			byte[] retData;
			// 0xFF gives an empty payload, the read-only form that readStatus uses.
			byte[] data = a_OSDParm != 0xFF ? new byte[1] { a_OSDParm } : new byte[0];
			bool connected = false;

			if ( !m_power )
				return;

			if ( data.Length != 0 )
				m_EventLog.LogLine( "Sending Set Monitor On Screen Display to " + (a_OSDParm == (byte)parms.PXON ? "ON" : "OFF") + " command" );

			sendCommand( (byte)parms.PXCMDOSD, data, data.Length, out retData, out connected );

			using ( MutexLock dLock = new MutexLock( m_dataLock ) )
			{
				if ( m_connected != connected )
				{
					m_EventLog.LogLine( "Send Set Monitor On Screen Display Command caused Connection to Change to " + (connected ? "Connected" : "Disconnected") );
					m_connected = connected;
					m_statusChanged = true;
				}

				if ( connected )
				{
					if ( retData.Length >= 1 )
					{
						bool OSD = retData[0] != 0;

						if ( m_OSD != OSD )
						{
							m_EventLog.LogLine( "Monitor On Screen Display Changed to " + (OSD ? "ON" : "OFF") );
							m_OSD = OSD;
							m_statusChanged = true;
						}
					}
				}
			}
		}

		private void sendMonitorInput( MonitorVideoInput a_input )
		{
			byte[] retData;
			byte[] data;
			byte source;
			bool connected = false;

			if ( !m_power )
				return;

			// Inputs with no table entry are logged and not sent.
			if ( !m_inputs.TryGetValue( a_input, out source ) )
			{
				m_EventLog.LogLine( "? - Error - Trying to Set Monitor Source to Invalid Input " + a_input.ToString() );
				return;
			}

			m_EventLog.LogLine( "Sending Set Monitor Input to " + a_input.ToString() + " command" );

			data = new byte[1] { source };
			sendCommand( (byte)parms.PXCMDSOURCE, data, data.Length, out retData, out connected );

			using ( MutexLock dLock = new MutexLock( m_dataLock ) )
			{
				if ( m_connected != connected )
				{
					m_EventLog.LogLine( "Send Set Monitor Input Command caused Connection to Change to " + (connected ? "Connected" : "Disconnected") );
					m_connected = connected;
				}

				if ( connected )
				{
					// The reply's first payload byte is the source now active; it is mapped back
					// through the table, and an unknown code leaves m_monitorInput unchanged.
					byte src = retData[0];

					if ( m_inputs.ContainsValue( src ) )
					{
						MonitorVideoInput monitorInput = 0;
						foreach ( KeyValuePair<MonitorVideoInput, byte> item in m_inputs )
						{
							if ( item.Value == src )
								monitorInput = item.Key;
						}

						if ( m_monitorInput != monitorInput )
						{
							m_EventLog.LogLine( "Monitor Input Changed to " + monitorInput.ToString() );
							m_monitorInput = monitorInput;
							m_statusChanged = true;
						}
					}
				}
			}
		}

		/// <summary>
		/// Pack = 1 keeps the four header bytes contiguous, so Marshal.SizeOf gives 4 and the
		/// struct can be copied directly to and from the wire bytes.
		/// </summary>
		[StructLayout( LayoutKind.Sequential, Pack = 1 )]
		private struct PXHdr
		{
			public byte header;
			public byte cmd;
			public byte id;
			public byte dataLen;
		};

		/// <summary>
		/// The leading six bytes of every reply: the header, whose command byte must be 0xFF, then
		/// the ACK/NAK byte and the command being answered; the reply's own data follows.
		/// </summary>
		private struct PXRsp
		{
			public PXHdr hdr;
			public byte ackNak;
			public byte rspCmd;
		};

		/// <summary>
		/// Layout of the status reply's payload, one byte per field in this order; readStatus uses
		/// only power, volume and input.
		/// </summary>
		private struct PXStatus
		{
			public byte statusPower;
			public byte statusVolume;
			public byte statusMute;
			public byte statusInput;
			public byte statusAspect;
			public byte statusOnTimeSet;
			public byte statusOffTimeSet;
		}

		protected override void readStatus()
		{
			byte[] retData;
			byte[] data = new byte[0];
			bool connected = false;

			// A nonzero result means the write failed, the reply was short, the checksum was wrong
			// or the reply was not an ACK for this command; the cached state is then left as it
			// was.
			if ( sendCommand( (byte)parms.PXCMDSTATUS, data, 0, out retData, out connected ) != 0 )
				return;
			if ( !connected )
				return;

			// retData starts just after the ACK and the command echo, so its byte 0 is the power
			// field.
			PXStatus status = Utilities.loadStructFromArray<PXStatus>( retData, 0 );

			using ( MutexLock dLock = new MutexLock( m_dataLock ) )
			{
				m_connected = connected;
				m_power = (status.statusPower != (byte)parms.PXOFF);
				m_volPercent = status.statusVolume;

				byte input = status.statusInput;

				if ( m_inputs.ContainsValue( input ) )
				{
					MonitorVideoInput monInput = 0;
					foreach ( KeyValuePair<MonitorVideoInput, byte> item in m_inputs )
					{
						if ( item.Value == input )
						{
							monInput = item.Key;
							break;
						}
					}
					m_monitorInput = monInput;
				}

				// Set on every successful read, even if no field changed.
				m_statusChanged = true;
			}

			// Runs after the lock is released; onScreenDisplayCommand takes m_dataLock itself,
			// does nothing while power is off, and otherwise sends the read-only OSD query.
			onScreenDisplayCommand( 0xFF );
		}

		private int sendCommand( byte a_cmd, byte[] a_data, int a_dataLen, out byte[] a_retData, out bool a_connected )
		{
			int status = 0;
			// The length is the payload (reduced modulo 256 so it fits the one-byte length field),
			// plus the 4-byte header, plus one checksum byte.
			int msgLen = ((a_dataLen = a_dataLen % 0x100) + Marshal.SizeOf( typeof( PXHdr ) ) + 1); // +1 for the Checksum
			byte[] msg = new byte[msgLen];
			PXHdr hdr;
			a_retData = new byte[0];
			a_connected = false;

			hdr.cmd = a_cmd;
			hdr.header = (byte)parms.PXHEADER;
			hdr.dataLen = (byte)a_dataLen;

			using ( MutexLock dLock = new MutexLock( m_dataLock ) )
			{
				hdr.id = (byte)m_setID;
			}

			byte[] hdrArray = Utilities.loadArrayFromStruct<PXHdr>( hdr );

			Array.Copy( hdrArray, msg, hdrArray.Length );
			if ( a_dataLen > 0 )
				Array.Copy( a_data, 0, msg, hdrArray.Length, a_dataLen );

			// The checksum covers every byte before it except the 0xAA header byte.
			msg[msgLen - 1] = getCheckSum( msg, msgLen - 1 );  // Put CheckSum at the end.

			byte a_setId = 0;
			bool a_good = false;
			using ( MutexLock xmitLock = new MutexLock( m_xmitLock ) )
			{
				// Stale input is discarded so the reply read next belongs to this request.
				m_serialPort.DiscardInBuffer();
				if ( !m_serialPort.Write( msg, 0, msgLen ) )
					return -1;

				// The reply is read while the transmit lock is still held, so no other thread's
				// request can fall between this write and its response.
				status = readResponse( out a_setId, a_cmd, out a_good, out a_retData );

				if ( ((status == 0) & a_good) )
					a_connected = true;

				// The 250 ms pause is taken inside the lock, which spaces consecutive commands on
				// the line.
				Thread.Sleep( (int)parms.COMMANDINTERVAL );
			}

			// Returns 0 on success, -1 if the write fails or the reply is short, -2 on a bad
			// checksum and -4 if the reply is not an ACK for a_cmd; a_connected is true only for
			// 0.
			return status;
		}

		private int readResponse( out byte a_setId, byte a_cmd, out bool a_good, out byte[] a_data )
		{
			int hdrLen = Marshal.SizeOf( typeof( PXHdr ) );
			// Sized for a 255-byte length field plus the header and checksum, so any announced
			// length fits.
			byte[] buf = new byte[256 + hdrLen + 2];  // Maximum possible response message.
			PXHdr hdr;
			PXRsp rsp;
			int bytesRead = 0;
			int totalBytesRead = 0;

			a_setId = 0;
			a_good = false;
			a_data = new byte[0];

			// Read the Header
			bytesRead = m_serialPort.Read( buf, 0, (hdrLen + 1) );
			totalBytesRead += bytesRead;
			if ( bytesRead != (hdrLen + 1) )
				return -1;

			// The length field counts the ACK/NAK byte, the command echo and the data. The first
			// read already took the ACK/NAK byte, so the second read of dataLen bytes ends on the
			// checksum. A volume reply with dataLen 3 is 8 bytes: header, ACK, 0x12, level,
			// checksum.
			hdr = Utilities.loadStructFromArray<PXHdr>( buf, 0 );

			if ( hdr.dataLen > 0 )
			{
				// Read the Data
				bytesRead = m_serialPort.Read( buf, (Marshal.SizeOf( typeof( PXHdr ) ) + 1), hdr.dataLen );
				totalBytesRead += bytesRead;
			}

			// The checksum is the last byte read and must equal the sum of every byte before it
			// after the 0xAA header.
			if ( bytesRead != hdr.dataLen )
				return -1;

			// Read the checksum
			if ( getCheckSum( buf, totalBytesRead - 1 ) != buf[totalBytesRead - 1] )
				return -2;

			rsp = Utilities.loadStructFromArray<PXRsp>( buf, 0 );

			// Validate integrity of message
			if ( (rsp.hdr.cmd != (byte)parms.PXRSPCMD) | (rsp.rspCmd != a_cmd) | (rsp.ackNak != (byte)parms.PXACK) )
				return -4;

			// Removes the ACK/NAK and the command echo from the counted length; in the 8-byte
			// volume example this leaves 1 data byte, copied from offset 6.
			int dataLen = (int)rsp.hdr.dataLen - 2;  // 'Data' present after Response message by byte length of -2
			a_data = new byte[dataLen];
			Array.Copy( buf, Marshal.SizeOf( typeof( PXRsp ) ), a_data, 0, dataLen );

			a_setId = rsp.hdr.id;
			a_good = true;
			return 0;
		}

		private byte getCheckSum( byte[] a_buf, int a_dataLen )
		{
			byte checksum = 0;

			// Starting at index 1 skips the 0xAA header byte; the byte sum wraps modulo 256.
			for ( int i = 1; i < a_dataLen; i++ )
				checksum += a_buf[i];

			return checksum;
		}

		/// <summary>
		/// COMMANDINTERVAL is the pause in sendCommand, PXON and PXOFF are payload values, and the
		/// PXSRC codes are source selections.
		/// </summary>
		private enum parms // Parameters... 
		{
			COMMANDINTERVAL = 250, // MILLISECONDS
			PXHEADER = 0xAA,
			PXRSPCMD = 0xFF,
			PXACK = 0x41,	// 'A'
			PXNAK = 0x4E,	// 'N'
			PXCMDSTATUS = 0x00,
			PXCMDPOWER = 0x11,
			PXCMDVOLUME = 0x12,
			PXCMDSOURCE = 0x14,
			PXCMDAUTOSETUP = 0x3D,
			PXCMDOSD = 0x70,	// 'p'.
			PXON = 0x01,
			PXOFF = 0x00,
			PXSRCVGA = 0x14,
			PXSRCCOMPOSITE = 0x1E,
			PXSRCDVI = 0x18,
			PXSRCAV = 0x0C,
			PXSRCSVIDEO = 0x04,
			PXSRCCOMPONENT = 0x08,
			PXSRCDVIHD = 0x1F
		};

		/// <summary>
		/// Serializes each request/response exchange on the port; it is separate from m_dataLock,
		/// which guards the cached state.
		/// </summary>
		private Mutex m_xmitLock;
		private Dictionary<MonitorVideoInput, byte> m_inputs;
		#endregion End Private Methods
	}
}

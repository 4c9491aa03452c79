/*
 * Drives a display over a serial port with a text protocol. Each request is a four-letter command
 * followed by a value or "?", padded with spaces to eight characters and ended with a carriage
 * return, and each reply is one line ended by a carriage return. Setters send the value, then
 * query again so the cached state reflects what the display reports, while readStatus polls one
 * item per call in turn. All exchanges go through sendCommand under m_xmitLock, and the
 * connection, power, volume and input fields are updated under m_dataLock, with m_statusChanged
 * raised on any change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.IO.Ports;
using ContentManager.DataModel;

namespace ZalvaTro.MonitorControl
{
	public class SharpAquosLCDXX65UMonitorControl : MonitorControl
	{
		#region Constructors
		/// <summary>
		/// Opens the port at 9600 baud, 8 data bits, no parity and one stop bit; the set ID is
		/// stored but never placed in a request.
		/// </summary>
		public SharpAquosLCDXX65UMonitorControl( string a_portName, int a_setID, string a_logDir, Action a_callback )
			: base( a_portName, (int)baud.baud_9600, (int)dataBits.bits_8, Parity.None, StopBits.One, 1000, a_logDir, a_callback )
		{
			m_xmitLock = new Mutex();

			m_setID = a_setID; // Not Used.

			// These strings are sent verbatim, and PXON's first character is also what
			// powerCommand compares the reply against.
			PXON = "1";
			PXOFF = "0";
			PXQUERY = "?";
			PXCMDPOWER = "POWR";
			PXCMDVOLUME = "VOLM";
			PXCMDSOURCE = "IAVD";
			PXCMDINPUT1 = "INP1";
			PXCMDINPUT2 = "INP2";

			m_inputs = loadInputs();

			m_readState = 0;
			m_OSD = false; // Does not support OSD readback, initialization done in base class.

			// The queries run in this order because the volume and input queries are skipped
			// unless the power query found the display on.
			if ( isOpen() )
			{	// Set into readable mode.
				powerCommand( 0xFF );
				volumeCommand( 0xFF );
				readInput();

				m_noStatus = false;
			}
		}

		#endregion End Constructors

		#region Public Methods
		public override bool isInputAvailable( MonitorVideoInput a_input )
		{
			if ( m_inputs.ContainsKey( a_input ) )
				return true;
			return false;
		}

		public override void closeMonitor()
		{
			ShutDown();
		}

		#endregion End Public Methods

		#region Private Methods
		protected override void monitorSetPower( int a_val )
		{
			powerCommand( (byte)a_val );
		}

		protected override void monitorSetInput( int a_val )
		{
			inputCommand( (MonitorVideoInput)a_val );
		}

		protected override void monitorSetOSD( int a_val )
		{
			// Sharp LCD doesn't support OSD command...
		}

		protected override void monitorSetVolume( int a_val )
		{
			volumeCommand( (byte)a_val );
		}

		protected override void monitorAutoSetup( int a_val )
		{
			// Sharp LCD doesn't support Auto Setup command..
		}

		protected override void readStatus()
		{
			// Post-increment and then modulo 3 cycle the state through 0, 1, 2, 0, so each poll
			// makes at most one query.
			int state = m_readState++;
			switch ( state )
			{
				case 0:
					powerCommand( 0xFF ); // Query the state.
					break;
				case 1:
					// If power is on, query it's bits too...
					if ( m_power )
						volumeCommand( 0xFF ); // Query the state.
					break;
				case 2:
					// Query Inputs from the monitor..
					if ( m_power )
						readInput();
					break;
			};
			m_readState %= 3;
		}

		private void sendCommand( string a_cmd, string a_data, out string a_retData, out bool a_connected )
		{
			a_connected = false;
			string data = a_cmd + a_data;
			// Padded to eight characters, so command POWR with value 1 becomes "POWR1   " followed
			// by a carriage return.
			while ( data.Length < 8 )
				data += " ";

			data += "\r";

			using ( MutexLock xmitLock = new MutexLock( m_xmitLock ) )
			{
				m_serialPort.DiscardInBuffer();
				m_serialPort.Write( data );

				// The reply is read under the transmit lock so it pairs with this request;
				// readLine's result code is not used, only a_connected and the text.
				readLine( out a_retData, out a_connected );
				Thread.Sleep( (int)parms.COMMANDINTERVAL );
			}
		}

		private void powerCommand( byte a_pwrParm ) // 0 OFF 1 ON 0xFF Read
		{
			string retData;
			bool connected;

			string data = PXQUERY;

			if ( a_pwrParm != 0xFF )
			{
				m_EventLog.LogLine( "Sending Monitor Power " + (a_pwrParm != 0 ? "ON" : "OFF") + "Command" );
				// 0 sends "0"; any other value except 0xFF sends "1".
				data = (a_pwrParm == 0 ? PXOFF : PXON);
			}

			sendCommand( PXCMDPOWER, data, out retData, out connected );

			// After a successful set, the state is taken from a follow-up query rather than from
			// the set's reply.
			if ( ((a_pwrParm != 0xFF) & connected) ) // Executed write-only command/ requery status.
				sendCommand( PXCMDPOWER, PXQUERY, out retData, out connected );

			using ( MutexLock dLock = new MutexLock( m_dataLock ) )
			{
				if ( connected != m_connected )
				{
					m_EventLog.LogLine( "Send Monitor Power Command caused Connection to Change to " + (connected ? "TRUE" : "FALSE") );
					m_connected = connected;
					m_statusChanged = true;
				}

				// A rejected query leaves "ERR\r" in retData with connected true, and that reply
				// is not parsed as a power state.
				if ( connected && retData != "ERR\r" )
				{
					// Only the first character counts: "1" means on, anything else means off.
					char pwrChar = (retData[0]);
					char pwrOnChar = PXON[0];

					bool power = (pwrChar == pwrOnChar);

					if ( m_power != power )
					{
						m_EventLog.LogLine( "Monitor Power Changed to " + (power ? "ON" : "OFF") );
						m_power = power;
						m_statusChanged = true;
					}
				}
			}
		}

		private void volumeCommand( byte a_vol ) // 0 - 100%
		{
			string retData;
			bool connected;

			string data = PXQUERY;

			if ( !m_power )
				return;

			if ( a_vol != 0xFF )
			{
				m_EventLog.LogLine( "Sending Monitor Volumne Command to Stet Volume " + a_vol.ToString() + "%" );
				// Scales percent to the display's 0–60 range, truncating, as two digits: 50% sends
				// "30", and 33% sends "19" because 33*60/100 = 19.
				data = (a_vol * 60 / 100).ToString( "D2" );
			}

			sendCommand( PXCMDVOLUME, data, out retData, out connected );

			if ( ((a_vol != 0xFF) & connected) ) // Executed write-only command/ requery status.
				sendCommand( PXCMDVOLUME, PXQUERY, out retData, out connected );

			using ( MutexLock dLock = new MutexLock( m_dataLock ) )
			{
				if ( connected != m_connected )
				{
					m_EventLog.LogLine( "Send Monitor Power Command caused Connection to Change to " + (connected ? "TRUE" : "FALSE") );
					m_connected = connected;
					m_statusChanged = true;
				}

				if ( connected )
				{
					int vol = 0;
					if ( Int32.TryParse( retData.Trim(), out vol ) )
					{
						// Scales back to percent, truncating: a reply of 30 gives 50, but 19 gives
						// 31, so a set of 33% reads back as 31%. A reply that does not parse,
						// including ERR, leaves the volume unchanged.
						vol = (vol * 100 / 60);
						if ( m_volPercent != vol )
						{
							m_EventLog.LogLine( "Monitor Volume Changed to " + vol.ToString( "D2" ) + "%" );
							m_volPercent = vol;
							m_statusChanged = true;
						}
					}
				}
			}
		}

		private void inputCommand( MonitorVideoInput a_input )
		{
			if ( !m_power )
				return;

			string retData;
			bool connected;
			byte[] input;

			// Each entry holds the IAVD value first; entries of length two add a sub-selection
			// value sent with INP1 or INP2, chosen by that first value.
			if ( !m_inputs.TryGetValue( a_input, out input ) )
				return;

			m_EventLog.LogLine( "Sending Monitor Input Command to set Input " + a_input.ToString() );

			// For example, DVI02 {2,2} sends IAVD with 2, then INP2 with 2, and readInput then
			// queries again.
			sendCommand( PXCMDSOURCE, input[0].ToString( "D1" ), out retData, out connected );

			if ( connected && input.Length > 1 ) // Secondary input selection Request...
			{
				string inpCmd = ((input[0] == 1) ? PXCMDINPUT1 : PXCMDINPUT2);
				sendCommand( inpCmd, input[1].ToString( "D1" ), out retData, out connected );
			}

			if ( connected )
			{
				// The cached input comes from a fresh query, whose result also becomes the
				// connection state.
				connected = readInput();
			}

			using ( MutexLock dLock = new MutexLock( m_dataLock ) )
			{
				if ( connected != m_connected )
				{
					m_EventLog.LogLine( "Send Monitor Input Command caused Connection to Change to " + (connected ? "TRUE" : "FALSE") );
					m_connected = connected;
					m_statusChanged = true;
				}
			}
		}

		private bool readInput()
		{
			string retData;
			string retDataSec;
			bool connected;
			byte[] tInput = new byte[1];
			int tLen = 1;

			// Returns true without a change when power is off or the display answers ERR; returns
			// false only when a query gets no well-formed reply.
			if ( !m_power )
				return true;

			sendCommand( PXCMDSOURCE, PXQUERY, out retData, out connected );
			if ( !connected )
				return false;
			if ( retData == "ERR\r" )
				return true;

			// The first reply character is a digit; subtracting 48, the code of '0', gives its
			// value, so "2" becomes 2.
			tInput[0] = Convert.ToByte( retData[0] );
			tInput[0] -= 48;

			// Main values 1 and 2 carry a sub-selection, read from INP1 or INP2 respectively.
			if ( tInput[0] == 1 ) // Query secondary input
			{  // Query the Secondary Input...
				sendCommand( PXCMDINPUT1, PXQUERY, out retDataSec, out connected );
				if ( !connected )
					return false;

				tInput = new byte[] { tInput[0], Convert.ToByte( retDataSec[0] ) };
				tInput[1] -= 48;
				tLen = 2;
			}

			if ( tInput[0] == 2 ) // Query secondary input
			{  // Query the Secondary Input...
				sendCommand( PXCMDINPUT2, PXQUERY, out retDataSec, out connected );
				if ( !connected )
					return false;

				tInput = new byte[] { tInput[0], Convert.ToByte( retDataSec[0] ) };
				tInput[1] -= 48;
				tLen = 2;
			}
			MonitorVideoInput input = 0;

			// Matches the entry with the same length and digits, so main 2 with sub 3 gives VGA03;
			// when nothing matches, input stays at the enum's zero value and is still stored.
			foreach ( KeyValuePair<MonitorVideoInput, byte[]> item in m_inputs )
			{
				if ( item.Value.Length == tLen )
				{
					if ( item.Value[0] == tInput[0] )
					{
						if ( tLen > 1 )
						{
							if ( item.Value[1] == tInput[1] )
							{	// Both Main and Secondary Input Match...
								input = item.Key;
								break;
							}
						}
						else
						{	// Only compared the Main Input...
							input = item.Key;
							break;
						}
					}
				}
			}

			using ( MutexLock dLock = new MutexLock( m_dataLock ) )
			{
				if ( connected != m_connected )
				{
					m_EventLog.LogLine( "Send Monitor Input Query Command caused Connection to Change to " + connected.ToString() );
					m_connected = connected;
					m_statusChanged = true;
				}

				if ( m_monitorInput != input )
				{
					m_EventLog.LogLine( "Monitor Input Changed to " + input.ToString() );
					m_monitorInput = input;
					m_statusChanged = true;
				}
			}

			return true;
		}

		/// <summary>
		/// Returns 0 on a normal reply with its trailing carriage return removed, and -2 on
		/// "ERR\r", which is kept unstripped with a_connected true. Returns -1 if the line is empty
		/// or lacks the carriage return, and a_connected then stays false.
		/// </summary>
		private int readLine( out string a_retData, out bool a_connected )
		{
			a_connected = false;
			a_retData = m_serialPort.ReadLine( false );

			if ( a_retData.Length == 0 )
				return -1;
			if ( a_retData[a_retData.Length - 1] != '\r' )
				return -1;

			a_connected = true;

			if ( a_retData == "ERR\r" )
				return -2;

			a_retData = a_retData.Substring( 0, a_retData.Length - 1 );

			return 0;
		}

		/// <summary>
		/// No two entries share the same digits, so readInput's reverse lookup finds at most one
		/// input.
		/// </summary>
		private Dictionary<MonitorVideoInput, byte[]> loadInputs()
		{
			Dictionary<MonitorVideoInput, byte[]> inputs = new Dictionary<MonitorVideoInput, byte[]>();

			inputs.Add( MonitorVideoInput.DVI01, new byte[] { (byte)1, (byte)2 } );	// DVI Main.
			inputs.Add( MonitorVideoInput.DVI02, new byte[] { (byte)2, (byte)2 } ); // DVI Sub.
			inputs.Add( MonitorVideoInput.Composite01, new byte[] { (byte)1, (byte)1 } ); // Composite Main.
			inputs.Add( MonitorVideoInput.VGA03, new byte[] { (byte)2, (byte)3 } ); // Laptop Sub.
			inputs.Add( MonitorVideoInput.SVideo01, new byte[] { (byte)3 } );	  // S-Video.
			inputs.Add( MonitorVideoInput.DVI03, new byte[] { (byte)4 } );	  // DVI HD
			inputs.Add( MonitorVideoInput.VGA01, new byte[] { (byte)6 } );		  // VGA
			inputs.Add( MonitorVideoInput.VGA02, new byte[] { (byte)5 } );	  // VGA Sub
			inputs.Add( MonitorVideoInput.Component01, new byte[] { (byte)7 } );  // Component
			inputs.Add( MonitorVideoInput.DVI04, new byte[] { (byte)8 } );	  // DVI SUB
			inputs.Add( MonitorVideoInput.HDMI01, new byte[] { (byte)9 } );		  // HDMI

			return inputs;
		}

		private enum parms // Parameters... 
		{
			/// <summary>
			/// The pause after every exchange in sendCommand.
			/// </summary>
			COMMANDINTERVAL = 250, // MILLISECONDS
			CMDRSPWAIT = 5000,
		};

		private string PXON;
		private string PXOFF;
		private string PXQUERY;
		private string PXCMDPOWER;
		private string PXCMDVOLUME;
		private string PXCMDSOURCE;
		private string PXCMDINPUT1;
		private string PXCMDINPUT2;

		/// <summary>
		/// Serializes request/reply exchanges so concurrent commands cannot interleave on the port.
		/// </summary>
		private Mutex m_xmitLock;
		private Dictionary<MonitorVideoInput, byte[]> m_inputs;
		/// <summary>
		/// The next query step for readStatus, which is 0, 1 or 2 after each call.
		/// </summary>
		private int m_readState;


		#endregion End Private Methods

	}
}

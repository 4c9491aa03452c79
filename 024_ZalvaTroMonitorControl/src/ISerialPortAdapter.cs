using System;

namespace ZalvaTro.MonitorControl
{
    /// <summary>
    /// The link a MonitorSerialPort talks over in place of its serial device, once
    /// MonitorSerialPort.AdapterFactory is set: a stand-in display or another transport.
    /// </summary>
    public interface ISerialPortAdapter
    {
        void Open();
        void Close();
        bool IsOpen { get; }
        /// <summary>
        /// Reads up to a_count bytes, at least one; throws TimeoutException when nothing arrives
        /// within the port's ReadTimeout.
        /// </summary>
        int Read(byte[] a_data, int a_offset, int a_count);
        void Write(byte[] a_data, int a_offset, int a_count);
        void DiscardInBuffer();
    }
}

using System;

namespace ZalvaTro.MonitorControl
{
    /// <summary>
    /// Routes the port's traffic through an ISerialPortAdapter when AdapterFactory is set when the
    /// port opens; otherwise the serial device is used as before.
    /// </summary>
    public partial class MonitorSerialPort
    {
        /// <summary>
        /// Makes the link for a port about to open (its PortName, ReadTimeout... are set). Null:
        /// the serial device.
        /// </summary>
        public static Func<MonitorSerialPort, ISerialPortAdapter> AdapterFactory { get; set; }

        protected ISerialPortAdapter m_adapter;

        public new bool IsOpen
        {
            get
            {
                return m_adapter != null ? m_adapter.IsOpen : base.IsOpen;
            }
        }

        public new void DiscardInBuffer()
        {
            if (m_adapter != null)
                m_adapter.DiscardInBuffer();
            else
                base.DiscardInBuffer();
        }

        public new int ReadChar()
        {
            if (m_adapter == null)
                return base.ReadChar();

            byte[] oneByte = new byte[1];
            m_adapter.Read(oneByte, 0, 1);
            return oneByte[0];
        }

        public new void Close()
        {
            if (m_adapter != null)
                m_adapter.Close();
            base.Close();
        }

        private void openPort()
        {
            Func<MonitorSerialPort, ISerialPortAdapter> factory = AdapterFactory;
            if (factory == null)
            {
                Open();
                return;
            }
            m_adapter = factory(this);
            m_adapter.Open();
        }

        private int readPort(byte[] a_data, int a_offset, int a_count)
        {
            return m_adapter != null ? m_adapter.Read(a_data, a_offset, a_count) : base.Read(a_data, a_offset, a_count);
        }

        private void writePort(byte[] a_data, int a_offset, int a_count)
        {
            if (m_adapter != null)
                m_adapter.Write(a_data, a_offset, a_count);
            else
                base.Write(a_data, a_offset, a_count);
        }
    }
}

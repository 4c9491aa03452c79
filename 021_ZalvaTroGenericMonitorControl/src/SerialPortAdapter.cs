using System.IO.Ports;

namespace ZalvaTro.GenericMonitorControl
{
    /// <summary>
    /// ISerialPortAdapter over a MonitorSerialPort. Initialize opens the port with the given line
    /// settings and reports whether it is open.
    /// </summary>
    public class SerialPortAdapter : ISerialPortAdapter
    {
        private MonitorSerialPort? _serialPort;

        public bool Initialize(string portName, int baud, int dataBitsCount, Parity parity, StopBits stopBits, int readTimeout, int writeTimeout, int readWait)
        {
            _serialPort = new MonitorSerialPort(portName, readWait)
            {
                BaudRate = baud,
                DataBits = dataBitsCount,
                Parity = parity,
                StopBits = stopBits,
                ReadTimeout = readTimeout,
                WriteTimeout = writeTimeout
            };
            _serialPort.OpenWithRetry();
            return _serialPort.IsOpen;
        }

        public int Read(byte[] data, int offset, int len)
        {
            return _serialPort?.Read(data, offset, len) ?? 0;
        }

        public bool Write(byte[] data, int offset, int len)
        {
            return _serialPort?.Write(data, offset, len) ?? false;
        }

        public void Dispose()
        {
            _serialPort?.Dispose();
            _serialPort = null;
        }
    }
}

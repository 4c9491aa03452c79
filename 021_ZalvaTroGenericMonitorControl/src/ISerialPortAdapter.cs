using System;
using System.IO.Ports;

namespace ZalvaTro.GenericMonitorControl
{
    /// <summary>
    /// The serial link the monitor control talks over: a real serial port or a stand-in.
    /// </summary>
    public interface ISerialPortAdapter : IDisposable
    {
        bool Initialize(string portName, int baud, int dataBitsCount, Parity parity, StopBits stopBits, int readTimeout, int writeTimeout, int readWait);
        int Read(byte[] data, int offset, int len);
        bool Write(byte[] data, int offset, int len);
    }
}

/*
 * Adds to SerialPort a closed-port check on reads and writes, a fixed sleep before each read, and
 * an open that keeps retrying. Read sleeps for the configured readWait, then repeatedly calls the
 * base Read until the expected count arrives or a timeout ends the loop. OpenWithRetry keeps
 * retrying on access and invalid-state errors for a time limit, and logs rather than throws the
 * final failure.
 */
using System;
using System.IO.Ports;
using System.Threading;

namespace ZalvaTro.GenericMonitorControl
{
    public class MonitorSerialPort : SerialPort
    {
        private readonly string _portName;
        private readonly int _readWait;

        public MonitorSerialPort(string portName, int readWait)
            : base(portName)
        {
            _portName = portName;
            _readWait = readWait;
        }

        /// <summary>
        /// Returns 0 when the port is closed, -1 after logging any non-timeout failure, and
        /// otherwise the number of bytes read, which is fewer than expected if a timeout occurs. An
        /// expectedLen of -1 means read up to 255 bytes.
        /// </summary>
        public int Read(byte[] data, int offset, int expectedLen)
        {
            if (!IsOpen)
            {
                return 0;
            }

            int maxResponseLen = 255;
            if (expectedLen == -1)
                expectedLen = maxResponseLen;

            // Use a "wait interval" to wait before attempting to read
            Thread.Sleep(_readWait);
            int readLen = 0;
            // The base Read waits until at least one byte is available or ReadTimeout passes. A
            // TimeoutException therefore ends the loop and keeps the partial count already read.
            while (readLen < expectedLen)
            {
                try
                {
                    // The count requested is expectedLen minus what has been read,
                    // so data must have room for offset + expectedLen bytes.
                    int len = base.Read(data, offset + readLen, expectedLen - readLen);
                    readLen += len;
                }
                catch (TimeoutException)
                {
                    break;
                }
                catch (Exception ex)
                {
                    Utilities.Log($"Failed to read from COM port {_portName}: {ex.Message}", Base.LogLevel.Error);
                    return -1;
                }
            }

            return readLen;
        }

        /// <summary>
        /// Returns false without writing when the port is closed; exceptions from the base Write
        /// propagate, so true only means the base call returned.
        /// </summary>
        public bool Write(byte[] data, int offset, int len)
        {
            if (!IsOpen)
            {
                return false;
            }

            base.Write(data, offset, len);

            return true;
        }

        /// <summary>
        /// timeOut is in seconds. UnauthorizedAccessException and InvalidOperationException are
        /// retried once per second until the deadline, while any other exception stops immediately.
        /// The last failure is logged at Error but never thrown, so callers must check IsOpen
        /// themselves.
        /// </summary>
        public void OpenWithRetry(int timeOut = 30)
        {
            var finalTime = DateTime.Now.AddSeconds(timeOut);
            Exception ex = null;
            string msg = null;
            while (DateTime.Now < finalTime)
            {
                // Reset on every pass so that a successful Open after earlier failures leaves ex
                // null and skips the final error log.
                ex = null;
                try
                {
                    Open();
                }
                catch (UnauthorizedAccessException e)
                {
                    ex = e;
                    msg = "MonitorSerialPort: UnauthorizedAccessException when attempting to open serial port.";
                    Utilities.LogException(msg, e, ZalvaTro.Base.LogLevel.Debug);
                    System.Threading.Thread.Sleep(1000);
                    continue;
                }
                catch (InvalidOperationException e)
                {
                    ex = e;
                    msg = "MonitorSerialPort: InvalidOperationException when attempting to open serial port.";
                    Utilities.LogException(msg, ex, ZalvaTro.Base.LogLevel.Debug);
                    System.Threading.Thread.Sleep(1000);
                    continue;
                }
                catch (Exception e)
                {
                    msg = "MonitorSerialPort: Error attempting to open serial port";
                    ex = e;
                }
                break;
            }

            if (ex != null)
            {
                Utilities.LogException(msg, ex, ZalvaTro.Base.LogLevel.Error);
            }
        }
    }
}

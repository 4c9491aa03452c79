using static Logging;
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace ZalvaTro.MonitorControl
{
    /// <summary>
    /// SerialPort that copies every byte read or written to a binary data log. The data log exists
    /// only once OpenAndInitLog has opened the port.
    /// </summary>
    public partial class MonitorSerialPort : System.IO.Ports.SerialPort
    {
        /// <summary>
        /// port name
        /// </summary>
        protected string m_portName;
        /// <summary>
        /// log directory
        /// </summary>
        protected string m_logDir;
        /// <summary>
        /// log file name
        /// </summary>
        protected string m_logName;
        /// <summary>
        /// log file extension
        /// </summary>
        protected string m_logExt;
        /// <summary>
        /// data log
        /// </summary>
        protected BinaryLog m_dataLog;


        /// <summary>
        /// The name given at construction, kept apart from the base PortName.
        /// </summary>
        public string portName
        {
            get
            {
                return m_portName;
            }
        }

        /// <summary>
        /// inherited from SerialPort
        /// </summary>
        /// <param name="a_portName">port name COM#</param>
        /// <param name="a_logDir">logging directory</param>
        public MonitorSerialPort(string a_portName, string a_logDir) : base(a_portName)
        {
            // The log file name and extension are fixed, so every instance writes to the same log
            // name inside its own directory.
            m_portName = a_portName;
            m_logDir = a_logDir;
            m_logName = "MonitorRS232";
            m_logExt = ".txt";
            
        }
        /// <summary>
        /// closes the port and the logs
        /// </summary>
        public void Finish()
        {
            // Shut down the data log
            if (m_dataLog != null)
                m_dataLog.closeLog();
            // Close the serial port
            Close();
        }
        /// <summary>
        /// Reads a number of bytes from the serial port
        /// </summary>
        /// <param name="a_data">data to read</param>
        /// <param name="a_offset">read offset</param>
        /// <param name="a_len">number of bytes to read</param>
        /// <returns>number of bytes read, -1 on error</returns>
        public int Read(byte[] a_data, int a_offset, int a_len)
        {
            // Loops because a single base Read can return fewer bytes than asked for.
            int bytesRead = 0;
            bool timedOut = false;

            while (bytesRead < a_len && !timedOut)
            {
                try
                {
                    // Read the bytes from the port
                    int count = readPort(a_data, a_offset + bytesRead, a_len - bytesRead);

                    bytesRead += count;
                }
                catch (Exception e)
                {
                    // A timeout ends the loop and returns the partial count. Any other exception
                    // returns -1 at once and discards bytes already read.
                    if (e.Message.Contains("The operation has timed out")) 
                        timedOut = true;
                    else
                        return -1;                                        
                }
            }
            // Nothing is logged when no bytes arrived, including after a timeout with no data.
            if (bytesRead > 0)
                m_dataLog.logDat(false, a_data, a_offset, bytesRead);

            return bytesRead;
        }
        /// <summary>
        /// Reads a line (terminated by CR and/or LF, or until a read times out)
        /// </summary>
        /// <returns>the read line</returns>
        public string ReadLine(bool a_bothLFAndCR)
        {
            // Built one character at a time with ReadChar, so ReadTimeout applies to each
            // character, not to the whole line.
            string line = string.Empty;
            bool foundCR = false;
            bool foundLF = false;
            while (true)
            {
                try
                {
                    // Read one character
                    char onechar = (char)(ReadChar());

                    // Add it to the line that we are reading
                    char[] charArray = new char[] { onechar };
                    line += new string(charArray);

                    // If we have found the carriage return tell the 
                    // Read function to return
                    if (onechar == '\r')
                    {
                        foundCR = true;
                        // With a_bothLFAndCR the line ends only once both CR and LF have been
                        // seen, in either order. Otherwise it ends at the first of them.
                        if (!a_bothLFAndCR || foundLF)
                            break;
                    }
                    if (onechar == '\n')
                    {
                        foundLF = true;
                        if (!a_bothLFAndCR || foundCR)
                            break;
                    }
                }
                catch
                {
                    // Any read failure, usually a timeout, ends the line and returns what was read
                    // so far, with no terminator.
                    break;
                }
            }
            // If we did read some characters log it to the data log
            if (line.Length > 0)
            {
                // The returned line keeps its CR and LF characters.
                byte[] charData = Utilities.stringToByteArray(line);
                m_dataLog.logDat(false, charData, 0, charData.Length);
            }

            return line;
        }
        /// <summary>
        /// Writes a string to the serial port
        /// </summary>
        /// <param name="a_data">the string</param>
        /// <returns>true if written</returns>
        public bool Write(string a_data)
        {
            // Converted with Utilities.stringToByteArray, so the bytes sent are whatever that
            // helper produces.
            byte[] byteData = Utilities.stringToByteArray(a_data);
            return Write(byteData, 0, byteData.Length);
        }
        /// <summary>
        /// Writes a number of bytes to the serial port
        /// </summary>
        /// <param name="a_data">data to write</param>
        /// <param name="a_offset">data offset</param>
        /// <param name="a_len">number of bytes to write</param>
        /// <returns>true if written</returns>
        public bool Write(byte[] a_data, int a_offset, int a_len)
        {
            try
            {
                // Any write failure is reported as false, with the exception dropped. Failed
                // writes are not logged.
                writePort(a_data, a_offset, a_len);
            }
            catch
            {
                return false;
            }
            if (a_len > 0)
                m_dataLog.logDat(true, a_data, a_offset, a_len);

            return true;
        }
        /// <summary>
        /// Reads a data structure
        /// </summary>
        /// <param name="a_good">was the read sucessfull</param>
        /// <returns>the read structure</returns>
        public T ReadStruct<T>(out bool a_good)
        {
            // Get the size of the data structure
            int bytesToRead = Marshal.SizeOf(typeof(T));

            // Allocate a buffer the size of the data structure
            byte[] localBuffer = new byte[bytesToRead];

            // Initialize the boolean to false
            a_good = false;

            // Read the correct number of bytes from the port
            int bytesRead = Read(localBuffer, 0, bytesToRead);

            // The buffer is converted even on a short read. Missing bytes stay zero, so check
            // a_good before using the result.
            T readData;

            // Prepare the buffer so we will be able to convert the data in the buffer
            GCHandle gcHandle = GCHandle.Alloc(localBuffer, GCHandleType.Pinned);

            // Convert the data in the buffer to a data structure
            readData = (T)Marshal.PtrToStructure(gcHandle.AddrOfPinnedObject(), typeof(T));

            // Release the gc handle
            gcHandle.Free();

            // Return true if sufficient data has been read from the port
            if (bytesRead == bytesToRead)
            {
                // a_good is true only for a full-size read. A short read or -1 leaves it false.
                a_good = true;
            }
            return readData;
        }
        /// <summary>
        /// Write the structure to the serial port
        /// </summary>
        /// <param name="a_data">the structure</param>
        /// <returns>true if written</returns>
        public bool WriteStruct<T>(T a_data)
        {
            // Get the size of the data structure
            int bytesToWrite = Marshal.SizeOf(typeof(T));

            // Create a byte array to hold the structure
            byte[] localBuffer = new byte[bytesToWrite];

            // Prepare the buffer so we will be able to convert the data in the buffer
            GCHandle gcHandle = GCHandle.Alloc(localBuffer, GCHandleType.Pinned);

            // Move the data structure to the memory pointed to by the buffer
            Marshal.StructureToPtr(a_data, gcHandle.AddrOfPinnedObject(), true);

            // Release the gc handle
            gcHandle.Free();

            // Write the entire data buffer to the port
            return Write(localBuffer, 0, bytesToWrite);
        }
        /// <summary>
        /// opens the serial port and creates the data log
        /// </summary>
        public void OpenAndInitLog(int a_timeOut = 30)
        {
            // This is the time to stop trying to open the port
            DateTime endTime = DateTime.Now.AddSeconds(a_timeOut);

            // This will be set to true when the port has been opened
            bool opened = false;
            Logger.Debug("MonitorSerialPort: Attempting to open serial port.");
            // Access-denied and invalid-operation errors are retried every second until the
            // deadline. Any other error stops trying at once.
            while (DateTime.Now < endTime)
            {
                try
                {
                    openPort();
                    opened = true;
                }
                catch (UnauthorizedAccessException e)
                {
                    Logger.Debug("MonitorSerialPort: UnauthorizedAccessException when attempting to open serial port.", e);

                    // Sleep for one second
                    Thread.Sleep(1000);
                    continue;
                }
                catch (InvalidOperationException e)
                {
                    Logger.Debug("MonitorSerialPort: InvalidOperationException when attempting to open serial port.", e);

                    // Sleep for one second
                    Thread.Sleep(1000);
                    continue;
                }
                catch (Exception e)
                {
                    Logger.Error("MonitorSerialPort: Error attempting to open serial port.", e);
                }

                // Reached after a successful open or an unexpected error, so either one ends the
                // retry loop.
                break;
            }

            if (opened)
            {
                // The data log is created only after a successful open. On a port that failed to
                // open, Read and Write have no log to write to.
                m_dataLog = new BinaryLog(m_logName, m_logExt, 7, m_logDir);
            }
        }
    }
}

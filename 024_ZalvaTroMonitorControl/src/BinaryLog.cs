/*
 * Records raw byte traffic as timestamped dumps in day-named files, with each byte shown as hex
 * and as a character. logDat formats the data on the caller's thread, queues the text under
 * m_dataLock and signals m_processSemaphore. The thread started by the constructor drains the
 * queue in batches, appends each batch to the current day's file, then waits on the semaphore for
 * up to 200 ms. closeLog only raises _done; the thread then does one last drain and exits.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Runtime.CompilerServices;

namespace ZalvaTro.MonitorControl
{
    public class BinaryLog
    {
        protected volatile bool _done;
        /// <summary>
        /// Guards m_dataToWrite, which callers of logDat and the writer thread both touch.
        /// </summary>
        protected Mutex m_dataLock;
        protected Semaphore m_processSemaphore;
        protected List<string> m_dataToWrite;
        protected Thread m_processThread;
        protected string m_logPrefix;
        protected string m_logExt;
        protected int m_daysToKeep;
        protected string m_logDir;

        /// <summary>
        /// a_suffix is appended right after the date with no separator, so it must carry its own
        /// dot. The writer thread starts before the constructor returns.
        /// </summary>
        public BinaryLog( string a_logPrefix, string a_suffix, int a_daysToKeep, string a_logDir )
        {
            _done = false;
            m_logPrefix = a_logPrefix;
            m_logExt = a_suffix;
            m_daysToKeep = a_daysToKeep;
            m_logDir = a_logDir;

            m_dataLock = new Mutex();
            m_processSemaphore = new Semaphore( 0, 100);
            m_dataToWrite = new List<string>();

            m_processThread = new Thread(process);
            m_processThread.Start();
        }

        /// <summary>
        /// Only sets the flag; the thread can take up to 200 ms to notice it, and writes the
        /// entries still queued before it ends.
        /// </summary>
        public void closeLog()
        {
            _done = true;
        }

        public void logDat(bool a_output, byte[] a_data, int a_offset, int a_dataLen )
        {
            string formatedData = fmtData( a_output, a_data, a_offset, a_dataLen);

            using (new MutexLock(m_dataLock))
            {
                m_dataToWrite.Add(formatedData);
            }
            // Wakes the writer; the semaphore's maximum is 100.
            m_processSemaphore.ReleaseIfNotFull();
        }

        protected void process()
        {
            DateTime logDate = System.DateTime.Now;

            while (true)
            {
                // The flag is read before draining, so on the stopping pass anything queued before
                // closeLog is still written before the loop breaks.
                bool stopping = _done;
                if (!Directory.Exists(m_logDir))
                {
                    Directory.CreateDirectory(m_logDir);
                }

                DateTime curTime = System.DateTime.Now;

                // logDate only advances when a batch is written, so after the date rolls over
                // cleanDir is called on every pass until something is logged.
                if (curTime.Date > logDate.Date)
                {
                    Utilities.cleanDir(m_logDir, m_logPrefix, m_logExt, m_daysToKeep);
                }

                List<string> dataToWrite = new List<string>();

                // Copying and clearing under the lock keeps it held only briefly; the file write
                // happens outside it.
                using (new MutexLock(m_dataLock))
                {
                    foreach (string item in m_dataToWrite)
                    {
                        dataToWrite.Add(item);
                    }
                    m_dataToWrite.Clear();
                }

                if (dataToWrite.Count > 0)
                {
                    logDate = System.DateTime.Now;

                    // The path is the directory, a backslash, the prefix, the date as yyyyMMdd,
                    // then m_logExt. The file is opened for append and closed after each batch.
                    using (FileStream logFile = File.Open((m_logDir + "\\" + m_logPrefix + logDate.ToString("yyyyMMdd") + m_logExt), FileMode.Append))
                    {
                        foreach (string item in dataToWrite)
                        {
                            byte[] logBytes = Utilities.stringToByteArray(item);

                            logFile.Write(logBytes, 0, logBytes.Length);
                        }
                    }
                }
                if (stopping)
                {
                    break;
                }
                m_processSemaphore.WaitOne(200);
            }
        }

        protected string fmtData(bool a_out, byte[] a_data, int a_offset, int a_len)
        {
            DateTime nowDate = System.DateTime.Now;

            // hh is the 12-hour clock with no AM/PM marker, so morning and evening times look
            // alike.
            string fmtString = nowDate.ToString("hh:mm:ss.fff");

            // Sixteen spaces match the time (12 characters) plus the arrow (4), so the character
            // row lines up under the hex row.
            string asciiData = "                ";

            fmtString += a_out ? " -> " : " <- ";

            // The loop stops at index a_offset + a_len, so a_len is counted from the offset.
            for ( int index = a_offset; index < a_offset + a_len; index++ )
            {
                byte curByte = a_data[index];
                fmtString += curByte.ToString("X2") + " ";

                char asciiByte = ' ';

                // Space, control bytes and anything from 0x7F up print as '.'.
                if ( curByte <= (byte)' ' || curByte >= 0x7f )
                {
                    asciiByte = '.';
                }
                else
                {
                    asciiByte = (char)curByte;
                }
                // One character plus two spaces takes three columns, the same as "X2 " in the hex
                // row. For example, bytes 41 0D give hex "41 0D " and the row "A  .  ".
                asciiData += asciiByte.ToString();
                asciiData += "  ";
            }

            fmtString += "\r\n" + asciiData + "\r\n";

            return fmtString;
        }
    }
}

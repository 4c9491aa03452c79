/*
 * Writes timestamped text lines to a per-day log file from a background thread. LogLine stamps
 * each line, queues it under m_listLock and signals m_waitSemaphore. processLog wakes on the
 * signal or every 100 ms and runs the retention cleanup once per date change. It then moves the
 * queue into a local batch and appends it with CRLF line endings. Setting Done makes the next pass
 * the last, after a final drain.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace ZalvaTro.MonitorControl
{
    public class EventLog
    {
        protected string m_logFileDirectory;
        protected string m_logFileName;
        protected List<string> logList;
        protected volatile bool _done;
        protected volatile Mutex m_listLock;
        protected Thread m_processThread;
        protected Semaphore m_waitSemaphore;
        protected int m_daysToKeep;
        protected string m_logExt;

        /// <summary>
        /// Setting Done also releases the semaphore so the writer thread wakes at once instead of
        /// waiting out its 100 ms timeout; a full semaphore means it wakes anyway.
        /// </summary>
        public bool Done { get { return _done; } set { _done = value; m_waitSemaphore.ReleaseIfNotFull(); } }

        /// <summary>
        /// Unlike in BinaryLog, the directory is created only here, and the extension is given
        /// without a dot.
        /// </summary>
        public EventLog(string a_logName, string a_logExtension, int a_daysToKeep, string a_dir)
        {
            _done = false;
            m_logFileName = a_logName;
            m_logExt = a_logExtension;
            m_daysToKeep = a_daysToKeep;
            m_logFileDirectory = a_dir;

            if ( !Directory.Exists(m_logFileDirectory) )
            {
                Directory.CreateDirectory(m_logFileDirectory);
            }

            logList = new List<string>();
            m_listLock = new Mutex();
            m_waitSemaphore = new Semaphore(0, 100); ;
            m_processThread = new Thread(processLog);
            m_processThread.Start();
        }

        public void LogLine( string a_str )
        {
            string timeStampStr = string.Empty;

            // Null or empty text gets no timestamp and is written as an empty line.
            if(!string.IsNullOrEmpty( a_str ) )
            {
                // "d" and "T" are the current culture's short date and long time formats.
                timeStampStr = System.DateTime.Now.ToString("d") + " " + System.DateTime.Now.ToString("T") + " - ";
            }
            using (new MutexLock(m_listLock))
            {
                logList.Add(timeStampStr + a_str);
            }
            // Each release wakes the writer; the semaphore's maximum is 100.
            m_waitSemaphore.ReleaseIfNotFull();
        }

        protected void processLog()
        {
            DateTime logDate = System.DateTime.Now;
            // The batch list is reused across passes and cleared after each write.
            List<string> dataToWrite = new List<string>();

            while (true)
            {
                bool stopping = _done;
                DateTime curTime = System.DateTime.Now;

                // Resetting logDate right after cleanup makes it run once per date change.
                if (curTime.Date > logDate.Date)
                {
                    Utilities.cleanDir(m_logFileDirectory, m_logFileName, m_logExt, m_daysToKeep);
                    logDate = System.DateTime.Now;
                }

                using (new MutexLock(m_listLock))
                {
                    foreach (string item in logList)
                    {
                        dataToWrite.Add(item);
                    }
                    logList.Clear();
                }

                if (dataToWrite.Count > 0)
                {
                    // The file name is taken at write time, so lines queued just before midnight
                    // may land in the next day's file.
                    using (FileStream logFile = new FileStream((m_logFileDirectory + "\\" + getLogFileName()), FileMode.Append))
                    {
                        foreach (string item in dataToWrite)
                        {
                            writeLine(item, logFile);
                        }
                    }
                    dataToWrite.Clear();
                }

                if (stopping)
                {
                    break;
                }
                m_waitSemaphore.WaitOne(100);
            }
        }

        protected void writeLine(string a_str, FileStream logFile)
        {
            byte[] logBytes = Utilities.stringToByteArray(a_str);

            logFile.Write(logBytes, 0, logBytes.Length);

            logFile.WriteByte((byte)'\r');
            logFile.WriteByte((byte)'\n');
        }

        protected string getLogFileName()
        {
            // For example, name "events" and extension "log" give "events" + yyyyMMdd + ".log" for
            // the current date.
            return m_logFileName + System.DateTime.Now.ToString("yyyyMMdd") + "." + m_logExt;
        }
    }
}

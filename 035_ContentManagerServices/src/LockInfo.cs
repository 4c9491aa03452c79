/*
 * Holds a database lock record: which connection it covers, the user's id and name, the computer,
 * and the time. FromFile rebuilds a record from a serialized file, and ToFile writes the current
 * property values to one. ToString turns the values into a one-sentence message.
 */
using ContentManager.Util;
using ZALVATRO.CmCpWebShared;
using System;
using System.IO;

namespace ContentManager.Services
{
    public class LockInfo
    {
        private ConnectionInfo _connectionInfo;
        private Guid userId;
        private string _userName;
        private string _computer;
        private DateTime _time;

        public LockInfo() { }

        public LockInfo(
            ConnectionInfo connectionInfo,
            Guid lockUserId,
            string lockUserName,
            string lockComputer,
            DateTime lockTime)
        {
            ConnectionInfo = connectionInfo;
            UserId = lockUserId;
            UserName = lockUserName;
            Computer = lockComputer;
            Time = lockTime;
        }

        public ConnectionInfo ConnectionInfo
        {
            get
            {
                return _connectionInfo;
            }
            set
            {
                _connectionInfo = value;
            }
        }

        public Guid UserId
        {
            get
            {
                return userId;
            }
            set
            {
                userId = value;
            }
        }

        public string UserName
        {
            get
            {
                return _userName;
            }
            set
            {
                _userName = value;
            }
        }

        public string Computer
        {
            get
            {
                return _computer;
            }
            set
            {
                _computer = value;
            }
        }

        public DateTime Time
        {
            get
            {
                return _time;
            }
            set
            {
                _time = value;
            }
        }

        /// <summary>
        /// Returns null instead of throwing when the file is missing, cannot be opened or fails to
        /// deserialize. The exception is logged with the path, so callers must treat null as having
        /// no usable lock record.
        /// </summary>
        public static LockInfo FromFile(string path)
        {
            LockInfo result = null;
            try
            {
                using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read))
                {
                  using (LenientXmlSerializer<LockInfo> serializer = new LenientXmlSerializer<LockInfo>())
                  {
                      result = serializer.FromStream(stream);
                  }
                }
            }
            catch(System.Exception ex)
            {
                Logging.Logger.Error("Error while reading lock file from \"" + path + "\".", ex);
            }
            return result;
        }

        public void ToFile(string path)
        {
            // FileMode.Create makes a new file or truncates an existing one, so an older, longer
            // record leaves no trailing bytes after the new content. Unlike FromFile, errors from
            // opening or writing reach the caller.
            using (FileStream stream = new FileStream(path, FileMode.Create))
            {
                var serializer = new XmlSerializer<LockInfo>();
                stream.Position = 0;
                stream.SetLength(0);
                stream.Flush();

                serializer.ToStream(this, stream);
                stream.Flush();
            }
        }

        public override string ToString()
        {
            // A null connection shows as empty quotes, and a null user name or computer leaves a
            // blank. The time is formatted with the current culture's default format.
            return "Database \"" + _connectionInfo?.ToString() + "\" was locked by " + _userName + " from " + _computer + " at " + _time.ToString() + ".";
        }
    }
}

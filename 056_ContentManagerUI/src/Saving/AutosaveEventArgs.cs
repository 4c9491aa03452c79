/*
 * Carries data for autosave events: the connection always, plus a result and message for end
 * events. The one-argument constructor, used for begin events, leaves Result at its default and
 * Details empty. All values are set once in a constructor and exposed through read-only
 * properties.
 */
using System;
using ContentManager.Services;
using ZALVATRO.CmCpWebShared;

namespace ContentManager.UI.Saving
{
    public class AutosaveEventArgs : EventArgs
    {
        private ConnectionInfo _connection;
        private Result _result;
        /// <summary>
        /// Starts empty so begin events never report null details; the three-argument constructor
        /// replaces it with whatever it is given.
        /// </summary>
        private string _details = String.Empty;

        public AutosaveEventArgs(ConnectionInfo connection)
        {
            this._connection = connection;
        }

        public AutosaveEventArgs(ConnectionInfo connection, Result result, string details) : this(connection)
        {
            this._result = result;
            this._details = details;
        }

        public virtual ConnectionInfo Connection
        {
            get
            {
                return this._connection;
            }
        }

        public virtual Result Result
        {
            get
            {
                return this._result;
            }
        }

        public virtual string Details
        {
            get
            {
                return this._details;
            }
        }
    }
}

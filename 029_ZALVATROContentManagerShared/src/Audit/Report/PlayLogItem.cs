/*
 * Carries one play-log record in memory: which advertiser and content played, when it played, the
 * sign status text and whether the play ran to completion. Unlike the report classes it has no
 * Serializable or XML attributes. Its fields default to 0, Guid.Empty, DateTime.MinValue, null or
 * false until set.
 */
using System;

namespace ZALVATRO.ContentManagerShared.Audit.Report
{
    public class PlayLogItem
    {
        #region Constructor
        public PlayLogItem()
        {
        }
        #endregion

        #region Accessors

        /// <summary>
        /// Defaults to 0; nothing here checks that transaction ids are unique.
        /// </summary>
        protected long _transactionId = 0;
        public virtual long TransactionId
        {
            get { return _transactionId; }
            set { _transactionId = value; }
        }

        protected Guid _advertiserId;
        public virtual Guid AdvertiserId
        {
            get { return _advertiserId; }
            set { _advertiserId = value; }
        }

        protected System.Guid _contentId;
        public virtual System.Guid ContentId
        {
            get { return _contentId; }
            set { _contentId = value; }
        }
        // Time and date play occurred
        protected System.DateTime _timePlayed;
        public virtual System.DateTime TimePlayed
        {
            get { return _timePlayed; }
            set { _timePlayed = value; }
        }

        // Determines if this play was successful or not
        protected string _signStatus = null;
        /// <summary>
        /// The status is free text; this class does not define which values count as successful.
        /// </summary>
        public virtual string SignStatus
        {
            get { return _signStatus; }
            set { _signStatus = value; }
        }

        // Determines if this play completed or was interrupted
        protected bool _completed;
        public virtual bool Completed
        {
            get { return _completed; }
            set { _completed = value; }
        }

        #endregion
    }
}

/*
 * Serializable record of a transaction's id, GUID and time. The When setter converts every
 * assigned time to local time before storing it.
 */
using System;

namespace ContentManager.DataModel
{
    [ Serializable() ]
    public class PlayLogItemEnd
    {
        public long TransactionId
        {
            get{ return _transactionId; }
            set{ _transactionId = value; }
        }
        private long _transactionId;
        public Guid TransactionGuid
        {
            get{ return _transactionGuid; }
            set{ _transactionGuid = value; }
        }
        private Guid _transactionGuid;
        public DateTime When
        {
            get{ return _when; }
            // ToLocalTime treats a value of Unspecified kind as UTC, so an unmarked time is
            // shifted by the local offset when it is stored.
            set{ _when = value.ToLocalTime(); }
    }
        private DateTime _when;

    }
}

using System;

namespace ZalvaTro.WpfBridge.Controls
{
    /// <summary>
    /// One editable time window (from and to time of day), as the device configuration lists the
    /// windows logs may be sent in.
    /// </summary>
    public class TimeWindowViewModel : ConfigurationViewModel
    {
        private DateTime _fromTime;
        private DateTime _toTime;

        public DateTime FromTime
        {
            get { return _fromTime; }
            set { if (Set(nameof(FromTime), ref _fromTime, value)) { MarkDirty(); } }
        }

        public DateTime ToTime
        {
            get { return _toTime; }
            set { if (Set(nameof(ToTime), ref _toTime, value)) { MarkDirty(); } }
        }
    }
}

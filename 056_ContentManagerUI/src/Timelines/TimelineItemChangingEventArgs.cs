/*
 * Holds the proposed start and end of a timeline item during its Changing event. Handlers may
 * replace either date, and the item reads both back before applying them.
 */
using System;

namespace ContentManager.UI.Timelines
{
    public class TimelineItemChangingEventArgs : EventArgs
    {
        public DateTime NewStartDate
        {
            get { return _newStartDate; }
            set { _newStartDate = value; }
        }

        public DateTime NewEndDate
        {
            get { return _newEndDate; }
            set { _newEndDate = value; }
        }

        private System.DateTime _newStartDate;
        private System.DateTime _newEndDate;
    }
}

/*
 * Holds one content item's play counts and money totals for a report, plus the times it played
 * successfully. Counts and amounts are stored without calculation. The one piece of logic is the
 * playback-time list: AddSuccessfulPlay appends times in any order, and the
 * SuccessfulPlaybackTimes getter sorts the list in place each time it is read. AdvertiserId is
 * XmlIgnore, so it links content to its advertiser in memory but is not written to XML.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ZALVATRO.ContentManagerShared.Audit.Report
{
    [Serializable]
    public class Content
    {
        protected Guid _contentId;
        protected Guid _advertiserId;
        protected string _name = null;
        protected long _scheduledPlays = 0;
        protected long _goodPlays = 0;
        protected long _badPlays = 0;
        protected long _noPlays = 0;
        protected long _impressions = 0;
        protected Decimal _playedPercent = 0.0M;
        protected decimal _costPerImpression = 0M;
        protected decimal _grossAmount = 0M;
        protected decimal _discountAmount = 0M;
        protected decimal _billableAmount = 0M;

        [XmlElement]
        public virtual Guid ContentId
        {
            get { return _contentId; }
            set { _contentId = value; }
        }

        [XmlIgnore]
        public virtual Guid AdvertiserId
        {
            get { return _advertiserId; }
            set { _advertiserId = value; }
        }


        [XmlElement]
        public virtual string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public virtual long ScheduledPlays
        {
            get { return _scheduledPlays; }
            set { _scheduledPlays = value; }
        }

        public virtual long GoodPlays
        {
            get { return _goodPlays; }
            set { _goodPlays = value; }
        }

        public virtual long BadPlays
        {
            get { return _badPlays; }
            set { _badPlays = value; }
        }

        public virtual long NoPlays
        {
            get { return _noPlays; }
            set { _noPlays = value; }
        }

        public virtual long Impressions
        {
            get { return _impressions; }
            set { _impressions = value; }
        }

        public virtual decimal PlayedPercent
        {
            get { return _playedPercent; }
            set { _playedPercent = value; }
        }

        public virtual decimal CostPerImpression
        {
            get { return _costPerImpression; }
            set { _costPerImpression = value; }
        }

        public virtual decimal GrossAmount
        {
            get { return _grossAmount; }
            set { _grossAmount = value; }
        }

        public virtual decimal DiscountAmount
        {
            get { return _discountAmount; }
            set { _discountAmount = value; }
        }

        public virtual decimal BillableAmount
        {
            get { return _billableAmount; }
            set { _billableAmount = value; }
        }

        /// <summary>
        /// Starts as an empty list, not null, so AddSuccessfulPlay works on a newly created
        /// instance.
        /// </summary>
        private List<DateTime> _successfulPlaybackTimes = new List<DateTime>();

        public List<DateTime> SuccessfulPlaybackTimes
        {
            get
            {
                // Sorts the stored list itself, not a copy, so each read reorders it. For example,
                // adding 10:05 and then 10:01 reads back as 10:01, 10:05. DateTime compares by
                // ticks and ignores Kind.
                _successfulPlaybackTimes.Sort();
                return _successfulPlaybackTimes;
            }
            // Replaces the backing list with the caller's object, so later AddSuccessfulPlay calls
            // and sorts act on that same list.
            set { _successfulPlaybackTimes = value; }
        }

        /// <summary>
        /// Appends without sorting or removing duplicates; the order is fixed only when the getter
        /// is read.
        /// </summary>
        public virtual void AddSuccessfulPlay(DateTime time)
        {
            _successfulPlaybackTimes.Add(time);
        }
    }
}

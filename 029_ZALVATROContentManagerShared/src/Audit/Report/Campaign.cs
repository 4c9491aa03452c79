/*
 * Holds one advertiser campaign within a report: its name and code, run dates, billing details,
 * play counts, pricing and money totals, and the content items that played for it. Every property
 * is a virtual accessor over a field with no calculation or checking, so derived figures such as
 * GrossAmount, DiscountAmount, BillableAmount and PlayedPercent hold only what the caller stored.
 * AdvertiserId links the campaign to its advertiser and, unlike the AdvertiserId on Content, is
 * written out when the report is serialized to XML.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ZALVATRO.ContentManagerShared.Audit.Report
{
    [Serializable]
    public class Campaign
    {
        #region Constructor
        public Campaign()
        {
        }
        #endregion

        #region Accessors
        /// <summary>
        /// Defaults to Guid.Empty until set.
        /// </summary>
        protected Guid _advertiserId;
        public virtual Guid AdvertiserId
        {
            get { return _advertiserId; }
            set { _advertiserId = value; }
        }

        protected string _campaignName = null;
        public virtual string CampaignName
        {
            get { return _campaignName; }
            set { _campaignName = value; }
        }

        protected string _campaignCode = null;
        public virtual string CampaignCode
        {
            get { return _campaignCode; }
            set { _campaignCode = value; }
        }

        /// <summary>
        /// StartDate and EndDate are plain DateTime values, so an unset date reads as
        /// DateTime.MinValue; nothing checks that the start comes before the end.
        /// </summary>
        protected System.DateTime _startDate;
        public virtual System.DateTime StartDate
        {
            get { return _startDate; }
            set { _startDate = value; }
        }

        protected System.DateTime _endDate;
        public virtual System.DateTime EndDate
        {
            get { return _endDate; }
            set { _endDate = value; }
        }

        /// <summary>
        /// Nullable, so null can mean that no billing date has been recorded, which the
        /// non-nullable StartDate and EndDate cannot express.
        /// </summary>
        protected DateTime? _lastBillingDate = null;
        public virtual DateTime? LastBillingDate
        {
            get { return _lastBillingDate; }
            set { _lastBillingDate = value; }
        }

        protected string _billingPeriod = null;
        public virtual string BillingPeriod
        {
            get { return _billingPeriod; }
            set { _billingPeriod = value; }
        }

        protected string _pricingUnit = null;
        public virtual string PricingUnit
        {
            get { return _pricingUnit; }
            set { _pricingUnit = value; }
        }

        protected long _scheduledPlays = 0;
        public virtual long ScheduledPlays
        {
            get { return _scheduledPlays; }
            set { _scheduledPlays = value; }
        }

        protected long _goodPlays = 0;
        public virtual long GoodPlays
        {
            get { return _goodPlays; }
            set { _goodPlays = value; }
        }

        protected long _badPlays = 0;
        public virtual long BadPlays
        {
            get { return _badPlays; }
            set { _badPlays = value; }
        }

        protected long _noPlays = 0;
        public virtual long NoPlays
        {
            get { return _noPlays; }
            set { _noPlays = value; }
        }

        protected long _impressions = 0;
        public virtual long Impressions
        {
            get { return _impressions; }
            set { _impressions = value; }
        }

        /// <summary>
        /// Kept as decimal here, whereas Advertiser stores PlayedPercent as a double.
        /// </summary>
        protected Decimal _playedPercent = 0.0M;
        public virtual Decimal PlayedPercent
        {
            get { return _playedPercent; }
            set { _playedPercent = value; }
        }

        /// <summary>
        /// CostPerUnit and CostPerImpression are stored independently; neither is derived from the
        /// other or from PricingUnit.
        /// </summary>
        protected decimal _costPerUnit = 0M;
        public virtual decimal CostPerUnit
        {
            get { return _costPerUnit; }
            set { _costPerUnit = value; }
        }

        protected Decimal _costPerImpression = 0M;
        public virtual decimal CostPerImpression
        {
            get { return _costPerImpression; }
            set { _costPerImpression = value; }
        }

        protected decimal _grossAmount = 0M;
        public virtual decimal GrossAmount
        {
            get { return _grossAmount; }
            set { _grossAmount = value; }
        }

        /// <summary>
        /// Discount and DiscountAmount are two separate stored values; nothing here computes one
        /// from the other or applies either to GrossAmount.
        /// </summary>
        protected decimal _discount = 0M;
        public virtual decimal Discount
        {
            get { return _discount; }
            set { _discount = value; }
        }

        protected decimal _discountAmount = 0M;
        public virtual decimal DiscountAmount
        {
            get { return _discountAmount; }
            set { _discountAmount = value; }
        }

        protected decimal _billableAmount = 0M;
        public virtual decimal BillableAmount
        {
            get { return _billableAmount; }
            set { _billableAmount = value; }
        }

        /// <summary>
        /// QuotedPlays is kept apart from ScheduledPlays, and nothing compares or links the two
        /// counts.
        /// </summary>
        protected long _quotedPlays = 0;
        public virtual long QuotedPlays
        {
            get { return _quotedPlays; }
            set { _quotedPlays = value; }
        }

        /// <summary>
        /// A stored count, not the size of ContentItems, so it stays the same when items are added
        /// to or removed from the list.
        /// </summary>
        protected int _originalContentItemCount = 0;
        public virtual int OriginalContentItemCount
        {
            get { return _originalContentItemCount; }
            set { _originalContentItemCount = value; }
        }

        /// <summary>
        /// Null until assigned; XmlArray writes it as a ContentItems element with one child element
        /// for each content item.
        /// </summary>
        protected List<Content> _contentItems = null;
        [XmlArray("ContentItems")]
        public virtual List<Content> ContentItems
        {
            get { return _contentItems; }
            set { _contentItems = value; }
        }

        #endregion
    }
}

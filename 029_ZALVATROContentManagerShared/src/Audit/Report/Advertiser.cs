/*
 * Holds one advertiser's address, billing period, play counts and money totals, plus the campaigns
 * run for it. It is a plain serializable object with no logic: every value is set from outside and
 * read back through virtual properties. The public parameterless constructor lets XmlSerializer
 * create it. Totals such as GrossAmount, BillableAmount and PlayedPercent are stored, not
 * computed, so nothing keeps them in step with the figures of the Campaigns list.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ZALVATRO.ContentManagerShared.Audit.Report
{
	[Serializable]
	public class Advertiser
	{
		protected string _advertiserName = null;
		protected string _address1 = null;
		protected string _address2 = null;
		protected string _city = null;
		protected string _state = null;
		protected string _zipCode = null;
		protected string _salesRep = null;
		protected string _billingPeriod = null;
		/// <summary>
		/// Counts and amounts start at zero, so an advertiser that was never filled in reads as
		/// zero plays and zero money rather than as missing.
		/// </summary>
		protected long _scheduledPlays = 0;
		protected long _goodPlays = 0;
		protected long _badPlays = 0;
		protected long _noPlays = 0;
		protected long _impressions = 0;
		/// <summary>
		/// This is a double, while Campaign and Content keep PlayedPercent as decimal, so moving
		/// the value between them needs an explicit cast.
		/// </summary>
		protected double _playedPercent = 0.0;
		protected decimal _costPerImpression = 0;
		protected decimal _grossAmount = 0;
		protected decimal _discountAmount = 0;
		protected decimal _billableAmount = 0;
		/// <summary>
		/// Stays null until a caller assigns a list, so code that walks Campaigns must handle null.
		/// </summary>
		protected List<Campaign> _campaigns = null;

		#region Constructor

		public Advertiser()
		{
		}

		#endregion

		#region Advertiser Members

		public virtual string AdvertiserName
		{
			get{ return _advertiserName;}
			set{ _advertiserName = value;}
		}
  
		public virtual string Address1
		{
			get{ return _address1;}
			set{ _address1 = value;}
		}
  
		public virtual string Address2
		{
			get{ return _address2;}
			set{ _address2 = value;}
		}
  
		public virtual string City
		{
			get{ return _city;}
			set{ _city = value;}
		}
  
		public virtual string State
		{
			get{ return _state;}
			set{ _state = value;}
		}
  
		public virtual string ZipCode
		{
			get{ return _zipCode;}
			set{ _zipCode = value;}
		}
  
		public virtual string SalesRep
		{
			get{ return _salesRep;}
			set{ _salesRep = value;}
		}
  
		public virtual string BillingPeriod
		{
			get{ return _billingPeriod;}
			set{ _billingPeriod = value;}
		}
  
		public virtual long ScheduledPlays
		{
			get{ return _scheduledPlays;}
			set{ _scheduledPlays = value;}
		}
  
		public virtual long GoodPlays
		{
			get{ return _goodPlays;}
			set{ _goodPlays = value;}
		}
  
		public virtual long BadPlays
		{
			get{ return _badPlays;}
			set{ _badPlays = value;}
		}
  
		public virtual long NoPlays
		{
			get{ return _noPlays;}
			set{ _noPlays = value;}
		}
  
		public virtual long Impressions
		{
			get{ return _impressions;}
			set{ _impressions = value;}
		}
  
		public virtual double PlayedPercent
		{
			get{ return _playedPercent;}
			set{ _playedPercent = value;}
		}
  
		public virtual decimal CostPerImpression
		{
			get{ return _costPerImpression;}
			set{ _costPerImpression = value;}
		}
  
		public virtual decimal GrossAmount
		{
			get{ return _grossAmount;}
			set{ _grossAmount = value;}
		}
  
		public virtual decimal DiscountAmount
		{
			get{ return _discountAmount;}
			set{ _discountAmount = value;}
		}
  
		public virtual decimal BillableAmount
		{
			get{ return _billableAmount;}
			set{ _billableAmount = value;}
		}

		/// <summary>
		/// XmlArray writes the list as one Campaigns element with a child element for each
		/// campaign.
		/// </summary>
		[XmlArray("Campaigns")]
		public virtual List<Campaign> Campaigns
		{
			get{ return _campaigns;}
			set{ _campaigns = value;}
		}

		#endregion

	}
}

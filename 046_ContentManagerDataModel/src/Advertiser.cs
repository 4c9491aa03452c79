namespace ContentManager.DataModel {
	using System;

	/// <summary>
	/// One advertiser campaign: the advertiser's name and billing address, plus the campaign's
	/// pricing and quoted plays. Content items point at it through Content.Advertiser.
	/// </summary>
	[Serializable]
	public class Advertiser : ExternallyReferencedLevel {
		#region fields
		private string _street1 = String.Empty;
		private string _street2 = String.Empty;
		private string _city = String.Empty;
		private string _state = String.Empty;
		private string _zIP = String.Empty;
		private string _salesRep = String.Empty;
		private string _billingPeriod = String.Empty;
		private string _campaign = String.Empty;
		private string _campaignCode = String.Empty;
		private string _pricingUnit = String.Empty;
		private decimal _costPerUnit;
		private decimal _discount;
		private long _quotedPlays;
		private DateTime _startDate;
		private DateTime _endDate;
		private DateTime? _lastBillingDate;
		#endregion

		#region properties
		public virtual string Street1 {
			get { return _street1; }
			set { ProcessChange(ref _street1, value, "Street 1"); }
		}

		public virtual string Street2 {
			get { return _street2; }
			set { ProcessChange(ref _street2, value, "Street 2"); }
		}

		public virtual string City {
			get { return _city; }
			set { ProcessChange(ref _city, value, "City"); }
		}

		public virtual string State {
			get { return _state; }
			set { ProcessChange(ref _state, value, "State"); }
		}

		public virtual string ZIP {
			get { return _zIP; }
			set { ProcessChange(ref _zIP, value, "Zip code"); }
		}

		public virtual string SalesRep {
			get { return _salesRep; }
			set { ProcessChange(ref _salesRep, value, "Sales rep"); }
		}

		public virtual string BillingPeriod {
			get { return _billingPeriod; }
			set { ProcessChange(ref _billingPeriod, value, "Billing period"); }
		}

		public virtual string Campaign {
			get { return _campaign; }
			set { ProcessChange(ref _campaign, value, "Campaign"); }
		}

		public virtual string CampaignCode {
			get { return _campaignCode; }
			set { ProcessChange(ref _campaignCode, value, "Campaign code"); }
		}

		/// <summary>
		/// "Play", "Week", "Calendar Month" or "Full Campaign"; CostPerUnit is the price of one unit.
		/// </summary>
		public virtual string PricingUnit {
			get { return _pricingUnit; }
			set { ProcessChange(ref _pricingUnit, value, "Pricing unit"); }
		}

		public virtual decimal CostPerUnit {
			get { return _costPerUnit; }
			set { ProcessChange(ref _costPerUnit, value, "Cost per unit"); }
		}

		/// <summary>
		/// Discount in percent.
		/// </summary>
		public virtual decimal Discount {
			get { return _discount; }
			set { ProcessChange(ref _discount, value, "Discount"); }
		}

		public virtual long QuotedPlays {
			get { return _quotedPlays; }
			set { ProcessChange(ref _quotedPlays, value, "Quoted plays"); }
		}

		public virtual DateTime StartDate {
			get { return _startDate; }
			set { ProcessChange(ref _startDate, value, "Start date"); }
		}

		public virtual DateTime EndDate {
			get { return _endDate; }
			set { ProcessChange(ref _endDate, value, "End date"); }
		}

		public virtual DateTime? LastBillingDate {
			get { return _lastBillingDate; }
			set { ProcessChange(ref _lastBillingDate, value, "Last billing date"); }
		}
		#endregion

		#region operations
		public override void Assign(object source) {
			if(ReferenceEquals(this, source)) {
				return;
			}

			base.Assign(source);

			var advertiser = (Advertiser) source;

			Street1 = advertiser.Street1;
			Street2 = advertiser.Street2;
			City = advertiser.City;
			State = advertiser.State;
			ZIP = advertiser.ZIP;
			SalesRep = advertiser.SalesRep;
			BillingPeriod = advertiser.BillingPeriod;
			Campaign = advertiser.Campaign;
			CampaignCode = advertiser.CampaignCode;
			PricingUnit = advertiser.PricingUnit;
			CostPerUnit = advertiser.CostPerUnit;
			Discount = advertiser.Discount;
			QuotedPlays = advertiser.QuotedPlays;
			StartDate = advertiser.StartDate;
			EndDate = advertiser.EndDate;
			LastBillingDate = advertiser.LastBillingDate;
		}
		#endregion
	}
}

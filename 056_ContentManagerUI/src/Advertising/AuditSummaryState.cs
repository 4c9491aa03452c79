/*
 * Holds the state shared by the audit summary wizard pages: five selection lists (advertisers,
 * campaigns, content, locations, screens), the date range and a few option flags. Reconcile pushes
 * parent selections down the tree. A campaign is active only if its matching advertiser is
 * selected, content follows its matching campaign, and a screen follows the location that contains
 * its machine. Any item that becomes inactive is also deselected. The steps run in a fixed order,
 * so each level sees the final state of its parent level.
 */
using System;
using System.Collections.Generic;

using ContentManager.DataModel;

namespace ContentManager.UI.Advertising
{
    public class AuditSummaryState
    {
        private int _calendarAssistantIndex;

        #region Screen Selections

        /// <summary>
        /// Each list starts empty and can be swapped out whole through its setter.
        /// </summary>
        private List<AuditSummarySelectionItem> _advertisers = new List<AuditSummarySelectionItem>();
        public List<AuditSummarySelectionItem> Advertisers
        {
            get
            {
                return this._advertisers;
            }
            set
            {
                this._advertisers = value;
            }
        }


        private List<AuditSummarySelectionItem> _campaigns = new List<AuditSummarySelectionItem>();
        public List<AuditSummarySelectionItem> Campaigns
        {
            get
            {
                return this._campaigns;
            }
            set
            {
                this._campaigns = value;
            }
        }


        private List<AuditSummarySelectionItem> _content = new List<AuditSummarySelectionItem>();
        public List<AuditSummarySelectionItem> Content
        {
            get
            {
                return this._content;
            }
            set
            {
                this._content = value;
            }
        }


        private List<AuditSummarySelectionItem> _locations = new List<AuditSummarySelectionItem>();
        public List<AuditSummarySelectionItem> Locations
        {
            get
            {
                return this._locations;
            }
            set
            {
                this._locations = value;
            }
        }


        /// <summary>
        /// The screens page locks on this list instance, so callers that share the lock must use
        /// the same instance.
        /// </summary>
        private List<AuditSummarySelectionItem> _screens = new List<AuditSummarySelectionItem>();
        public List<AuditSummarySelectionItem> Screens
        {
            get
            {
                return this._screens;
            }
            set
            {
                this._screens = value;
            }
        }
        #endregion


        private bool _includePlaybackTimes;
        public bool IncludePlaybackTimes
        {
            get
            {
                return this._includePlaybackTimes;
            }
            set
            {
                this._includePlaybackTimes = value;
            }
        }


        private DateTime _startDate;
        public DateTime StartDate
        {
            get
            {
                return this._startDate;
            }
            set
            {
                this._startDate = value;
            }
        }


        private DateTime _endDate;
        public DateTime EndDate
        {
            get
            {
                return this._endDate;
            }
            set
            {
                this._endDate = value;
            }
        }




        private bool _checkNewData;
        public bool CheckNewData
        {
            get
            {
                return this._checkNewData;
            }
            set
            {
                this._checkNewData = value;
            }
        }

        public int CalendarAssistantIndex
        {
            get { return _calendarAssistantIndex; }
            set { _calendarAssistantIndex = value; }
        }


        /// <summary>
        /// Campaigns are reconciled before content because content reads campaign.Selected, which
        /// the campaign step may clear. Screens depend only on locations.
        /// </summary>
        public void Reconcile()
        {
            this.ReconcileCampaignSelections();
            this.ReconcileContentSelections();
            this.ReconcileScreenSelections();
        }


        /// <summary>
        /// Both entities are cast to Advertiser and compared by Name with a case-sensitive ordinal
        /// Equals. The first advertiser that matches wins. A campaign with no matching advertiser
        /// is deactivated and deselected.
        /// </summary>
        protected void ReconcileCampaignSelections()
        {
            foreach(AuditSummarySelectionItem campaign in this._campaigns)
            {
                bool campaignInDisplayedAdvertisers = false;

                AuditSummarySelectionItem displayedAdvertiser = null;
                foreach(AuditSummarySelectionItem advertiser in this._advertisers)
                {
                    if (((Advertiser)campaign.Entity).Name.Equals(((Advertiser)advertiser.Entity).Name))
                    {
                        displayedAdvertiser = advertiser;
                        campaignInDisplayedAdvertisers = true;
                        break;
                    }
                }

                if (campaignInDisplayedAdvertisers)
                {
                    // Example: if advertiser X is selected, a matching campaign becomes active and
                    // keeps its Selected value. If X is not selected, the campaign becomes
                    // inactive and Selected is forced to false.
                    campaign.Active = displayedAdvertiser.Selected;
                    if (!campaign.Active)
                        campaign.Selected = false;
                }
                else
                {
                    campaign.Active = false;
                    campaign.Selected = false;
                }
            }
        }


        /// <summary>
        /// A content item matches the first campaign whose entity, cast as Advertiser, has a
        /// UniqueId equal to the content's Advertiser value. Content with no match is deactivated
        /// and deselected.
        /// </summary>
        protected void ReconcileContentSelections()
        {
            foreach (AuditSummarySelectionItem content in this._content)
            {
                bool contentInDisplayedCampaigns = false;

                AuditSummarySelectionItem displayedCampaign = null;
                foreach (AuditSummarySelectionItem campaign in this._campaigns)
                {
                    if (((Content)content.Entity).Advertiser == ((Advertiser)campaign.Entity).UniqueId)
                    {
                        displayedCampaign = campaign;
                        contentInDisplayedCampaigns = true;
                        break;
                    }
                }

                if (contentInDisplayedCampaigns)
                {
                    content.Active = displayedCampaign.Selected;
                    if (!content.Active)
                        content.Selected = false;
                }
                else
                {
                    content.Active = false;
                    content.Selected = false;
                }
            }
        }


        /// <summary>
        /// Walks every machine of every location and finds the screen with the same UniqueId. A
        /// screen whose machine is in no location is left untouched, because there is no else
        /// branch here. If a machine belongs to several locations, the location processed last
        /// decides its Active value.
        /// </summary>
        protected void ReconcileScreenSelections()
        {
            foreach (AuditSummarySelectionItem display in this._locations)
            {
                foreach (Machine machine in ((Location)display.Entity).Machines)
                {
                    bool screenInDisplayedLocations = false;

                    AuditSummarySelectionItem displayedScreen = null;
                    foreach (AuditSummarySelectionItem screen in this._screens)
                    {
                        if (((Machine)screen.Entity).UniqueId.CompareTo(machine.UniqueId) == 0)
                        {
                            displayedScreen = screen;
                            screenInDisplayedLocations = true;
                            break;
                        }
                    }

                    if (screenInDisplayedLocations)
                    {
                        // Example: location L is not selected and holds machine M, so the screen
                        // for M becomes inactive and is deselected.
                        displayedScreen.Active = display.Selected;
                        if (!displayedScreen.Active)
                            displayedScreen.Selected = false;
                    }
                }
            }
        }
    }
}

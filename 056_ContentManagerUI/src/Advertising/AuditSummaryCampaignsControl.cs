/*
 * Lets the user tick campaigns for an audit summary from the shared AuditSummaryState passed to
 * Read. On entering, only Active entries of the state's Campaigns are listed, each shown by its
 * advertiser's Campaign value. A parallel list kept in the list box's Tag maps each row back to
 * its selection item. On leaving, the ticks are copied through that map and Reconcile is called.
 */
namespace ContentManager.UI.Advertising
{
    using System.Collections.Generic;
    using System.ComponentModel.Design;
    using System.Windows.Forms;
    using ContentManager.DataModel;
    using ContentManager.Services;
    using System;
    public partial class AuditSummaryCampaignsControl :
        ContentManager.UI.EntityPropertiesControl
    {
        private AuditSummaryState _state;
        public AuditSummaryCampaignsControl()
        {
            InitializeComponent();
        }

        public override void Read(
            object value, IDataProviderHelper provider)
        {
            base.Read(value, provider);
            // Enter and Leave lock and read this state, so Read has to come first.
            _state = (AuditSummaryState)value;
            RaiseStateChanged();
        }
        public override bool IsValid
        {
            get
            {
                bool isValid = false;
                if (listboxCampaigns.CheckedItems.Count > 0)
                {
                    isValid = true;
                }
                return isValid;
            }
        }

        private void AuditSummaryCampaignsControl_Enter(object sender, EventArgs e)
        {
            lock (_state.Campaigns)
            {
                listboxCampaigns.Items.Clear();
                // We need to map the items in the checkbox onto the items in the
                // _state.Campaigns collection.
                IList<AuditSummarySelectionItem> map =
                    new List<AuditSummarySelectionItem>();
                // Row i of the list box matches map[i]. This holds because the list box is not
                // sorted and rows and map entries are added together in the same loop.
                listboxCampaigns.Tag = map;
                foreach (AuditSummarySelectionItem item in
                    _state.Campaigns)
                {
                    // Skipping inactive items makes row numbers differ from positions in
                    // _state.Campaigns. With items A (active), B (inactive) and C (active), row 0
                    // is A and row 1 is C.
                    if (item.Active)
                    {
                        Advertiser currentAdvertiser =
                            (Advertiser)item.Entity;
                        // The row shows the campaign rather than the selection item, which is why
                        // the map is needed to get back to the item.
                        listboxCampaigns.Items.Add(
                            currentAdvertiser.Campaign,
                            item.Selected);
                        map.Add(item);
                    }
                }
                RaiseStateChanged();
            }
        }

        private void AuditSummaryCampaignsControl_Leave(object sender, EventArgs e)
        {
            lock (_state.Campaigns)
            {
                // Inactive items are cleared too, so after leaving only ticked, active campaigns
                // remain selected.
                foreach (AuditSummarySelectionItem item in
                    _state.Campaigns)
                {
                    item.Selected = false;
                }
                // Now use our map to transfer the selection data.
                IList<AuditSummarySelectionItem> map = (IList<AuditSummarySelectionItem>)listboxCampaigns.Tag;
                for (int i = 0; i < listboxCampaigns.CheckedIndices.Count; i++)
                {
                    // CheckedIndices yields row numbers. In the example above, ticking row 1
                    // selects C.
                    map[listboxCampaigns.CheckedIndices[i]].Selected = true;
                }
                // Reconcile runs only after every flag has its final value.
                _state.Reconcile();
            }
        }

        private void btnSelectAll_Click(object sender, EventArgs e)
        {
            for (int i = 0; i < listboxCampaigns.Items.Count; i++)
            {
                listboxCampaigns.SetItemChecked(i, true);
            }
            RaiseStateChanged();
        }

        private void btnReset_Click(object sender, EventArgs e)
        {
            for (int i = 0; i < listboxCampaigns.Items.Count; i++)
            {
                listboxCampaigns.SetItemChecked(i, false);
            }
            RaiseStateChanged();

        }

        private void listboxCampaigns_SelectedIndexChanged(object sender, EventArgs e)
        {
            RaiseStateChanged();
        }
    }
}

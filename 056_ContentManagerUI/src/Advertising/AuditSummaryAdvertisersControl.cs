/*
 * Lets the user tick advertisers for an audit summary, working on the shared AuditSummaryState
 * that arrives through Read. Entering the control fills the list from the state's Advertisers
 * items. Leaving it writes the ticks back into those same items and then calls Reconcile. IsValid
 * reports whether anything is ticked, and the button and list handlers raise the base class's
 * state-changed notification after each change.
 */
namespace ContentManager.UI.Advertising
{
    using System.ComponentModel.Design;
    using System.Windows.Forms;
    using ContentManager.DataModel;
    using ContentManager.Services;
    using System;
    public partial class AuditSummaryAdvertisersControl :
        ContentManager.UI.EntityPropertiesControl
    {
        /// <summary>
        /// Only Read assigns this field, and Enter and Leave dereference it, so Read must run
        /// before the control gains focus.
        /// </summary>
        private AuditSummaryState _state;
        public AuditSummaryAdvertisersControl()
        {
            InitializeComponent();
        }

        public override void Read(
            object value, IDataProviderHelper provider)
        {
            base.Read(value, provider);
            // A null value keeps whatever state was read before.
            if (value != null)
            {
                _state = (AuditSummaryState)value;
            }
            RaiseStateChanged();
        }
        public override bool IsValid
        {
            get
            {
                bool isValid = false;
                // Valid only when at least one advertiser is ticked.
                if (listboxAdvertisers.CheckedItems.Count > 0)
                {
                    isValid = true;
                }
                return isValid;
            }
        }

        private void AuditSummaryAdvertisersControl_Enter(object sender, EventArgs e)
        {
            lock (_state.Advertisers)
            {
                listboxAdvertisers.Items.Clear();
                foreach (AuditSummarySelectionItem item in
                    _state.Advertisers)
                {
                    // The list holds the selection items themselves, so the checked entries read
                    // on Leave are the very objects in the state. The second argument sets each
                    // row's initial tick.
                    listboxAdvertisers.Items.Add(
                        item,
                        item.Selected);
                }
                RaiseStateChanged();
            }
        }

        private void AuditSummaryAdvertisersControl_Leave(object sender, EventArgs e)
        {
            lock (_state.Advertisers)
            {
                // Every flag is cleared first so that items unticked in the list end up false.
                // Only the ticked ones are then set back to true.
                foreach (AuditSummarySelectionItem item in
                    _state.Advertisers)
                {
                    item.Selected = false;
                }
                foreach (AuditSummarySelectionItem item in
                    listboxAdvertisers.CheckedItems)
                {
                    item.Selected = true;
                }
                // Reconcile runs after all flags are written, so it sees the final selection.
                _state.Reconcile();
            }
        }

        private void btnAllAdvertisers_Click(object sender, EventArgs e)
        {
            for (int i = 0; i < listboxAdvertisers.Items.Count; i++)
            {
                listboxAdvertisers.SetItemChecked(i, true);
            }
            RaiseStateChanged();
        }

        private void btnReset_Click(object sender, EventArgs e)
        {
            for (int i = 0; i < listboxAdvertisers.Items.Count; i++)
            {
                listboxAdvertisers.SetItemChecked(i, false);
            }
            RaiseStateChanged();
        }

        private void listboxAdvertisers_SelectedIndexChanged(object sender, EventArgs e)
        {
            RaiseStateChanged();
        }
    }
}

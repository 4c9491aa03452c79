/*
 * Lets the user choose which active locations of a shared AuditSummaryState go into the audit
 * summary. Enter rebuilds the checked list from the active locations and stores the shown entries
 * in the list box Tag, in the same order as the rows. Leave clears every location's Selected flag,
 * sets it again for each checked row through that list by index, and calls Reconcile. Both hold a
 * lock on the state's Locations collection while they run. IsValid requires at least one checked
 * row.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using ContentManager.DataModel;
using ContentManager.Services;

namespace ContentManager.UI.Advertising
{
    public partial class AuditSummaryLocationsControl : ContentManager.UI.EntityPropertiesControl
    {
        private AuditSummaryState _state;

        public AuditSummaryLocationsControl()
        {
            InitializeComponent();
        }

        public override void Read(object value, IDataProviderHelper provider)
        {
            base.Read(value, provider);
            _state = (AuditSummaryState)value;
            RaiseStateChanged();
        }

        public override bool IsValid
        {
            get
            {
                var valid = false;
                if (listboxLocations.CheckedItems.Count > 0)
                {
                    valid = true;
                }
                return valid;
            }
        }

        private void AuditSummaryLocationsControl_Enter(object sender, System.EventArgs e)
        {
            lock (_state.Locations)
            {
                listboxLocations.Items.Clear();
                IList<AuditSummarySelectionItem> selected = new List<AuditSummarySelectionItem>(); 
                // The Tag list runs parallel to the rows: row i shows selected[i]. This lets Leave
                // map checked indices back to entries without comparing names, so locations with
                // equal names stay distinct.
                listboxLocations.Tag = selected;
                foreach (var item in _state.Locations)
                {
                    if (item.Active)
                    {
                        var location = (Location) item.Entity;
                        listboxLocations.Items.Add(location.Name, item.Selected);
                        selected.Add(item);
                    }
                }
                RaiseStateChanged();
            }
        }

        private void AuditSummaryLocationsControl_Leave(object sender, System.EventArgs e)
        {
            lock (_state.Locations)
            {
                // Inactive locations are not shown in the list, so clearing every flag first
                // leaves them deselected after Leave.
                foreach (var item in _state.Locations)
                {
                    item.Selected = false;
                }
                IList<AuditSummarySelectionItem> selected = (IList<AuditSummarySelectionItem>) listboxLocations.Tag;
                for (var index = 0; index < listboxLocations.CheckedIndices.Count; index++)
                {
                    selected[listboxLocations.CheckedIndices[index]].Selected = true;
                }
                _state.Reconcile();
            }
        }

        private void btnSelectAll_Click(object sender, System.EventArgs e)
        {
            for (var index = 0; index < listboxLocations.Items.Count; index++)
            {
                listboxLocations.SetItemChecked(index, true);
            }
            RaiseStateChanged();
        }

        private void btnReset_Click(object sender, System.EventArgs e)
        {
            for (var index = 0; index < listboxLocations.Items.Count ; index++)
            {
                listboxLocations.SetItemChecked(index, false);
            }
            RaiseStateChanged();
        }

        private void listboxLocations_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            RaiseStateChanged();
        }
    }

}

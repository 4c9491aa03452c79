/*
 * Lets the user choose which active content entries of a shared AuditSummaryState go into the
 * audit summary, using a checked list box. Read stores the state. Enter rebuilds the list from the
 * state's active entries every time the control gains focus. Leave writes the checked names back
 * onto the entries' Selected flags and calls Reconcile on the state. The buttons and selection
 * changes only toggle checks and raise the state-changed notification, and IsValid requires at
 * least one checked entry.
 */
using System;
using System.Windows.Forms;
using ContentManager.DataModel;
using ContentManager.Services;

namespace ContentManager.UI.Advertising
{
    public partial class AuditSummaryContentControl : ContentManager.UI.EntityPropertiesControl
    {
        /// <summary>
        /// Shared state assigned by Read; Enter and Leave use it directly, so Read must run before
        /// the control gains focus.
        /// </summary>
        private AuditSummaryState _state;

        public AuditSummaryContentControl()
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
                if (listboxContent.CheckedItems.Count > 0)
                {
                    valid = true;
                }
                return valid;
            }
        }

        private void AuditSummaryContentControl_Enter(object sender, EventArgs e)
        {
            // Enter runs on every focus gain, so the list is cleared first; otherwise the entries
            // would be appended again each time.
            listboxContent.Items.Clear();
            foreach (var item in _state.Content)
            {
                if (item.Active)
                {
                    var content = (Content) item.Entity;
                    listboxContent.Items.Add(content.Name, item.Selected);
                }
            }
            RaiseStateChanged();
        }

        private void AuditSummaryContentControl_Leave(object sender, EventArgs e)
        {
            foreach (var item in _state.Content)
            {
                item.Selected = false;
            }
            // Every entry, including inactive ones, was just deselected, so only names checked in
            // the list end up selected. Matching is by display name: each checked name marks the
            // first entry with an equal name, so entries that share a name are not told apart.
            for (var outerINdex = 0; outerINdex < listboxContent.CheckedItems.Count; outerINdex++)
            {
                foreach (var item in _state.Content)
                {
                    var content = (Content) item.Entity;
                    if (((string)(listboxContent.CheckedItems[outerINdex])).Equals(content.Name))
                    {
                        item.Selected = true;
                        break;
                    }
                }
            }
            _state.Reconcile();
        }

        private void btnSelectAll_Click(object sender, EventArgs e)
        {
            for (var index = 0; index < listboxContent.Items.Count; index++)
            {
                listboxContent.SetItemChecked(index, true);
            }
            RaiseStateChanged();
        }

        private void btnReset_Click(object sender, EventArgs e)
        {
            for (var index = 0; index < listboxContent.Items.Count; index++)
            {
                listboxContent.SetItemChecked(index, false);
            }
            RaiseStateChanged();
        }

        private void listboxContent_SelectedIndexChanged(object sender, EventArgs e)
        {
            RaiseStateChanged();
        }
    }

}

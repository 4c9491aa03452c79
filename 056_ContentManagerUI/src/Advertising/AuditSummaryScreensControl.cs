/*
 * A wizard page that lets the user choose which screens the audit summary covers, working on the
 * AuditSummaryState passed to Read. On Enter it rebuilds the checked list from the state's Screens
 * entries that are Active, checking those already Selected. It keeps the shown items in the list
 * box's Tag, so that a checked index can be mapped back to its selection item. On Leave it writes
 * the checks back into the state and calls Reconcile. Read must supply the state before the
 * control first gains focus, because both focus handlers lock on the state's Screens list. Every
 * user action raises RaiseStateChanged so the host can re-read IsValid.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using ContentManager.DataModel;
using ContentManager.Services;


namespace ContentManager.UI.Advertising
{
    public class AuditSummaryScreensControl : EntityPropertiesControl
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button btnReset;
        private System.Windows.Forms.Button btnSelectAll;
        private System.Windows.Forms.CheckedListBox listboxScreens;
        /// <summary>
        /// Shared with the other wizard pages. It is set only by Read and is read and written again
        /// on each Enter and Leave.
        /// </summary>
        private AuditSummaryState _state;


        public AuditSummaryScreensControl()
        {
            this.InitializeComponent();
        }


        public override void Read(object value, IDataProviderHelper provider)
        {
            base.Read(value, provider);

            // The value must be an AuditSummaryState, or the cast throws InvalidCastException.
            this._state = (AuditSummaryState)value;

            this.RaiseStateChanged();
        }


        /// <summary>
        /// Valid when at least one screen is checked. An empty list, for example when no location
        /// is selected, can never be valid.
        /// </summary>
        public override bool IsValid
        {
            get
            {
                bool valid = false;
                if (this.listboxScreens.CheckedItems.Count > 0)
                    valid = true;
                return valid;
            }
        }


        /// <summary>
        /// Reads the state fresh each time the page gains focus, so selections made on earlier
        /// pages decide which screens are listed.
        /// </summary>
        private void AuditSummaryScreensControl_Enter(object sender, EventArgs e)
        {
            lock(this._state.Screens)
            {
                this.listboxScreens.Items.Clear();

                IList<AuditSummarySelectionItem> displayedSelectableScreensList =
                    new List<AuditSummarySelectionItem>();

                // The item at index i of this list is the one shown at index i of the list box,
                // because both are filled in the same loop and in the same order.
                this.listboxScreens.Tag = displayedSelectableScreensList;

                foreach (AuditSummarySelectionItem selectionItem in this._state.Screens)
                {
                    // Inactive screens are left out of both the list box and the Tag list.
                    if (selectionItem.Active)
                    {
                        Machine machine = (Machine)selectionItem.Entity;

                        this.listboxScreens.Items.Add(machine.Name,
                            selectionItem.Selected);

                        displayedSelectableScreensList.Add(selectionItem);
                    }
                }

                this.RaiseStateChanged();
            }
        }



        private void AuditSummaryScreensControl_Leave(object sender, EventArgs e)
        {
            lock(this._state.Screens)
            {
                // Every screen is cleared first, including the inactive ones that were never
                // shown, so only the screens checked right now end up selected.
                foreach (AuditSummarySelectionItem selection in this._state.Screens)
                    selection.Selected = false;

                IList<AuditSummarySelectionItem> displayedSelectableScreensList =
                    (IList<AuditSummarySelectionItem>)this.listboxScreens.Tag;

                for (int i = 0; i < this.listboxScreens.CheckedIndices.Count; i++)
                {
                    // Example: Screens holds A (active), B (inactive) and C (active). The list
                    // shows A and C, so checked index 1 maps to C and not to B.
                    displayedSelectableScreensList[this.listboxScreens.CheckedIndices[i]].Selected = true;
                }

                // Runs while Screens is still locked, after the new selections are in place.
                this._state.Reconcile();
            }
        }



        private void btnSelectAll_Click(object sender, EventArgs e)
        {
            for (int i = 0; i < this.listboxScreens.Items.Count; i++)
                this.listboxScreens.SetItemChecked(i, true);
            this.RaiseStateChanged();
        }



        private void btnReset_Click(object sender, EventArgs e)
        {
            for (int i = 0; i < this.listboxScreens.Items.Count; i++)
                this.listboxScreens.SetItemChecked(i, false);
            this.RaiseStateChanged();
        }



        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override bool NextButtonState
        {
            get
            {
                // Always false, whatever the selection.
                return false;
            }
        }


        /// <summary>
        /// With CheckOnClick, a click both selects and checks an item. Raising the event lets the
        /// host re-query IsValid.
        /// </summary>
        private void listboxScreens_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.RaiseStateChanged();
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }



        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.btnReset = new System.Windows.Forms.Button();
            this.btnSelectAll = new System.Windows.Forms.Button();
            this.listboxScreens = new System.Windows.Forms.CheckedListBox();
            this.SuspendLayout();
            // 
            // btnReset
            // 
            this.btnReset.Location = new System.Drawing.Point(156, 150);
            this.btnReset.Name = "btnReset";
            this.btnReset.Size = new System.Drawing.Size(135, 23);
            this.btnReset.TabIndex = 13;
            this.btnReset.Text = "Reset Selections";
            this.btnReset.UseVisualStyleBackColor = true;
            this.btnReset.Click += new System.EventHandler(this.btnReset_Click);
            // 
            // btnSelectAll
            // 
            this.btnSelectAll.Location = new System.Drawing.Point(15, 150);
            this.btnSelectAll.Name = "btnSelectAll";
            this.btnSelectAll.Size = new System.Drawing.Size(135, 23);
            this.btnSelectAll.TabIndex = 12;
            this.btnSelectAll.Text = "Select All Screens";
            this.btnSelectAll.UseVisualStyleBackColor = true;
            this.btnSelectAll.Click += new System.EventHandler(this.btnSelectAll_Click);
            // 
            // listboxScreens
            // 
            this.listboxScreens.CheckOnClick = true;
            this.listboxScreens.FormattingEnabled = true;
            this.listboxScreens.Location = new System.Drawing.Point(15, 0);
            this.listboxScreens.Name = "listboxScreens";
            this.listboxScreens.Size = new System.Drawing.Size(377, 139);
            this.listboxScreens.TabIndex = 11;
            this.listboxScreens.SelectedIndexChanged += new System.EventHandler(this.listboxScreens_SelectedIndexChanged);
            // 
            // AuditSummaryScreensControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.btnReset);
            this.Controls.Add(this.btnSelectAll);
            this.Controls.Add(this.listboxScreens);
            this.Name = "AuditSummaryScreensControl";
            this.Size = new System.Drawing.Size(400, 176);
            this.Enter += new System.EventHandler(this.AuditSummaryScreensControl_Enter);
            this.Leave += new System.EventHandler(this.AuditSummaryScreensControl_Leave);
            this.ResumeLayout(false);

        }

        #endregion
    }
}

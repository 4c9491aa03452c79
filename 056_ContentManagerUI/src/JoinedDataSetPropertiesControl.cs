/*
 * Lets the user view and replace the joined data sets of an IJoinable object. Read copies the
 * object's Joins into a new list held by the control, and the JoinedDataSets setter refreshes a
 * read-only summary text box and raises StateChanged. The browse button opens a
 * JoinedDataSetListDialog on that list, raising JoinedDataSetDialogShow first so subscribers can
 * reach the dialog. Write hands the list back only after a dialog has been accepted, so a Read
 * followed by a Write without using the dialog leaves Joins untouched.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ContentManager.DataModel;
using ContentManager.Services;
using ZalvaTro.Download.Context;

namespace ContentManager.UI
{
	/// <summary>
	/// A control for setting <see cref="JoinedDataSet" />.
	/// </summary>
	public class JoinedDataSetPropertiesControl : EntityPropertiesControl
	{
		/// <summary>
		/// Starts empty so UpdateControls and the dialog have a list before any Read.
		/// </summary>
		private List<JoinedDataSet> _joinedDataSets = new List<JoinedDataSet>();
		/// <summary>
		/// Set only when the dialog returns OK; Write uses it to decide whether to assign Joins.
		/// </summary>
		private bool _joinedDataSetsUpdated = false;

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox joinTextBox;
		private System.Windows.Forms.Button browseButton;
		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;

		/// <summary>
		/// Initializes a new instance.
		/// </summary>
		public JoinedDataSetPropertiesControl ()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// Gets or sets the <see cref="JoinedDataSet" /> items.
		/// </summary>
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public List<JoinedDataSet> JoinedDataSets
		{
			// Returns the held list itself, not a copy, so callers that change it change what
			// Write assigns.
			get { return _joinedDataSets; }
			set
			{
				// The reference is stored as given; a null value makes UpdateControls throw when
				// it reads Count.
				_joinedDataSets = value;
				UpdateControls ();
				RaiseStateChanged ();
			}
		}

		private void UpdateControls ()
		{
			this.joinTextBox.Text =
				this.JoinedDataSets.Count == 0 ? "<none>" :
				this.JoinedDataSets.Count == 1 ? "1 data set" :
				this.JoinedDataSets.Count.ToString () + " data sets";
		}

		/// <inheritdoc />
		public override void Read (object value, IDataProviderHelper provider)
		{
			base.Read (value, provider);
			// Values that do not implement IJoinable leave the current list and summary as they
			// were.
			var joinable = value as IJoinable;
			if (joinable != null)
			{
				// Copying means later edits to the held list do not reach the object's Joins until
				// Write assigns it.
				JoinedDataSets = new List<JoinedDataSet> (joinable.Joins);
			}
		}

		/// <inheritdoc />
		public override void Write (object value)
		{
			var joinable = value as IJoinable;
			// Both conditions are needed: without the flag, an unedited control would still
			// overwrite Joins with its copy.
			if (joinable != null && _joinedDataSetsUpdated)
			{
				// Assigns the control's own list, so afterwards the object and the control share
				// one list instance.
				joinable.Joins = JoinedDataSets;
			}
		}

		/// <inheritdoc />
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public override bool IsValid
		{
			// Any list, including an empty one, counts as valid.
			get { return true; }
		}

		/// <summary>
		/// Occurs when the user is about to show the joined data set dialog.
		/// </summary>
		public event EventHandler<EntityPropertiesDialogEventArgs> JoinedDataSetDialogShow;

		/// <summary>
		/// Called when the JoinedDataSetDialogShow event needs to be raised.
		/// </summary>
		/// <param name="e">The event arguments.</param>
		protected virtual void OnJoinedDataSetDialogShow (EntityPropertiesDialogEventArgs e)
		{
			// Copying the delegate to a local means an unsubscribe between the null check and the
			// call cannot leave a null to invoke.
			var joinedDataSetDialogShow = JoinedDataSetDialogShow;
			if (joinedDataSetDialogShow != null)
			{
				joinedDataSetDialogShow (this, e);
			}
		}

		private void BrowseButton_Click (object sender, EventArgs e)
		{
			using (var dialog = new JoinedDataSetListDialog (Context))
			{
				// The dialog starts from the control's current list; whatever the dialog does with
				// it, the result is taken back only on OK.
				dialog.JoinedDataSets = JoinedDataSets;

				// Raised after the list is set and before ShowDialog, so handlers receive a
				// populated dialog they can still adjust.
				OnJoinedDataSetDialogShow (new EntityPropertiesDialogEventArgs (dialog));

				if (DialogResult.OK.Equals (dialog.ShowDialog ()))
				{
					// Going through the property setter refreshes the summary and raises
					// StateChanged; the flag is then set so Write will assign the result.
					JoinedDataSets = dialog.JoinedDataSets;
					_joinedDataSetsUpdated = true;
				}
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">True if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose (bool disposing)
		{
			if (disposing && (this.components != null))
			{
				this.components.Dispose();
			}
			base.Dispose (disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// This method is required for Windows Forms designer support.
		/// Do not change the method contents inside the source code editor. The Forms designer might
		/// not be able to load this method if it was changed manually.
		/// </summary>
		private void InitializeComponent ()
		{
			this.browseButton = new System.Windows.Forms.Button();
			this.joinTextBox = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
			this.tableLayoutPanel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// browseButton
			// 
			this.browseButton.Anchor = System.Windows.Forms.AnchorStyles.Left;
			this.browseButton.Location = new System.Drawing.Point(244, 0);
			this.browseButton.Margin = new System.Windows.Forms.Padding(0);
			this.browseButton.Name = "browseButton";
			this.browseButton.Size = new System.Drawing.Size(30, 23);
			this.browseButton.TabIndex = 3;
			this.browseButton.Text = "...";
			this.browseButton.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			this.browseButton.UseVisualStyleBackColor = true;
			this.browseButton.Click += new System.EventHandler(this.BrowseButton_Click);
			// 
			// joinTextBox
			// 
			this.joinTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.joinTextBox.Location = new System.Drawing.Point(0, 0);
			this.joinTextBox.Margin = new System.Windows.Forms.Padding(0, 0, 2, 0);
			this.joinTextBox.Name = "joinTextBox";
			// Read-only because the text is only a summary; the list changes through the dialog.
			this.joinTextBox.ReadOnly = true;
			this.joinTextBox.Size = new System.Drawing.Size(242, 23);
			this.joinTextBox.TabIndex = 1;
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(4, 3);
			this.label1.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(93, 15);
			this.label1.TabIndex = 0;
			this.label1.Text = "&Joined data sets:";
			// 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 2;
            // The two absolute columns fit the text box (242 pixels plus its 2-pixel right margin)
            // and the 30-pixel button, adding up to the panel's 274-pixel width.
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 244F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.tableLayoutPanel1.Controls.Add(this.joinTextBox, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.browseButton, 1, 0);
			this.tableLayoutPanel1.Location = new System.Drawing.Point(162, 0);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			this.tableLayoutPanel1.RowCount = 1;
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tableLayoutPanel1.Size = new System.Drawing.Size(274, 23);
			this.tableLayoutPanel1.TabIndex = 4;
			// 
			// JoinedDataSetPropertiesControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.AutoSize = true;
			this.Controls.Add(this.label1);
			this.Controls.Add(this.tableLayoutPanel1);
			this.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
			this.Name = "JoinedDataSetPropertiesControl";
			this.Size = new System.Drawing.Size(441, 30);
			this.tableLayoutPanel1.ResumeLayout(false);
			this.tableLayoutPanel1.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}
}

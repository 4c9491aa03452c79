/*
 * Edits an ordered list of triggered behaviors: the list box shows one caption per trigger, and
 * the embedded properties control edits whichever trigger is selected. Edits flow back lazily:
 * _uncommittedIndex records the row the control was loaded from, and each selection change, New,
 * Move, OK click or control Changed event first writes the control's state into that row's
 * trigger. _isBufferingChangeEvents mutes the handlers while the code itself moves the selection.
 * UI updates and handlers start only after OnLoad sets _isLoaded.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ContentManager.DataModel;
using ContentManager.UI.Shared.Triggers;
using ZalvaTro.Download.Context;

namespace ContentManager.UI.Forms.Triggers
{
	public class TriggerPropertiesDialog : Form
	{
		/// <summary>
		/// While true, selection changes and control Changed events are ignored, so a selection the
		/// code makes itself cannot write the control's contents into the wrong row.
		/// </summary>
		private bool _isBufferingChangeEvents;
		/// <summary>
		/// Row the properties control was last loaded from, or -1 when nothing should be written
		/// back; it is cleared before rows are replaced, removed or reordered.
		/// </summary>
		private int _uncommittedIndex = -1;
		/// <summary>
		/// Set in OnLoad; until then UpdateUiState returns at once and control Changed events are
		/// not committed.
		/// </summary>
		private bool _isLoaded;

		private IContainer components;
		private Button _okButton;
		private Button _cancelButton;
		private TriggerPropertiesControl _triggerPropertiesControl;
		private Button _newTriggerButton;
		private Button _deleteTriggerButton;
		private ListBox _triggerListBox;
		private Button _moveUpButton;
		private Button _moveDownButton;
		private Label _noBehaviorLabel;
		private GroupBox _eventBehaviorGroupBox;

		/// <summary>
		/// Bound to _triggerListBox; each item holds the properties control so its caption can name
		/// the current scheduled items.
		/// </summary>
		private readonly BindingList<TriggeredBehaviorItem> _triggerItems = new BindingList<TriggeredBehaviorItem>();

		
		/// <summary>
		/// Selection and Changed handlers are attached in OnLoad, not here, so assigning Triggers
		/// before the dialog shows commits nothing.
		/// </summary>
		[SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
		public TriggerPropertiesDialog(
			IPlayerContext context,
			IListBehaviorControlFactory listBehaviorControlFactory)
		{
			InitializeComponent();

			_triggerListBox.DataSource = _triggerItems;
			_triggerListBox.DisplayMember = nameof(TriggeredBehaviorItem.Caption);

			CancelButton = _cancelButton;
			AcceptButton = _okButton;

			_newTriggerButton.Click += NewTriggerButton_Click;
			_deleteTriggerButton.Click += DeleteTriggerButton_Click;
			_okButton.Click += OkButton_Click;

			_triggerPropertiesControl.Context = context;
			_triggerPropertiesControl.ListBehaviorControlFactory = listBehaviorControlFactory;
		}

		/// <summary>
		/// This constructor exists for the WinForm designer.  
		/// It should never be called from user code.
		/// </summary>
		private TriggerPropertiesDialog() : this(null, null) { }

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public IEnumerable<TriggerEventType> AllowedEventTypes
		{
			get => _triggerPropertiesControl.AllowedEventTypes;
			set => _triggerPropertiesControl.AllowedEventTypes = value;
		}

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public IEnumerable<GestureType> AllowedEventGestures
		{
			get => _triggerPropertiesControl.AllowedEventGestures;
			set => _triggerPropertiesControl.AllowedEventGestures = value;
		}

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public ScheduledContent ScheduledItem
		{
			get => _triggerPropertiesControl.SourceScheduledItem;
			set
			{
				Playlist.AssertValidScheduledItemOrNull(value);

				_triggerPropertiesControl.SourceScheduledItem = value;
			}
		}

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool IsTemplateOrPlaylist
		{
			get => _triggerPropertiesControl.IsTemplateOrPlaylist;
			set => _triggerPropertiesControl.IsTemplateOrPlaylist = value;
		}

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public IEnumerable<TriggeredBehavior> Triggers
		{
			get
			{
				// Yields the trigger objects themselves, which WriteTrigger updates in place.
				return _triggerItems.Select(item => item.Trigger);
			}
			set
			{
				// Cleared first so the bulk replace cannot write the control's contents into
				// whichever new trigger lands at the old index.
				ClearUncommittedIndex();

				// Notifications pause during the fill; InvalidateTriggerListBox then refreshes the
				// list box once.
				_triggerItems.RaiseListChangedEvents = false;
				_triggerItems.Clear();
				if (value != null)
				{
					// Triggers whose event the properties control rejects are dropped, so the
					// getter can return fewer items than were assigned.
					foreach (var t in value.Where(t => _triggerPropertiesControl.IsTriggerEventAllowed(t.Event)))
					{
						AddTrigger(t);
					}
				}
				_triggerItems.RaiseListChangedEvents = true;

				InvalidateTriggerListBox();
				UpdateUiState();
			}
		}

		private int TriggerCount => _triggerItems.Count;

		private void AddTrigger(TriggeredBehavior trigger)
		{
			_triggerItems.Add(new TriggeredBehaviorItem(trigger, _triggerPropertiesControl));
		}

		private TriggeredBehavior TriggerAt(int index)
		{
			return _triggerItems[index].Trigger;
		}

		private void RemoveTriggerAt(int index)
		{
			_triggerItems.RemoveAt(index);
		}

		private void OkButton_Click(object sender, EventArgs e)
		{
			CommitUncommittedTrigger();
		}

		private void CommitUncommittedTrigger()
		{
			// Writes back only when a row is tracked and the control is enabled; the list box is
			// refreshed either way so captions show earlier writes.
			if (_uncommittedIndex >= 0 && _triggerPropertiesControl.Enabled)
			{
				_triggerPropertiesControl.WriteTrigger(TriggerAt(_uncommittedIndex));
			}

			InvalidateTriggerListBox();
		}

		private void DeleteTriggerButton_Click(object sender, EventArgs e)
		{
			int index = _triggerListBox.SelectedIndex;
			if (index >= 0)
			{
				ClearUncommittedIndex();
				// Buffering stays on through the removal so the list box's own selection change
				// commits nothing; SetSelectedTriggerIndex turns it off.
				_isBufferingChangeEvents = true;
				RemoveTriggerAt(index);

				// Selects the previous row, or the first row when the first was deleted. With
				// three items, deleting index 0 selects 0 and deleting index 2 selects 1; deleting
				// the only item selects -1, which clears the selection.
				SetSelectedTriggerIndex(TriggerCount == 0 || index > 0 ? index - 1 : 0);
			}
		}

		private void NewTriggerButton_Click(object sender, EventArgs e)
		{
			CommitUncommittedTrigger();
			ClearUncommittedIndex();

			var trigger = new TriggeredBehavior();
			// The new trigger is seeded from what the control shows; if that gives no event or
			// behavior, the control's default trigger is used.
			_triggerPropertiesControl.WriteTrigger(trigger);
			if (trigger.Event == null || trigger.Behavior == null)
			{
				trigger = _triggerPropertiesControl.CreateDefaultTrigger();
			}

			AddTrigger(trigger);

			SetSelectedTriggerIndex(TriggerCount - 1);
		}

		private void SetSelectedTriggerIndex(int index)
		{
			// Order matters: UpdateUiState loads the new row into the control before
			// UpdateUncommittedIndex starts tracking it, so the next commit writes back the same
			// row.
			_isBufferingChangeEvents = true;
			_triggerListBox.SelectedIndex = index;
			_isBufferingChangeEvents = false;
			InvalidateTriggerListBox();
			UpdateUiState();
			UpdateUncommittedIndex();
		}

		private void TriggerPropertiesControl_Changed(object sender, EventArgs e)
		{
			// Once loaded, each edit in the control is written straight into the tracked trigger
			// and the OK button is re-checked.
			if (_isLoaded && !_isBufferingChangeEvents)
			{
				CommitUncommittedTrigger();
				CheckOkButton();
			}
		}

		private void InvalidateTriggerListBox()
		{
			_triggerItems.ResetBindings();
		}

		private void CheckOkButton()
		{
			_okButton.Enabled = IsValid;
		}

		/// <summary>
		/// An empty list is valid; otherwise validity is what the control reports for the trigger
		/// it is showing.
		/// </summary>
		public bool IsValid => TriggerCount == 0 || _triggerPropertiesControl.IsValid;

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			_isLoaded = true;

			// Attached only here, after base.OnLoad, so setup done before the dialog shows fires
			// no commits.
			_triggerListBox.SelectedIndexChanged += TriggerListBox_SelectedIndexChanged;
			_triggerPropertiesControl.Changed += TriggerPropertiesControl_Changed;

			ClearUncommittedIndex();
			UpdateUiState();
			UpdateUncommittedIndex();

			CheckOkButton();
		}

		private void ClearUncommittedIndex()
		{
			_uncommittedIndex = -1;
		}

		private void UpdateUncommittedIndex()
		{
			_uncommittedIndex = _triggerListBox.SelectedIndex;
		}

		private void TriggerListBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (!_isBufferingChangeEvents)
			{
				CommitUncommittedTrigger();
				ClearUncommittedIndex();
				UpdateUiState();
				UpdateUncommittedIndex();
			}
		}

		private void UpdateUiState()
		{
			if (!_isLoaded)
			{
				return;
			}

			int index = _triggerListBox.SelectedIndex;
			// With no selection the editor is hidden and only the placeholder label shows.
			if (index < 0)
			{
				_noBehaviorLabel.Visible = true;
				_triggerPropertiesControl.Visible = _deleteTriggerButton.Enabled = _moveDownButton.Enabled = _moveUpButton.Enabled = false;
			}
			else
			{
				_noBehaviorLabel.Visible = false;
				_triggerPropertiesControl.Visible = _deleteTriggerButton.Enabled = true;
				_triggerPropertiesControl.ReadTrigger(TriggerAt(index));

				_moveUpButton.Enabled = CanMoveUp;
				_moveDownButton.Enabled = CanMoveDown;
			}

			CheckOkButton();
		}

		private bool CanMoveUp => _triggerListBox.SelectedIndex > 0;

		private bool CanMoveDown
		{
			get
			{
				int index = _triggerListBox.SelectedIndex;
				// With three triggers, only indexes 0 and 1 can move down.
				return index >= 0 && index < TriggerCount - 1;
			}
		}

		private void MoveUpButton_Click(object sender, EventArgs e)
		{
			if (CanMoveUp)
			{
				MoveSelectedTrigger(-1);
			}
		}

		private void MoveDownButton_Click(object sender, EventArgs e)
		{
			if (CanMoveDown)
			{
				MoveSelectedTrigger(1);
			}
		}

		private void MoveSelectedTrigger(int delta)
		{
			CommitUncommittedTrigger();
			ClearUncommittedIndex();

			int i = _triggerListBox.SelectedIndex;
			// Math.Sign limits a move to one step whatever delta is passed.
			int j = i + Math.Sign(delta);

			// Notifications pause across the swap because after the first assignment both rows
			// hold the same item; SetSelectedTriggerIndex refreshes the list box afterwards.
			_triggerItems.RaiseListChangedEvents = false;
			var t = _triggerItems[i];
			_triggerItems[i] = _triggerItems[j];
			_triggerItems[j] = t;
			_triggerItems.RaiseListChangedEvents = true;
			SetSelectedTriggerIndex(j);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			_okButton = new Button();
			_cancelButton = new Button();
			_newTriggerButton = new Button();
			_deleteTriggerButton = new Button();
			_triggerListBox = new ListBox();
			_moveUpButton = new Button();
			_moveDownButton = new Button();
			_noBehaviorLabel = new Label();
			_eventBehaviorGroupBox = new GroupBox();
			_triggerPropertiesControl = new TriggerPropertiesControl();
			_eventBehaviorGroupBox.SuspendLayout();
			SuspendLayout();
			// 
			// _okButton
			// 
			_okButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			_okButton.DialogResult = DialogResult.OK;
			_okButton.Location = new Point(564, 997);
			_okButton.Margin = new Padding(6, 5, 6, 5);
			_okButton.Name = "_okButton";
			_okButton.Size = new Size(126, 45);
			_okButton.TabIndex = 100;
			_okButton.Text = "OK";
			_okButton.UseVisualStyleBackColor = true;
			// 
			// _cancelButton
			// 
			_cancelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			_cancelButton.DialogResult = DialogResult.Cancel;
			_cancelButton.Location = new Point(701, 997);
			_cancelButton.Margin = new Padding(6, 5, 6, 5);
			_cancelButton.Name = "_cancelButton";
			_cancelButton.Size = new Size(126, 45);
			_cancelButton.TabIndex = 101;
			_cancelButton.Text = "Cancel";
			_cancelButton.UseVisualStyleBackColor = true;
			// 
			// _newTriggerButton
			// 
			_newTriggerButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			_newTriggerButton.Location = new Point(701, 17);
			_newTriggerButton.Name = "_newTriggerButton";
			_newTriggerButton.Size = new Size(126, 45);
			_newTriggerButton.TabIndex = 1;
			_newTriggerButton.Text = "&New";
			_newTriggerButton.UseVisualStyleBackColor = true;
			// 
			// _deleteTriggerButton
			// 
			_deleteTriggerButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			_deleteTriggerButton.Location = new Point(701, 70);
			_deleteTriggerButton.Name = "_deleteTriggerButton";
			_deleteTriggerButton.Size = new Size(127, 45);
			_deleteTriggerButton.TabIndex = 2;
			_deleteTriggerButton.Text = "&Delete";
			_deleteTriggerButton.UseVisualStyleBackColor = true;
			// 
			// _triggerListBox
			// 
			_triggerListBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			_triggerListBox.FormattingEnabled = true;
			_triggerListBox.ItemHeight = 25;
			_triggerListBox.Location = new Point(14, 17);
			_triggerListBox.Margin = new Padding(6, 5, 6, 5);
			_triggerListBox.Name = "_triggerListBox";
			_triggerListBox.Size = new Size(675, 179);
			_triggerListBox.TabIndex = 0;
			// 
			// _moveUpButton
			// 
			_moveUpButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			_moveUpButton.Location = new Point(701, 122);
			_moveUpButton.Name = "_moveUpButton";
			_moveUpButton.Size = new Size(126, 45);
			_moveUpButton.TabIndex = 3;
			_moveUpButton.Text = "Move &Up";
			_moveUpButton.UseVisualStyleBackColor = true;
			_moveUpButton.Click += MoveUpButton_Click;
			// 
			// _moveDownButton
			// 
			_moveDownButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			_moveDownButton.Location = new Point(701, 173);
			_moveDownButton.Name = "_moveDownButton";
			_moveDownButton.Size = new Size(126, 45);
			_moveDownButton.TabIndex = 4;
			_moveDownButton.Text = "Move &Down";
			_moveDownButton.UseVisualStyleBackColor = true;
			_moveDownButton.Click += MoveDownButton_Click;
			// 
			// _noBehaviorLabel
			// 
			_noBehaviorLabel.AutoSize = true;
			_noBehaviorLabel.Location = new Point(73, 230);
			_noBehaviorLabel.Margin = new Padding(6, 0, 6, 0);
			_noBehaviorLabel.Name = "_noBehaviorLabel";
			_noBehaviorLabel.Size = new Size(661, 25);
			_noBehaviorLabel.TabIndex = 104;
			_noBehaviorLabel.Text = "No behaviors have been created. Click the New button above to create a behavior.";
			// 
			// _eventBehaviorGroupBox
			// 
			_eventBehaviorGroupBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			_eventBehaviorGroupBox.Controls.Add(_noBehaviorLabel);
			_eventBehaviorGroupBox.Controls.Add(_triggerPropertiesControl);
			_eventBehaviorGroupBox.Location = new Point(14, 230);
			_eventBehaviorGroupBox.Margin = new Padding(3, 0, 3, 5);
			_eventBehaviorGroupBox.Name = "_eventBehaviorGroupBox";
			_eventBehaviorGroupBox.Padding = new Padding(10, 0, 10, 8);
			_eventBehaviorGroupBox.Size = new Size(811, 757);
			_eventBehaviorGroupBox.TabIndex = 10;
			_eventBehaviorGroupBox.TabStop = false;
			// 
			// _triggerPropertiesControl
			// 
			_triggerPropertiesControl.Dock = DockStyle.Fill;
			_triggerPropertiesControl.ListBehaviorControlFactory = null;
			_triggerPropertiesControl.Location = new Point(10, 24);
			_triggerPropertiesControl.Margin = new Padding(0);
			_triggerPropertiesControl.Name = "_triggerPropertiesControl";
			_triggerPropertiesControl.Size = new Size(791, 725);
			_triggerPropertiesControl.TabIndex = 0;
			// 
			// TriggerPropertiesDialog
			// 
			AutoScaleDimensions = new SizeF(10F, 25F);
			AutoScaleMode = AutoScaleMode.Font;
			ClientSize = new Size(847, 1062);
			Controls.Add(_eventBehaviorGroupBox);
			Controls.Add(_moveDownButton);
			Controls.Add(_moveUpButton);
			Controls.Add(_triggerListBox);
			Controls.Add(_deleteTriggerButton);
			Controls.Add(_newTriggerButton);
			Controls.Add(_cancelButton);
			Controls.Add(_okButton);
			Icon = Properties.Resources.ContentManagerClient;
			Margin = new Padding(6, 5, 6, 5);
			Name = "TriggerPropertiesDialog";
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			Text = "Triggers";
			_eventBehaviorGroupBox.ResumeLayout(false);
			_eventBehaviorGroupBox.PerformLayout();
			ResumeLayout(false);
		}

		private class TriggeredBehaviorItem
		{
			private readonly TriggerPropertiesControl _triggerPropertiesControl;

			public TriggeredBehavior Trigger { get; }

			public TriggeredBehaviorItem(TriggeredBehavior trigger, TriggerPropertiesControl triggerPropertiesControl)
			{
				Trigger = trigger ?? throw new ArgumentNullException(nameof(trigger));
				_triggerPropertiesControl = triggerPropertiesControl ?? throw new ArgumentNullException(nameof(triggerPropertiesControl));
			}

			/// <summary>
			/// Recomputed on each binding reset, so captions follow edits written into Trigger.
			/// </summary>
			public string Caption => Trigger.Event + " => " + Trigger.Behavior.ToString(ScheduledItem, TargetItem);

			public override string ToString()
			{
				return Caption;
			}

			private ScheduledContent ScheduledItem => _triggerPropertiesControl.SourceScheduledItem;

			private ScheduledContent TargetItem
			{
				get
				{
					// For a PlayContentClickBehavior whose TemplateId parses as a Guid and whose
					// source item sits in a Playlist, the target is looked up in that playlist by
					// id and TemplateIndex; if any check or the lookup fails, the control's
					// TargetScheduledItem is used.
					if (ScheduledItem is not null
						&& Trigger.Behavior is PlayContentClickBehavior addr
						&& addr.Address is not null
						&& Guid.TryParse(addr.Address.TemplateId, out var templateId)
						&& ScheduledItem.Parent is Playlist playlist)
					{
						return playlist.FindScheduledContent(
							ScheduledContent.FromGlobalIdToScheduledId(playlist.ScheduledItems, templateId, addr.Address.TemplateIndex))
							?? _triggerPropertiesControl.TargetScheduledItem;
					}

					return _triggerPropertiesControl.TargetScheduledItem;
				}
			}
		}
	}
}

/*
 * Edits a PlayContentClickBehavior for one scheduled content item, using combo boxes for the
 * template, region, action and content, plus a child-player checkbox and a parameters list. The
 * public constructor links two list helpers to the template and region combo boxes. The region
 * list is fed from the template list, and the content combo is refilled from whichever region is
 * selected. Reading Behavior builds a new ContentAddress from the selections and then writes the
 * chosen action onto it. Assigning Behavior runs the reverse path: it resolves the address to a
 * scheduled item, selects the template and then the region, and restores the action last.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows.Forms;

using ContentManager.DataModel;
using ContentManager.UI.Forms.Controls;
using ContentManager.UI.Shared.Triggers;
using ZalvaTro.Download.Context;
using ZalvaTro.UtilWpf.ViewModels;
using ContentManager.Util;

namespace ContentManager.UI.Forms.Triggers;

using UI.Shared;

internal class PlayContentBehaviorControl : UserControl, IBehaviorControl {
	/// <summary>
	/// Built over the template combo box and handed to the region list, which reads its selection.
	/// </summary>
	readonly ScheduledTemplateList _targetTemplates;
	readonly ScheduledRegionList _targetScheduledRegions;
	readonly IPlayerContext _context;
	readonly ScheduledContent _sourceScheduledItem;


	#region Initialize

	private IContainer components;
	private CheckBox _playAsChildPlayerCheckBox;
	private ComboBox _targetContentComboBox;
	private Label _targetTemplateLabel;
	private ComboBox _targetTemplateComboBox;
	private ComboBox _targetRegionComboBox;
	private Label _targetRegionLabel;
	private Label _parametersLabel;
	private ComboBox _actionComboBox;
	private Label _actionLabel;
	private Label _targetContentLabel;
	private NameValueControl _parametersControl;

	/// <summary>
	/// Only builds the controls and action items. The public constructor chains here before
	/// attaching handlers, so the action combo's initial selection runs no handler.
	/// </summary>
	private PlayContentBehaviorControl() {
		InitializeComponent();

		InitializeActionComboBox();
	}

	/// <summary>
	/// Item order must match the Action enum, because SelectedAction converts between the two by
	/// casting the index.
	/// </summary>
	void InitializeActionComboBox() {
		_actionComboBox.BeginUpdate();
		_actionComboBox.Items.Add("Play specific content");
		_actionComboBox.Items.Add("Advance content");
		_actionComboBox.Items.Add("Rewind content");
		_actionComboBox.Items.Add("Start region");
		_actionComboBox.Items.Add("End region");
		_actionComboBox.EndUpdate();
		_actionComboBox.SelectedIndex = 0;
	}

	enum Action {
		PlaySpecificContent,
		AdvanceContent,
		RewindContent,
		StartRegion,
		EndRegion
	}

	/// <summary>
	/// For example, choosing "Start region" gives index 3, which casts to Action.StartRegion.
	/// </summary>
	Action SelectedAction {
		get { return (Action)_actionComboBox.SelectedIndex; }
		set { _actionComboBox.SelectedIndex = (int)value; }
	}
	#endregion


	/// <summary>
	/// Creates a new instance of PlayContentBehaviorControl.
	/// </summary>
	/// <param name="sourceScheduledItem">The scheduled content item to which this behavior belongs.</param>
	/// <param name="context">The content manager's mode of operation 
	/// (standalone or scss managed).</param>
	public PlayContentBehaviorControl(ScheduledContent sourceScheduledItem, IPlayerContext context) : this() {
		if (sourceScheduledItem == null) {
			throw new ArgumentNullException(nameof(sourceScheduledItem));
		}

		_sourceScheduledItem = sourceScheduledItem;
		_context = context;

		_targetTemplateComboBox.SelectedIndexChanged += TargetTemplateComboBox_SelectedIndexChanged;
		_targetContentComboBox.SelectedIndexChanged += TargetContentComboBox_SelectedIndexChanged;

		_actionComboBox.SelectedIndexChanged += ActionComboBox_SelectedIndexChanged;

		// The region list takes the template list so it can follow the template selection. Both
		// must exist before UpdateTargetContentUi runs, because it returns early otherwise.
		_targetTemplates = new ScheduledTemplateList(SourceScheduledItem, _targetTemplateComboBox);
		_targetScheduledRegions = new ScheduledRegionList(_targetTemplates, _targetRegionComboBox);
		_targetScheduledRegions.SelectedRegionChanged += TargetScheduledRegions_SelectedRegionChanged;

		// Hides the action and content controls until a region is selected.
		UpdateTargetContentUi();
	}

	/// <summary>
	/// Context supplies the DataHelper that GetScheduledItemIdFromAddress uses to check that a
	/// template or app id exists.
	/// </summary>
	[Browsable(false)]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
	public IPlayerContext Context => _context;

	/// <summary>
	/// Gets the scheduled content item to which this behavior belongs.
	/// </summary>
	[Browsable(false)]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
	public ScheduledContent SourceScheduledItem => _sourceScheduledItem;

	/// <summary>
	/// Gets the scheduled content item currently selected as the target.
	/// </summary>
	[Browsable(false)]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
	public ScheduledContent TargetScheduledItem => _targetTemplates?.SelectedItem;

	/// <summary>
	/// A region change refills the content list and updates visibility before listeners are told.
	/// </summary>
	private void TargetScheduledRegions_SelectedRegionChanged(object sender, EventArgs e) {
		UpdateTargetContentUi();
		OnChanged(EventArgs.Empty);
	}

	private void UpdateTargetContentUi() {
		if (_targetTemplates == null || _targetScheduledRegions == null) {
			return;
		}

		bool visible;
		// A template must be selected, and the region list must both allow selection and have one.
		if (_targetTemplates.SelectedItem is { } t && _targetScheduledRegions.CanSelect && _targetScheduledRegions.HasSelection) {
			visible = true;

			var selectedRegionId = _targetScheduledRegions.SelectedId;
			// The region is looked up among the template's direct ScheduledContents by unique id.
			// If none matches, the content combo keeps its previous list.
			var r = t.ScheduledContents.FirstOrDefault(r => selectedRegionId.Equals(r.ContentUniqueId));
			if (r != null) {
				PopulateTargetContentComboBox(r);
			}
		} else {
			// Revert to "play specific content" to avoid usability issues with end users.
			SelectedAction = Action.PlaySpecificContent;
			visible = false;
		}

		// Action and content controls appear only when a region is selected. The template, region
		// and parameters controls stay visible.
		_targetContentLabel.Visible = _targetContentComboBox.Visible = _playAsChildPlayerCheckBox.Visible = visible;
		_actionComboBox.Visible = _actionLabel.Visible = visible;
	}

	private void PopulateTargetContentComboBox(ScheduledContent region) {
		// Build a flat list -- what the end-user sees won't necessarily be a flat list,
		// but will instead reflect the hierarchy of the parent template.
		List<ScheduledContent> list = new();
		TriggerPropertiesControl.CollectScheduledContents(region, list);

		_targetContentComboBox.BeginUpdate();
		// ValueMember makes SelectedValue return the item's ContentUniqueId, which is what the
		// address stores and what ReadRadioButtons selects by.
		_targetContentComboBox.ValueMember = nameof(ScheduledContent.ContentUniqueId);
		_targetContentComboBox.DisplayMember = nameof(ScheduledContent.Name);
		_targetContentComboBox.DataSource = list;
		_targetContentComboBox.EndUpdate();
	}

	private void TargetTemplateComboBox_SelectedIndexChanged(object sender, EventArgs e) {
		UpdateControls();

		OnChanged(EventArgs.Empty);
	}

	private void TargetContentComboBox_SelectedIndexChanged(object sender, EventArgs e) {
		OnChanged(EventArgs.Empty);
	}

	/// <summary>
	/// Only PlaySpecificContent needs a content item, so the content picker and child-player
	/// checkbox are disabled for every other action.
	/// </summary>
	private void UpdateControls() {
		_targetContentComboBox.Enabled = _targetContentLabel.Enabled = _playAsChildPlayerCheckBox.Enabled =
			SelectedAction == Action.PlaySpecificContent;
	}

	/// <summary>
	/// Gets whether the state of this control is valid, as far as can be
	/// ascertained without going to disk / another process.
	/// </summary>
	[Browsable(false)]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
	public bool IsValid {
		get {
			// Without a selected template, no action is valid.
			if (_targetTemplates == null || !_targetTemplates.HasSelection) {
				return false;
			}

			switch (SelectedAction) {
				case Action.AdvanceContent:
				case Action.RewindContent:
					return true;

				default: {
					// For PlaySpecificContent, StartRegion and EndRegion, having no region
					// selected counts as valid. With a region selected, a content item must also
					// be chosen. For example, region index 2 with content index -1 is invalid.
					if (_targetRegionComboBox.SelectedIndex < 0) {
						return true;
					}

					return _targetContentComboBox.SelectedIndex >= 0;
				}
			}
		}
	}

	#region Changed Event

	/// <summary>
	/// Occurs when the user makes a change.
	/// </summary>
	public event EventHandler Changed;

	/// <summary>
	/// Raises the Changed event.
	/// </summary>
	/// <param name="e"></param>
	protected virtual void OnChanged(EventArgs e) {
		Changed?.Invoke(this, e);
	}

	#endregion

	/// <summary>
	/// Creates a default InteractiveClickBehavior.
	/// </summary>
	public InteractiveClickBehavior CreateDefaultBehavior() {
		// Unlike the Behavior getter, this copies the selected content id whatever the action is,
		// and it sets no action flag and no WantPush.
		return new PlayContentClickBehavior { Address = CreateDefaultAddress() };
	}

	ContentAddress CreateDefaultAddress() {
		ContentAddress ca = new();

		if (_targetTemplates != null && _targetTemplates.HasSelection) {
			// The selected scheduled item id is converted, within the source item's parent
			// playlist, into the template id and index that the address stores.
			ScheduledContent.FromScheduledIdToGlobalId(SourceScheduledItem.FindParentPlaylist().ScheduledItems, _targetTemplates.SelectedId, out var id, out var idx);
			ca.TemplateId = id.ToString();
			ca.TemplateIndex = idx;
		}
		if (_targetScheduledRegions != null && _targetScheduledRegions.CanSelect && _targetScheduledRegions.HasSelection) {
			ca.RegionId = _targetScheduledRegions.SelectedId.ToString();
		}

		var contentId = _targetContentComboBox.SelectedValue;
		if (contentId != null) {
			ca.ContentId = contentId.ToString();
		}

		return ca;
	}

	/// <summary>
	/// Gets or sets the InteractiveClickBehavior data currently represented by this control.
	/// </summary>
	[Browsable(false)]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
	public InteractiveClickBehavior Behavior {
		get {
			var parameters = _parametersControl.NameValues;
			// Arguments stays null rather than an empty container when no parameters are entered.
			PlayContentClickBehavior r = new PlayContentClickBehavior {
				Address = GetAddressFromSelectedTemplate(),
				Arguments = parameters.Any() ? new QueryContainer { Pairs = parameters } : null
			};
			// The address starts without a content id. WriteRadioButtons adds one only for
			// PlaySpecificContent.
			WriteRadioButtons(r);
			return r;
		}
		set {
			// Only PlayContentClickBehavior is accepted. Any other type, or null, throws.
			if (value is not PlayContentClickBehavior pcb) {
				throw new ArgumentException("value must be of type PlayContentClickBehavior");
			}

			_parametersControl.NameValues = value.Arguments?.Pairs;

			var address = pcb.Address;
			if (address != null) {
				var scheduledItemId = GetScheduledItemIdFromAddress(address);
				// The template is selected before the region because the region list is built from
				// the template list's selection. An empty RegionId selects Guid.Empty, and a
				// malformed one makes the Guid constructor throw.
				_targetTemplates.SelectItem(scheduledItemId);
				_targetScheduledRegions.SelectRegion(string.IsNullOrEmpty(address.RegionId) ? Guid.Empty : new Guid(address.RegionId));
			}

			// UpdateTargetContentUi resets the action when no region is selected. Restoring the
			// action last keeps it from being overwritten by a reset triggered during template or
			// region selection.
			ReadRadioButtons(pcb);
		}
	}

	ContentAddress GetAddressFromSelectedTemplate() {
		ContentAddress ca = new();

		if (_targetTemplates != null && _targetTemplates.HasSelection) {
			ScheduledContent.FromScheduledIdToGlobalId(SourceScheduledItem.FindParentPlaylist().ScheduledItems, _targetTemplates.SelectedId, out var id, out var idx);
			ca.TemplateId = id.ToString();
			ca.TemplateIndex = idx;
		}
		if (_targetScheduledRegions != null && _targetScheduledRegions.CanSelect && _targetScheduledRegions.HasSelection) {
			ca.RegionId = _targetScheduledRegions.SelectedId.ToString();
		}

		return ca;
	}

	void WriteRadioButtons(PlayContentClickBehavior pcb) {
		ContentAddress address = pcb.Address;

		// Sets only the flag that matches the action on a newly built address. PlaySpecificContent
		// sets no flag and records the selected content id instead.
		switch (SelectedAction) {
			case Action.AdvanceContent:
				address.IsAdvance = true;
				break;

			case Action.RewindContent:
				address.IsRewind = true;
				break;

			case Action.StartRegion:
				address.IsStartRegion = true;
				break;

			case Action.EndRegion:
				address.IsEndRegion = true;
				break;

			default: {
				object o = _targetContentComboBox.SelectedValue;
				if (o != null) {
					address.ContentId = o.ToString();
				}
				break;
			}
		}

		// WantPush is saved for every action, even when the checkbox is hidden or disabled.
		pcb.WantPush = _playAsChildPlayerCheckBox.Checked;
	}

	/// <summary>
	/// Returns Guid.Empty whenever the address cannot be mapped to a scheduled item. A malformed
	/// TemplateId throws from the Guid constructor.
	/// </summary>
	Guid GetScheduledItemIdFromAddress(ContentAddress ca) {
		Guid scheduledId = Guid.Empty;
		Guid templateId = string.IsNullOrEmpty(ca.TemplateId) ? Guid.Empty : new Guid(ca.TemplateId);

		if (templateId == Guid.Empty) {
			// No template explicitly specified. Whether or not a region was
			// specified determines whether we attempt the play as a child player.
			if (!ContentManager.Util.Forms.IsNullOrEmptyGuid(ca.RegionId)) {
				// A region with no template means the region belongs to the source item itself.
				scheduledId = SourceScheduledItem.UniqueId;
			}
		} else if (Context.DataHelper.FindTemplate(templateId) != null || Context.DataHelper.FindApp(templateId) != null) {
			if (SourceScheduledItem.Parent is Playlist container) {
				scheduledId = ScheduledContent.FromGlobalIdToScheduledId(container.ScheduledItems, templateId, ca.TemplateIndex);
			}
		}

		return scheduledId;
	}

	void ReadRadioButtons(PlayContentClickBehavior pcb) {
		ContentAddress address = pcb.Address;
		if (address != null) {
			// Flags are checked in a fixed order. If several are set, the first one wins: advance,
			// then rewind, start region, end region.
			if (address.IsAdvance) {
				SelectedAction = Action.AdvanceContent;
			} else if (address.IsRewind) {
				SelectedAction = Action.RewindContent;
			} else if (address.IsStartRegion) {
				SelectedAction = Action.StartRegion;
			} else if (address.IsEndRegion) {
				SelectedAction = Action.EndRegion;
			} else {
				SelectedAction = Action.PlaySpecificContent;
				// An empty or unparsable ContentId leaves the content selection unchanged.
				if (Guid.TryParse(address.ContentId, out var v)) {
					_targetContentComboBox.SelectedValue = v;
				}
			}
		}

		// WantPush is restored even when the address is null.
		_playAsChildPlayerCheckBox.Checked = pcb.WantPush;
	}


	private void ActionComboBox_SelectedIndexChanged(object sender, EventArgs e) {
		UpdateControls();

		OnChanged(EventArgs.Empty);
	}

	private void _targetContentComboBox_SelectedIndexChanged(object sender, EventArgs e) {
		OnChanged(EventArgs.Empty);
	}

	private void _playAsChildPlayerCheckBox_CheckedChanged(object sender, EventArgs e) {
		OnChanged(EventArgs.Empty);
	}

	protected override void Dispose(bool disposing) {
		if (disposing && components != null) {
			components.Dispose();
		}

		base.Dispose(disposing);
	}

	#region Designer Generated Code

	/// <summary>
	/// Required method for Designer support - do not modify
	/// the contents of this method with the code editor.
	/// </summary>
	[MemberNotNull(nameof(_actionComboBox))]
	[MemberNotNull(nameof(_playAsChildPlayerCheckBox))]
	[MemberNotNull(nameof(_targetContentComboBox))]
	[MemberNotNull(nameof(_targetContentLabel))]
	[MemberNotNull(nameof(_targetTemplateLabel))]
	[MemberNotNull(nameof(_targetTemplateComboBox))]
	[MemberNotNull(nameof(_targetRegionComboBox))]
	[MemberNotNull(nameof(_targetRegionLabel))]
	[MemberNotNull(nameof(_parametersLabel))]
	[MemberNotNull(nameof(_parametersControl))]
	[MemberNotNull(nameof(_actionLabel))]
	private void InitializeComponent() {

		this._playAsChildPlayerCheckBox = new CheckBox();
		this._targetContentComboBox = new ComboBox();
		this._targetTemplateLabel = new Label();
		this._targetTemplateComboBox = new ComboBox();
		this._targetRegionComboBox = new ComboBox();
		this._targetRegionLabel = new Label();
		this._parametersLabel = new Label();
		this._parametersControl = new NameValueControl();
		this._actionComboBox = new ComboBox();
		this._actionLabel = new Label();
		this._targetContentLabel = new Label();
		this.SuspendLayout();
		// 
		// _playAsChildPlayerCheckBox
		// 
		this._playAsChildPlayerCheckBox.AutoSize = true;
		this._playAsChildPlayerCheckBox.Location = new System.Drawing.Point(5, 141);
		this._playAsChildPlayerCheckBox.Margin = new Padding(4);
		this._playAsChildPlayerCheckBox.Name = "_playAsChildPlayerCheckBox";
		this._playAsChildPlayerCheckBox.Size = new System.Drawing.Size(213, 19);
		this._playAsChildPlayerCheckBox.TabIndex = 8;
		this._playAsChildPlayerCheckBox.Text = "Play as a &child player when possible";
		this._playAsChildPlayerCheckBox.UseVisualStyleBackColor = true;
		this._playAsChildPlayerCheckBox.CheckedChanged += this._playAsChildPlayerCheckBox_CheckedChanged;
		// 
		// _targetContentComboBox
		// 
		this._targetContentComboBox.Anchor = (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
		this._targetContentComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
		this._targetContentComboBox.FormattingEnabled = true;
		this._targetContentComboBox.Location = new System.Drawing.Point(112, 113);
		this._targetContentComboBox.Margin = new Padding(0, 2, 0, 0);
		this._targetContentComboBox.Name = "_targetContentComboBox";
		this._targetContentComboBox.Size = new System.Drawing.Size(350, 23);
		this._targetContentComboBox.TabIndex = 7;
		this._targetContentComboBox.SelectedIndexChanged += this._targetContentComboBox_SelectedIndexChanged;
		// 
		// _targetTemplateLabel
		// 
		this._targetTemplateLabel.AutoSize = true;
		this._targetTemplateLabel.Location = new System.Drawing.Point(0, 7);
		this._targetTemplateLabel.Margin = new Padding(0);
		this._targetTemplateLabel.Name = "_targetTemplateLabel";
		this._targetTemplateLabel.Size = new System.Drawing.Size(92, 15);
		this._targetTemplateLabel.TabIndex = 0;
		this._targetTemplateLabel.Text = "&Target template:";
		// 
		// _targetTemplateComboBox
		// 
		this._targetTemplateComboBox.Anchor = (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
		this._targetTemplateComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
		this._targetTemplateComboBox.FormattingEnabled = true;
		this._targetTemplateComboBox.Location = new System.Drawing.Point(112, 4);
		this._targetTemplateComboBox.Margin = new Padding(0);
		this._targetTemplateComboBox.Name = "_targetTemplateComboBox";
		this._targetTemplateComboBox.Size = new System.Drawing.Size(350, 23);
		this._targetTemplateComboBox.TabIndex = 1;
		// 
		// _targetRegionComboBox
		// 
		this._targetRegionComboBox.Anchor = (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
		this._targetRegionComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
		this._targetRegionComboBox.FormattingEnabled = true;
		this._targetRegionComboBox.Location = new System.Drawing.Point(112, 34);
		this._targetRegionComboBox.Margin = new Padding(0, 2, 0, 0);
		this._targetRegionComboBox.Name = "_targetRegionComboBox";
		this._targetRegionComboBox.Size = new System.Drawing.Size(350, 23);
		this._targetRegionComboBox.TabIndex = 3;
		// 
		// _targetRegionLabel
		// 
		this._targetRegionLabel.AutoSize = true;
		this._targetRegionLabel.Location = new System.Drawing.Point(0, 38);
		this._targetRegionLabel.Margin = new Padding(0);
		this._targetRegionLabel.Name = "_targetRegionLabel";
		this._targetRegionLabel.Size = new System.Drawing.Size(79, 15);
		this._targetRegionLabel.TabIndex = 2;
		this._targetRegionLabel.Text = "Target &region:";
		// 
		// _parametersLabel
		// 
		this._parametersLabel.AutoSize = true;
		this._parametersLabel.Location = new System.Drawing.Point(0, 170);
		this._parametersLabel.Margin = new Padding(0, 6, 0, 0);
		this._parametersLabel.Name = "_parametersLabel";
		this._parametersLabel.Size = new System.Drawing.Size(69, 15);
		this._parametersLabel.TabIndex = 10;
		this._parametersLabel.Text = "&Parameters:";
		// 
		// _parametersControl
		// 
		this._parametersControl.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
		this._parametersControl.Location = new System.Drawing.Point(0, 188);
		this._parametersControl.Margin = new Padding(0);
		this._parametersControl.Name = "_parametersControl";
		this._parametersControl.Size = new System.Drawing.Size(462, 176);
		this._parametersControl.TabIndex = 13;
		// 
		// _actionComboBox
		// 
		this._actionComboBox.Anchor = (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
		this._actionComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
		this._actionComboBox.FormattingEnabled = true;
		this._actionComboBox.Location = new System.Drawing.Point(4, 86);
		this._actionComboBox.Margin = new Padding(0, 2, 0, 0);
		this._actionComboBox.Name = "_actionComboBox";
		this._actionComboBox.Size = new System.Drawing.Size(458, 23);
		this._actionComboBox.TabIndex = 5;
		// 
		// _actionLabel
		// 
		this._actionLabel.AutoSize = true;
		this._actionLabel.Location = new System.Drawing.Point(0, 69);
		this._actionLabel.Margin = new Padding(0);
		this._actionLabel.Name = "_actionLabel";
		this._actionLabel.Size = new System.Drawing.Size(45, 15);
		this._actionLabel.TabIndex = 4;
		this._actionLabel.Text = "&Action:";
		// 
		// _targetContentLabel
		// 
		this._targetContentLabel.AutoSize = true;
		this._targetContentLabel.Location = new System.Drawing.Point(2, 116);
		this._targetContentLabel.Margin = new Padding(0);
		this._targetContentLabel.Name = "_targetContentLabel";
		this._targetContentLabel.Size = new System.Drawing.Size(92, 15);
		this._targetContentLabel.TabIndex = 6;
		this._targetContentLabel.Text = "&Content to play:";
		// 
		// PlayContentBehaviorControl
		// 
		this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
		this.AutoScaleMode = AutoScaleMode.Font;
		this.Controls.Add(this._targetContentLabel);
		this.Controls.Add(this._actionLabel);
		this.Controls.Add(this._actionComboBox);
		this.Controls.Add(this._parametersLabel);
		this.Controls.Add(this._parametersControl);
		this.Controls.Add(this._targetRegionComboBox);
		this.Controls.Add(this._targetRegionLabel);
		this.Controls.Add(this._targetTemplateLabel);
		this.Controls.Add(this._targetTemplateComboBox);
		this.Controls.Add(this._playAsChildPlayerCheckBox);
		this.Controls.Add(this._targetContentComboBox);
		this.Margin = new Padding(4);
		this.Name = "PlayContentBehaviorControl";
		this.Size = new System.Drawing.Size(462, 364);
		this.ResumeLayout(false);
		this.PerformLayout();

	}

	#endregion

	/// <summary>
	/// Reports the runtime type of this control for the interface.
	/// </summary>
	Type IBehaviorControl.GetType() {
		return GetType();
	}
}

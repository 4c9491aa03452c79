/*
 * Edits one transition as a TransitionData: a combo box of TransitionMetadata picks the type, and
 * duration, direction, clipping and acceleration/deceleration inputs supply its settings. Picking
 * a type enables only the inputs its metadata allows, and the Data getter copies only those
 * settings into a new TransitionData. The setter raises _isSettingProgrammatically while it loads
 * values, so the two percentage handlers do not clamp each other mid-load. Those handlers keep
 * acceleration plus deceleration at or below 100.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ContentManager.DataModel;

namespace ContentManager.UI;

public partial class TransitionDataControl : UserControl {
	private TransitionMetadata[] _availableTransitions;
	/// <summary>
	/// Set while code writes values into the controls; both up-down handlers return at once while
	/// it is true.
	/// </summary>
	private bool                 _isSettingProgrammatically;

	public TransitionDataControl() {
		InitializeComponent();
		InitializeTransitionTypeComboBox();

		_isClippedCheckBox.Visible = true;

		// Selects None and loads zero ratios; this needs the combo box already filled by
		// InitializeTransitionTypeComboBox.
		Data = null;
	}

	private void InitializeTransitionTypeComboBox() {
		SetAvailableTransitions(TransitionMetadata.All);
	}

	/// <summary>
	/// Clearing the items drops the selection, so the Data getter throws until a new selection is
	/// made or Data is set.
	/// </summary>
	public void SetAvailableTransitions(IEnumerable<TransitionMetadata> transitions) {
		_availableTransitions = transitions.ToArray();

		_transitionTypeComboBox.BeginUpdate();
		_transitionTypeComboBox.Items.Clear();
		_transitionTypeComboBox.Items.AddRange(_availableTransitions);
		_transitionTypeComboBox.EndUpdate();
	}

	[Browsable(false)]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
	public TransitionData Data {
		get {
			// With no selected item (index -1), an InvalidOperationException is raised rather than
			// a null cast.
			var metadata = (TransitionMetadata) _transitionTypeComboBox.SelectedItem
			               ?? throw new InvalidOperationException($"Invalid transition name selected index: {_transitionTypeComboBox.SelectedIndex}");

			if (metadata == TransitionMetadata.None) return null;

			var data = new TransitionData { Name = metadata.Name };

			if (metadata.CanSetDuration) {
				data.SetDuration(TimeSpan.FromSeconds((double) _durationUpDown.Value));
			}

			if (metadata.CanSetDirection) {
				data.SetDirection(_directionControl.Value);
			}

			if (metadata.CanSetClipped) {
				data.SetIsClipped(_isClippedCheckBox.Checked);
			}

			// Ratios are set for every type: boxes showing 30 and 20 give 0.3 and 0.2.
			data.SetAccelerationRatios((double) _accelerationUpDown.Value / 100.0, (double) _decelerationUpDown.Value / 100.0);

			return data;
		}
		set {
			_isSettingProgrammatically = true;
			try {
				TransitionMetadata metadata;
				if (value == null) {
					_transitionTypeComboBox.SelectedItem = TransitionMetadata.None;
				} else {
					// Names match ignoring case under the current culture; a name not in the list
					// selects None.
					metadata = _availableTransitions.FirstOrDefault(x => x.Name.Equals(value.Name, StringComparison.CurrentCultureIgnoreCase))
					           ?? TransitionMetadata.None;
					_transitionTypeComboBox.SelectedItem = metadata;
				}

				// Called directly so the Enabled flags checked below match the new type before any
				// value is loaded.
				CheckSelectedTransitionType();

				if (_durationUpDown.Enabled) {
					_durationUpDown.Value = (decimal) value.Duration.TotalSeconds;
				}

				if (_directionControl.Enabled) {
					_directionControl.Value = value.Direction(TransitionDirection.Random);
				}

				if (_isClippedCheckBox.Enabled) {
					_isClippedCheckBox.Checked = value.IsClipped();
				}

				double acceleration, deceleration;
				if (value == null) {
					acceleration = deceleration = 0.0;
				} else {
					value.GetAccelerationRatios(out acceleration, out deceleration);
				}

				// Ratios go back to whole percentages: 0.254 becomes 25.
				_accelerationUpDown.Value = (decimal) Math.Round(100.0 * acceleration);
				_decelerationUpDown.Value = (decimal) Math.Round(100.0 * deceleration);
			} finally {
				_isSettingProgrammatically = false;
			}
		}
	}

	private void _transitionTypeComboBox_SelectedIndexChanged(object sender, EventArgs e) {
		CheckSelectedTransitionType();
	}

	private void CheckSelectedTransitionType() {
		var metadata = (TransitionMetadata) _transitionTypeComboBox.SelectedItem;
		_durationLabel.Enabled     = _durationUpDown.Enabled = _durationSecondsLabel.Enabled = metadata.CanSetDuration;
		_directionLabel.Enabled    = _directionControl.Enabled = metadata.CanSetDirection;
		_isClippedCheckBox.Enabled = metadata.CanSetClipped;
	}

	private void _accelerationUpDown_ValueChanged(object sender, EventArgs e) {
		if (_isSettingProgrammatically) return;
		_isSettingProgrammatically = true;
		try {
			var acceleration = (int) _accelerationUpDown.Value;
			var deceleration = (int) _decelerationUpDown.Value;
			// Example: acceleration raised to 70 while deceleration is 50 gives 120, so
			// deceleration drops to 30.
			if (acceleration + deceleration > 100) {
				_decelerationUpDown.Value = 100 - acceleration;
			}
		} finally {
			_isSettingProgrammatically = false;
		}
	}

	private void _decelerationUpDown_ValueChanged(object sender, EventArgs e) {
		if (_isSettingProgrammatically) return;
		_isSettingProgrammatically = true;
		try {
			var acceleration = (int) _accelerationUpDown.Value;
			var deceleration = (int) _decelerationUpDown.Value;
			if (acceleration + deceleration > 100) {
				// Mirror of the acceleration handler: deceleration 80 with acceleration 40 sets
				// acceleration to 20.
				_accelerationUpDown.Value = 100 - deceleration;
			}
		} finally {
			_isSettingProgrammatically = false;
		}
	}
}

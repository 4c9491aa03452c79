/*
 * Lists every TransitionDirection as its display text in a drop-down and exposes the choice as
 * Value. Entries are added in Enum.GetValues order and Value casts between enum and list index, so
 * each enum value must equal its position.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ContentManager.DataModel;
using Label = System.Windows.Forms.Label;

namespace ContentManager.UI;

public partial class TransitionDirectionControl : UserControl {
	public TransitionDirectionControl() {
		InitializeComponent();
		InitializeDirectionComboBox();

		// Makes Random (the player's default direction) the initial selection so Value never reads index -1 by default.
		Value = TransitionDirection.Random;
	}

	private void InitializeDirectionComboBox() {
		_directionComboBox.BeginUpdate();
		_directionComboBox.Items.Clear();

		foreach (TransitionDirection d in Enum.GetValues(typeof(TransitionDirection))) {
			var name = TransitionData.DirectionToString(d);
			_directionComboBox.Items.Add(name);
		}

		_directionComboBox.EndUpdate();
	}

	[Browsable(false)]
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
	public TransitionDirection Value {
		// Reading with no selection yields (TransitionDirection)(-1).
		get => (TransitionDirection) _directionComboBox.SelectedIndex;
		set => _directionComboBox.SelectedIndex = (int) value;
	}
}

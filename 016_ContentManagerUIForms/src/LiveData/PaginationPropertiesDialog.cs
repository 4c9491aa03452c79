using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ContentManager.DataModel;

namespace ContentManager.UI.Forms.LiveData
{
    /// <summary>
    /// Picks a field's pagination mode (none, automatic, manual or overflow) and edits the chosen
    /// mode's settings in a property grid. The dialog works on a copy, so the pagination handed in
    /// is left as it was when the dialog is cancelled.
    /// </summary>
    public class PaginationPropertiesDialog : Form
    {
        /// <summary>
        /// The mode combo box's items, in order; null stands for no pagination.
        /// </summary>
        private static readonly (string Caption, Type Type)[] Modes =
        {
            ("(None)", null),
            ("Automatic", typeof(FreeFormItemPaginationAutomatic)),
            ("Manual", typeof(FreeFormItemPaginationManual)),
            ("Overflow", typeof(FreeFormItemPaginationOverflow)),
        };

        private readonly ComboBox _modeComboBox;
        private readonly PropertyGrid _propertyGrid;
        private FreeFormItemPagination _pagination;
        private bool _settingPagination;

        public PaginationPropertiesDialog()
        {
            Text = "Pagination";
            FormBorderStyle = FormBorderStyle.SizableToolWindow;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(380, 360);

            var modeLabel = new Label { AutoSize = true, Location = new Point(10, 13), Text = "&Mode:" };
            _modeComboBox = new ComboBox
            {
                DropDownStyle = ComboBoxStyle.DropDownList,
                Location = new Point(60, 10),
                Width = 310,
                Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right,
            };
            foreach (var mode in Modes)
            {
                _modeComboBox.Items.Add(mode.Caption);
            }
            _propertyGrid = new PropertyGrid
            {
                Location = new Point(10, 40),
                Size = new Size(360, 280),
                Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                ToolbarVisible = false,
            };
            var okButton = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(214, 328), Size = new Size(75, 23), Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
            var cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(295, 328), Size = new Size(75, 23), Anchor = AnchorStyles.Bottom | AnchorStyles.Right };

            Controls.Add(modeLabel);
            Controls.Add(_modeComboBox);
            Controls.Add(_propertyGrid);
            Controls.Add(okButton);
            Controls.Add(cancelButton);
            AcceptButton = okButton;
            CancelButton = cancelButton;

            _modeComboBox.SelectedIndexChanged += ModeComboBox_SelectedIndexChanged;
            Pagination = null;
        }

        /// <summary>
        /// The pagination being edited; null for none. Setting copies the value; getting returns
        /// the dialog's own copy.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public FreeFormItemPagination Pagination
        {
            get => _pagination;
            set
            {
                FreeFormItemPagination copy = null;
                if (value != null)
                {
                    copy = (FreeFormItemPagination)Activator.CreateInstance(value.GetType());
                    copy.Assign(value);
                }

                _settingPagination = true;
                try
                {
                    _modeComboBox.SelectedIndex = Array.FindIndex(Modes, m => m.Type == value?.GetType());
                }
                finally
                {
                    _settingPagination = false;
                }
                ShowPagination(copy);
            }
        }

        private void ShowPagination(FreeFormItemPagination pagination)
        {
            _pagination = pagination;
            _propertyGrid.SelectedObject = pagination;
            _propertyGrid.Enabled = pagination != null;
        }

        /// <summary>
        /// Choosing another mode starts that mode's settings from their defaults.
        /// </summary>
        private void ModeComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (_settingPagination || _modeComboBox.SelectedIndex < 0)
            {
                return;
            }
            var type = Modes[_modeComboBox.SelectedIndex].Type;
            if (_pagination?.GetType() != type)
            {
                ShowPagination(type == null ? null : (FreeFormItemPagination)Activator.CreateInstance(type));
            }
        }
    }
}

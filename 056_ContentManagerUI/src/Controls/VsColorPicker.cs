using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Windows.Forms.Design.Behavior;
using ContentManager.UI.Settings;
using ZalvaTro.Download.Context;
using ContentManager.UI.Utilities;

namespace ContentManager.UI.Controls
{
    // The [Designer] attribute allows us to use a custom designer for the control.
    [Designer(typeof(VsColorPickerDesigner))]
    public class VsColorPicker : UserControl
    {
        #region Private Variables

        /// <summary>
        /// A flag indicating whether the current color is a custom one.
        /// </summary>
        private bool _isCustomColor = false;

        /// <summary>
        /// A collection of standard colors to use in the combobox.
        /// </summary>
        private static readonly List<Color> _standardColors = new();

        /// <summary>
        /// Guards against re-entry: setting SelectedIndex inside the Color setter raises
        /// SelectedIndexChanged, which would otherwise call the setter again.
        /// </summary>
        private bool _settingProgramatically = false;


        /// <summary>
        /// <inheritdoc cref="IPlayerContext" path="/summary" />
        /// </summary>
        private IPlayerContext _context;

        /// <summary>
        /// Only read while _isCustomColor is true. Picking a standard color keeps the value but
        /// leaves it out of the list.
        /// </summary>
        private Color _customColor = Color.Empty;

        #endregion

        #region Private Constants

        /// <summary>
        /// Distance in pixels between the drawn rectangle and the
        /// item boundaries.
        /// </summary>
        private static readonly int ColorRectangleMargin = 2;

        /// <summary>
        /// Gap in pixels between the drawn rectangle and the color
        /// name text label.
        /// </summary>
        private static readonly int ColorTextSeparation = 4;

        #endregion
        #region Windows Forms Designer Generated Code

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        private ComboBox colorComboBox;
        private Button customButton;

        #endregion

        #region Constructor

        public VsColorPicker()
        {
            InitializeComponent();
            // Fills the combo box and selects Black, so from construction on the getter always has
            // a selected item to unbox.
            Color = Color.Black;
        }

        static VsColorPicker()
        {
            // The order fixes the item indices (0 to 15) that DrawItem and MeasureItem map back to
            // this list. The custom entry, when present, always follows at index 16.
            _standardColors.AddRange(new[]
            {
                Color.Transparent,
                Color.Black,
                Color.Maroon,
                Color.Green,
                Color.Olive,
                Color.Navy,
                Color.Purple,
                Color.Teal,
                Color.Silver,
                Color.Gray,
                Color.Red,
                Color.Lime,
                Color.Yellow,
                Color.Blue,
                Color.Magenta,
                Color.Cyan,
            });
        }

        #endregion
        #region Properties

        /// <summary>
        /// Gets or sets the player context.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IPlayerContext Context
        {
            get { return _context; }
            set { _context = value; }
        }

        /// <summary>
        /// Gets or sets the color currently selected in this color
        /// combo box.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Color Color
        {
            get
            {
                if (!_isCustomColor)
                {
                    return (Color) colorComboBox.SelectedItem;
                }
                return _customColor;
            }
            set
            {
                _settingProgramatically = true;
                try
                {
                    // IndexOf uses Color.Equals, which also compares name and known-color state.
                    // So Color.FromArgb(255, 0, 0, 0) does not match Color.Black and is treated as
                    // a custom color.
                    int index = _standardColors.IndexOf(value);
                    if (index < 0)
                    {
                        _isCustomColor = true;
                        _customColor = value;
                    }
                    else
                    {
                        _isCustomColor = false;
                    }
                    // The list must be rebuilt before selecting, since the custom entry exists
                    // only while _isCustomColor is true.
                    UpdateComboBox();
                    colorComboBox.SelectedIndex = _isCustomColor ? colorComboBox.Items.Count - 1 : index;
                    // Raised on every assignment, including an unchanged value and user picks
                    // routed through the setter.
                    OnColorChanged(EventArgs.Empty);
                }
                finally
                {
                    _settingProgramatically = false;
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Occurs when the <see cref="Color"/> property value has changed.
        /// </summary>
        public event EventHandler ColorChanged;

        /// <summary>
        /// Raises the <see cref="ColorChanged"/> event.
        /// </summary>
        /// <param name="e">A <see cref="EventArgs"/> that contains the event data.</param>
        protected virtual void OnColorChanged(EventArgs e)
        {
            ColorChanged?.Invoke(this, e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Initializes the combobox value list
        /// </summary>
        private void UpdateComboBox()
        {
            colorComboBox.BeginUpdate();
            // Clearing drops the selection and may raise SelectedIndexChanged, which the flag
            // above ignores.
            colorComboBox.Items.Clear();
            // adding the standard color names
            foreach (Color color in _standardColors)
            {
                colorComboBox.Items.Add(color);
            }
            if (_isCustomColor)
            {
                colorComboBox.Items.Add(_customColor);
            }

            colorComboBox.EndUpdate();
        }

        #endregion

        #region Events

        /// <summary>
        /// Componenent drawing routine for the colors combobox
        /// </summary>
        private void colorComboBox_DrawItem(object sender, DrawItemEventArgs e)
        {
            e.DrawBackground();

            // Width of the rectangle, the height is the item's height
            // minus the margin.
            int squareSide = e.Bounds.Height - 2 * ColorRectangleMargin;

            Rectangle colorRectangle = new Rectangle(
              e.Bounds.Left + ColorRectangleMargin,
              e.Bounds.Top + ColorRectangleMargin,
              squareSide, squareSide);

            Color color;
            string name;
            // Any index outside the standard range, including -1, is drawn as the custom entry.
            if (0 <= e.Index && e.Index < _standardColors.Count)
            {
                color = _standardColors[e.Index];
                name = color.Name;
            }
            else
            {
                color = _customColor;
                // Must match the text measured in colorComboBox_MeasureItem.
                name = "Custom";
            }

            // Draw the rectangle using the associated color
            using (Brush brush = new SolidBrush(color))
            {
                e.Graphics.FillRectangle(brush, colorRectangle);
                e.Graphics.DrawRectangle(Pens.Black, colorRectangle);
            }

            // Draw the color name
            using (Brush textBrush = new SolidBrush(e.ForeColor))
            {
                // The text bound: from the right of the rectangle until the combobox's list
                // drawin area right edge.
                Rectangle textRectangle = Rectangle.FromLTRB(
                    colorRectangle.Right + ColorTextSeparation,
                    e.Bounds.Top,
                    e.Bounds.Right,
                    e.Bounds.Bottom);

                using (StringFormat stringFormat = new StringFormat(StringFormat.GenericDefault))
                {
                    // Align the text with the center of the item's row.
                    stringFormat.LineAlignment = StringAlignment.Center;
                    e.Graphics.DrawString(name, e.Font, textBrush, textRectangle, stringFormat);
                }
            }
        }

        /// <summary>
        /// Componenent measurement routine for the colors  combobox
        /// </summary>
        private void colorComboBox_MeasureItem(object sender, MeasureItemEventArgs e)
        {
            // For example, an ItemHeight of 15 gives a square of 15 - 2*2 = 11.
            int squareSide = e.ItemHeight - 2 * ColorRectangleMargin;

            string text;
            if (0 <= e.Index && e.Index < _standardColors.Count)
            {
                text = _standardColors[e.Index].Name;
            }
            else
            {
                text = "Custom";
            }

            // Measure the combo item's width.
            int nameWidth = (int)Math.Ceiling(e.Graphics.MeasureString(text, colorComboBox.Font).Width);

            // Only the left margin is counted. Width = 2 + 11 + 4 + nameWidth.
            e.ItemWidth = ColorRectangleMargin + squareSide + ColorTextSeparation + nameWidth;
        }

        private void customButton_Click(object sender, EventArgs e)
        {
            var newColor = UiUtil.ShowColorDialog(this, Color, new UserSettings(), "Select Color");
            // A null result leaves the color unchanged.
            if (newColor is {} nonNullable)
            {
                Color = nonNullable;
            }
        }

        private void colorComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!_settingProgramatically)
            {
                // Routing user picks through the setter rebuilds the list. Choosing a standard
                // entry removes the custom entry, while choosing the last entry keeps the custom
                // color.
                Color = (Color) colorComboBox.SelectedItem;
            }
        }

        #endregion

        /// <summary>
        /// Exposed for VsColorPickerDesigner, which positions the baseline snapline from the combo
        /// box.
        /// </summary>
        internal ComboBox ColorComboBox
        {
            get
            {
                return colorComboBox;
            }
        }

        private void InitializeComponent()
        {
            colorComboBox = new ComboBox();
            customButton = new Button();
            SuspendLayout();
            // 
            // colorComboBox
            // 
            colorComboBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            colorComboBox.DrawMode = DrawMode.OwnerDrawFixed;
            colorComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            colorComboBox.FormattingEnabled = true;
            colorComboBox.Location = new Point(0, 2);
            colorComboBox.Name = "colorComboBox";
            colorComboBox.Size = new Size(110, 21);
            colorComboBox.TabIndex = 0;
            colorComboBox.DrawItem += colorComboBox_DrawItem;
            colorComboBox.MeasureItem += colorComboBox_MeasureItem;
            colorComboBox.SelectedIndexChanged += colorComboBox_SelectedIndexChanged;
            // 
            // customButton
            // 
            customButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            customButton.Location = new Point(116, 1);
            customButton.Name = "customButton";
            customButton.Size = new Size(75, 23);
            customButton.TabIndex = 1;
            customButton.Text = "&Custom...";
            customButton.UseVisualStyleBackColor = true;
            customButton.Click += customButton_Click;
            // 
            // VsColorPicker
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(customButton);
            Controls.Add(colorComboBox);
            Name = "VsColorPicker";
            Size = new Size(194, 27);
            ResumeLayout(false);
        }

        #region Class Nested Classes
        /// <summary>
        /// Adds a baseline snapline so the picker lines up with neighbouring labels in the
        /// designer.
        /// </summary>
        private class VsColorPickerDesigner : ControlDesigner
        {
            public override IList SnapLines
            {
                get
                {
                    var snaplines = base.SnapLines;
                    var colorComboBox = Control as VsColorPicker;
                    if (colorComboBox is {} nonNullable)
                    {
                        // Take the bottom of the combo box itself.
                        const int marginBelowCombo = 6;
                        // With the combo box at y = 2 and height 21, the bottom is 23, so the
                        // baseline lands at 17.
                        var row = nonNullable.ColorComboBox.Bottom - marginBelowCombo;
                        snaplines.Add(new SnapLine(SnapLineType.Baseline, row, SnapLinePriority.Medium));
                    }
                    return snaplines;
                }
            }
        }
        #endregion
    }
}

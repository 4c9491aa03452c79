using System;
using System.Drawing;
using System.Windows.Forms;
using ContentManager.DataModel;

namespace ContentManager.UI.PropertyControls
{
    /// <summary>
    /// Edits a region border's line: its colour (shown over the region's back colour) and thickness.
    /// </summary>
    public class BorderPropertiesControl : EntityPropertiesControl
    {
        readonly Panel _colorSwatch = new Panel { Dock = DockStyle.Left, Width = 40, BorderStyle = BorderStyle.FixedSingle };
        readonly Button _colorButton = new Button { Text = "...", Dock = DockStyle.Left, Width = 28 };
        readonly NumericUpDown _thicknessUpDown = new NumericUpDown { Dock = DockStyle.Left, Width = 50, Minimum = 1, Maximum = 100, Value = 1 };
        readonly Label _thicknessLabel = new Label { Text = "Thickness:", Dock = DockStyle.Left, AutoSize = true, TextAlign = ContentAlignment.MiddleLeft };
        FormatTemplateRegionBorder _border = new FormatTemplateRegionBorder { Color = Color.Black, Thickness = 1 };
        Color _lineBackColor = Color.White;

        public BorderPropertiesControl()
        {
            _colorSwatch.Paint += ColorSwatch_Paint;
            _colorButton.Click += ColorButton_Click;
            _thicknessUpDown.ValueChanged += (s, e) => RaiseStateChanged();
            Controls.Add(_thicknessUpDown);
            Controls.Add(_thicknessLabel);
            Controls.Add(_colorButton);
            Controls.Add(_colorSwatch);
            Height = 23;
        }

        /// <summary>The border as edited (a copy: the shape is left as it was set).</summary>
        public FormatTemplateRegionBorder Border
        {
            get
            {
                var border = (FormatTemplateRegionBorder)_border.Clone();
                border.Thickness = (int)_thicknessUpDown.Value;
                return border;
            }
            set
            {
                _border = (FormatTemplateRegionBorder)value.Clone();
                _thicknessUpDown.Value = Math.Max(_thicknessUpDown.Minimum, Math.Min(_thicknessUpDown.Maximum, value.Thickness));
                _colorSwatch.Invalidate();
            }
        }

        /// <summary>The colour the line is drawn over (the region's back colour).</summary>
        public Color LineBackColor
        {
            get => _lineBackColor;
            set
            {
                _lineBackColor = value;
                _colorSwatch.Invalidate();
            }
        }

        void ColorSwatch_Paint(object sender, PaintEventArgs e)
        {
            e.Graphics.Clear(_lineBackColor);
            using (var pen = new Pen(_border.Color, 3))
            {
                e.Graphics.DrawRectangle(pen, 3, 3, _colorSwatch.ClientSize.Width - 7, _colorSwatch.ClientSize.Height - 7);
            }
        }

        void ColorButton_Click(object sender, EventArgs e)
        {
            using (var dialog = new ColorDialog { Color = _border.Color, FullOpen = true })
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    _border.Color = dialog.Color;
                    _colorSwatch.Invalidate();
                    RaiseStateChanged();
                }
            }
        }
    }
}

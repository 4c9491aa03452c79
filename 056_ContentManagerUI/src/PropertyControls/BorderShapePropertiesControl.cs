using System;
using System.Globalization;
using System.Windows.Forms;
using ContentManager.DataModel;

namespace ContentManager.UI.PropertyControls
{
    /// <summary>
    /// Edits a region border's shape: rectangular, rounded (one corner radius for all corners) or elliptical.
    /// </summary>
    public class BorderShapePropertiesControl : EntityPropertiesControl
    {
        const int Rectangular = 0, Rounded = 1, Elliptical = 2;

        readonly ComboBox _shapeComboBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Dock = DockStyle.Left, Width = 110 };
        readonly TextBox _radiusTextBox = new TextBox { Dock = DockStyle.Left, Width = 60 };

        public BorderShapePropertiesControl()
        {
            _shapeComboBox.Items.AddRange(new object[] { "Rectangular", "Rounded", "Elliptical" });
            _shapeComboBox.SelectedIndex = Rectangular;
            _shapeComboBox.SelectedIndexChanged += (s, e) => { CheckRadiusBox(); RaiseStateChanged(); };
            _radiusTextBox.TextChanged += (s, e) => RaiseStateChanged();
            Controls.Add(_radiusTextBox);
            Controls.Add(_shapeComboBox);
            Height = 24;
            CheckRadiusBox();
        }

        public bool IsRectangular => _shapeComboBox.SelectedIndex == Rectangular;

        /// <summary>A rounded shape needs a positive corner radius.</summary>
        public override bool IsValid => _shapeComboBox.SelectedIndex != Rounded || Radius > 0;

        double Radius => double.TryParse(_radiusTextBox.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out var radius) ? radius : 0;

        public void Reset()
        {
            _shapeComboBox.SelectedIndex = Rectangular;
            _radiusTextBox.Text = string.Empty;
        }

        public void PopulateFromBorder(FormatTemplateRegionBorder border)
        {
            if (border.IsRectangular())
            {
                Reset();
            }
            else if (border.IsElliptical())
            {
                _shapeComboBox.SelectedIndex = Elliptical;
            }
            else
            {
                _shapeComboBox.SelectedIndex = Rounded;
                _radiusTextBox.Text = border.CornerRadiusTopLeft.ToString(CultureInfo.CurrentCulture);
            }
        }

        public void WriteToBorder(FormatTemplateRegionBorder border)
        {
            switch (_shapeComboBox.SelectedIndex)
            {
                case Elliptical: border.SetElliptical(); break;
                case Rounded: border.SetUniformCornerRadius(Radius); break;
                default: border.SetRectangular(); break;
            }
        }

        void CheckRadiusBox() => _radiusTextBox.Enabled = _shapeComboBox.SelectedIndex == Rounded;
    }
}

/*
 * Provides a modal color dialog around the cPicker control. OK and Cancel set DialogResult, which
 * closes a dialog shown with ShowDialog. The selected color is exposed both as a WPF color and as
 * a System.Drawing color, and custom colors go in and out as packed ARGB uint values. The dialog
 * can also be opened over a Windows Forms control through the Presentation helper.
 */
using System;
using System.Drawing;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using Drawing = System.Drawing;

using ZalvaTro.UtilWpf;
using ZalvaTro.UtilWpf.ViewModels;
using System.Windows.Forms.Integration;

namespace ContentManager.UI.Wpf.Dialogs 
{
    /// <summary>
    /// Interaction logic for ColorPickerDialog.xaml
    /// </summary>
    public partial class ColorPickerDialog : Window
    {
        #region Constructors

        public ColorPickerDialog()
		{
            this.InitializeComponent();
        }

        #endregion

        #region Show

        public bool? ShowFromWinForms(System.Windows.Forms.Control control)
        {
            // Lets Windows Forms code open this WPF dialog modally, passing the control it belongs
            // to.
            return Presentation.ShowDialogFromWinForms(this, control);
        }

        #endregion

        #region Events

        private void OkButtonClicked(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void CancelButtonClicked(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
        #endregion

        #region Public Properties

        public System.Windows.Media.Color SelectedColor
        {
            get { return this.cPicker.SelectedColor; }

            set { this.cPicker.SelectedColor = value; }
        }

        public Drawing.Color SelectedColorGdi
        {
            // Both directions go through SelectedColor, so the GDI view always matches the
            // picker's current color.
            get { return ColorUtil.Convert(this.SelectedColor); }
            set { this.SelectedColor = ColorUtil.Convert(value); }
        }

        public uint[] CustomColors
        {
            get 
            { 
                var colors = new uint[cPicker.CustomColors.Count];
                int idx = 0;
                foreach (System.Windows.Media.SolidColorBrush brush in cPicker.CustomColors)
                {
                    // Packs A, R, G and B into the top through bottom bytes. For example, opaque
                    // red (255, 255, 0, 0) becomes 0xFFFF0000. The int shift can go negative when
                    // A is 128 or more, but the cast to uint keeps the bit pattern.
                    colors[idx++] = (uint)((brush.Color.A << 24) | (brush.Color.R << 16) | (brush.Color.G << 8) | (brush.Color.B));
                }
                return colors;
            }
            set
            {
                // A null array is ignored.
                if (value != null)
                {
                    // Adds to the existing custom colors rather than replacing them.
                    foreach (uint argb in value)
                    {
                        // Reverses the getter's packing: each shift moves one channel into the low
                        // byte, and the byte cast drops the higher bits.
                        System.Windows.Media.Color color = System.Windows.Media.Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)(argb));
                        cPicker.CustomColors.Add(new System.Windows.Media.SolidColorBrush(color));
                    }
                }
            }
        }

        #endregion
        
        /// <summary>
        /// Selects all the text when a text box gets focus, so typing replaces the old value.
        /// </summary>
        private void TextBox_GotKeyboardFocus(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            TextBox tb = e.OriginalSource as TextBox;
            if (tb != null)
            {
                tb.SelectAll();
            }
        }
	}
}

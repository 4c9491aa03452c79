/*
 * Single-text-box editors built on StringPropertyView. With initOnly false, it sizes column 0 to
 * its content and binds to a new StringPropertyViewModel. FixedStringPropertyView and
 * MaxLengthStringPropertyView keep that view model and then fix column 0 to 80 or 83 units.
 * DoublePropertyView skips that setup, supplies a nullable double view model and binds the text
 * box in code.
 */
using ContentManager.UI.ViewModels.PropertyPanel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace ContentManager.UI.Wpf.PropertyPanel
{
    public class DoublePropertyView : StringPropertyView
    {
        public DoublePropertyView()
            :
            base(true)
        {
            // Column 1 sizes to the 60-unit text box instead of keeping its declared width.
            PositioningGrid.ColumnDefinitions[1].Width = GridLength.Auto;
            TextBoxCtrl.Width = 60;
            this.DataContext = new DoubleNullableViewModel();
            // The binding names the new view model as its explicit Source and works two-way; for
            // TextBox.Text, the Default trigger writes back to the source when focus leaves.
            Binding bind = new Binding()
            {   
                Source = this.DataContext,
                Path = new PropertyPath("Text"),
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.Default
            };
            BindingOperations.SetBinding(TextBoxCtrl, TextBox.TextProperty, bind);
        }
    }

    public class FixedStringPropertyView : StringPropertyView
    {
        public FixedStringPropertyView()
            : base(false)
        {
            // Column 0 is fixed at 80 units after the base constructor set it to Auto.
            PositioningGrid.ColumnDefinitions[0].Width = new GridLength(80);
        }
    }

    public class MaxLengthStringPropertyView : StringPropertyView
    {
        public MaxLengthStringPropertyView(int maxLength)
            : base(false)
        {
            PositioningGrid.ColumnDefinitions[0].Width = new GridLength(83);
            // maxLength arrives as the editor constructor argument that PropertyPanel passes
            // through Activator; a TextBox treats 0 as no limit.
            TextBoxCtrl.MaxLength = maxLength;
        }
    }

    public partial class StringPropertyView : UserControl
    {
        public StringPropertyView()
            : this(false)
        {
        }

        protected StringPropertyView(bool initOnly)
        {
            InitializeComponent();
            // Only the plain string editor and the subclasses that pass false get this setup.
            if (!initOnly)
            {
                PositioningGrid.ColumnDefinitions[0].Width = GridLength.Auto;
                this.DataContext = new StringPropertyViewModel();
            }
        }
    }
}

using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using ContentManager.UI.Shared.ComponentModel;

namespace ContentManager.UI.Wpf.PropertyPanel
{
    /// <summary>
    /// One property outside the property panel: the spec's description (or name) beside a text box
    /// bound two-way to the value.
    /// </summary>
    public class PropertyView : UserControl
    {
        public static readonly DependencyProperty PropertySpecProperty =
            DependencyProperty.Register(nameof(PropertySpec), typeof(PropertySpec), typeof(PropertyView),
                new PropertyMetadata(null, (d, e) => ((PropertyView)d).UpdateLabel()));

        public static readonly DependencyProperty SettingsValueProperty =
            DependencyProperty.Register(nameof(SettingsValue), typeof(object), typeof(PropertyView),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        private readonly Label _label = new Label();

        public PropertyView()
        {
            var textBox = new TextBox();
            textBox.SetBinding(TextBox.TextProperty, new Binding(nameof(SettingsValue)) { Source = this, Mode = BindingMode.TwoWay });
            var panel = new DockPanel();
            DockPanel.SetDock(_label, Dock.Left);
            panel.Children.Add(_label);
            panel.Children.Add(textBox);
            Content = panel;
        }

        public PropertySpec PropertySpec
        {
            get => (PropertySpec)GetValue(PropertySpecProperty);
            set => SetValue(PropertySpecProperty, value);
        }

        public object SettingsValue
        {
            get => GetValue(SettingsValueProperty);
            set => SetValue(SettingsValueProperty, value);
        }

        private void UpdateLabel()
        {
            _label.Content = string.IsNullOrEmpty(PropertySpec?.Description) ? PropertySpec?.Name : PropertySpec.Description;
        }
    }
}

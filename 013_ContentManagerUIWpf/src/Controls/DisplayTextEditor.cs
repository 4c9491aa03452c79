/*
 * A content control that shows DisplayText in a trimmed TextBlock and, on a double-click, swaps in
 * a TextBox bound two-way to Text. It switches back to the TextBlock when that box loses focus.
 * The TextBox is built on the first edit and reused afterwards, and IsEditing follows whichever
 * child is current. Each child takes its style from TextBlockStyle or TextBoxStyle through a
 * one-way binding to this control.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace ContentManager.UI.Wpf.Controls
{
    /// <summary>
    /// The Toggling control to change between viewing a text input and edited a text input. 
    /// </summary>
    public class DisplayTextEditor : ContentControl
    {
        public static readonly DependencyProperty DisplayTextProperty = DependencyProperty.Register("DisplayText", typeof(string), typeof(DisplayTextEditor));
        public static readonly DependencyProperty TextBlockStyleProperty = DependencyProperty.Register("TextBlockStyle", typeof(Style), typeof(DisplayTextEditor));
        public static readonly DependencyProperty TextBoxStyleProperty = DependencyProperty.Register("TextBoxStyle", typeof(Style), typeof(DisplayTextEditor));
        /// <summary>
        /// Text is the value edited through the TextBox, while DisplayText is only shown, so
        /// editing Text leaves the shown text unchanged unless the caller links the two.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(DisplayTextEditor));
        /// <summary>
        /// The control sets IsEditing on each switch. Setting it from outside does not swap the
        /// content, since no change callback is registered.
        /// </summary>
        public static readonly DependencyProperty IsEditingProperty = DependencyProperty.Register("IsEditing", typeof(bool), typeof(DisplayTextEditor), new PropertyMetadata(false));
        
        private readonly TextBlock _textBlock;
        private TextBox _textBox;

        public DisplayTextEditor()
        {
            _textBlock = new TextBlock { TextTrimming = TextTrimming.CharacterEllipsis };
            // With Source = this and the property name as path, the child binds to this control's
            // own properties rather than to its DataContext.
            _textBlock.SetBinding(TextBlock.TextProperty, new Binding(DisplayTextProperty.Name) { Source = this, Mode = BindingMode.OneWay });
            _textBlock.SetBinding(StyleProperty, new Binding(TextBlockStyleProperty.Name) { Source = this, Mode = BindingMode.OneWay });
            _textBlock.MouseLeftButtonDown += TextBlock_MouseLeftButtonDown;

            // Starts in display mode, which also sets IsEditing to false.
            ShowTextBlock();
        }

        public string DisplayText
        {
            get => GetValue(DisplayTextProperty) as string;
            set => SetValue(DisplayTextProperty, value);
        }

        public string Text
        {
            get => GetValue(TextProperty) as string;
            set => SetValue(TextProperty, value);
        }

        public bool IsEditing
        {
            get => (bool) GetValue(IsEditingProperty);
            set => SetValue(IsEditingProperty, value);
        }

        public Style TextBlockStyle
        {
            get => GetValue(TextBlockStyleProperty) as Style;
            set => SetValue(TextBlockStyleProperty, value);
        }

        public Style TextBoxStyle
        {
            get => GetValue(TextBoxStyleProperty) as Style;
            set => SetValue(TextBoxStyleProperty, value);
        }

        private void ShowTextBlock()
        {
            Content = _textBlock;
            IsEditing = false;
        }

        private void ShowTextBox()
        {
            // Only the first edit builds the TextBox; later edits reuse the same instance and its
            // bindings.
            EnsureTextBox();
            Content = _textBox;
            IsEditing = true;
        }

        private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // check for double-click to start editing
            if (e.ClickCount == 2)
            {
                ShowTextBox();
                // Marking the double-click handled stops it from bubbling further up the tree.
                e.Handled = true;
            }
        }

        private void EnsureTextBox()
        {
            if (_textBox != null)
                return;

            _textBox = new TextBox();
            // TwoWay pushes typed text back to Text. With TextBox's default update trigger, the
            // value is written when the box loses focus, just as the editor switches back.
            _textBox.SetBinding(TextBox.TextProperty, new Binding(TextProperty.Name) { Source = this, Mode = BindingMode.TwoWay });
            _textBox.SetBinding(StyleProperty, new Binding(TextBoxStyleProperty.Name) { Source = this, Mode = BindingMode.OneWay });
            _textBox.Loaded += TextBox_Loaded;
            _textBox.LostFocus += TextBox_LostFocus;
        }

        private void TextBox_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded fires each time the box re-enters the tree as Content, so every edit session
            // starts focused with all text selected.
            _textBox.Focus();
            _textBox.SelectAll();
        }

        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            ShowTextBlock();
        }
    }
}

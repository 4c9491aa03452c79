/*
 * Splits an invite code across six text boxes, each bound two-way to a per-part property of an
 * InviteCodeControlViewModel taken from DataContext. Home, End, the arrow keys and Backspace move
 * the caret across the boxes as if they were one field. Ctrl+V hands the clipboard text to the
 * view model to spread across the parts. Filling a box moves focus onward.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace ZalvaTro.WpfBridge.Controls
{
    /// <summary>
    /// Interaction logic for InviteCodeControl.xaml
    /// </summary>
    public partial class InviteCodeControl : UserControl
    {
        private readonly TextBox[] _keyTextBoxes;

        public InviteCodeControl()
        {
            InitializeComponent();

            _keyTextBoxes = new[]
            {
                _keyTextBox1,
                _keyTextBox2,
                _keyTextBox3,
                _keyTextBox4,
                _keyTextBox5,
                _keyTextBox6
            };

            // DataContext must already hold an InviteCodeControlViewModel here, because each box's
            // maximum length and bound property name come from it by index.
            for (var index = 0; index < _keyTextBoxes.Length; index++)
            {
                var textBox = _keyTextBoxes[index];

                textBox.MaxLength = ViewModel.KeyPartMaxLength(index);
                // PropertyChanged updates the view model on every keystroke rather than when focus
                // leaves the box.
                textBox.SetBinding(TextBox.TextProperty, new Binding(ViewModel.KeyPartPropertyName(index))
                {
                    Source = ViewModel,
                    Mode = BindingMode.TwoWay,
                    UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                });
            }
        }

        public InviteCodeControlViewModel ViewModel => (InviteCodeControlViewModel) DataContext;

        [SuppressMessage("Style", "IDE0060:Remove unused parameter", Justification = "<Pending>")]
        private void KeyTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            var textBox = (TextBox) sender;
            var index = Array.IndexOf(_keyTextBoxes, textBox);

            // Allow pasting of invite codes to populate all six controls, regardless of what we're pasting into.
            
            switch (e.Key)
            {
                // End and Home jump to the last or first box only from another box; inside that
                // box, the TextBox handles the key itself.
                case Key.End:
                    if (index < _keyTextBoxes.Length - 1)
                    {
                        var textBox6 = _keyTextBoxes.Last();

                        textBox6.Focus();
                        textBox6.SelectionStart = textBox6.Text.Length;

                        e.Handled = true;
                    }

                    break;

                case Key.Home:
                    if (index > 0)
                    {
                        var textBox1 = _keyTextBoxes.First();

                        textBox1.Focus();
                        textBox1.SelectionStart = 0;

                        e.Handled = true;
                    }

                    break;

                case Key.Back:
                case Key.Left:
                    // At the start of a box, Backspace and Left only move to the end of the
                    // previous box; nothing is deleted across the boundary.
                    if (textBox.SelectionStart == 0 && index > 0)
                    {
                        var previousTextBox = _keyTextBoxes[index - 1];

                        previousTextBox.Focus();
                        previousTextBox.SelectionStart = previousTextBox.Text.Length;

                        e.Handled = true;
                    }
                    
                    break;

                case Key.Right:
                    if (textBox.SelectionStart == textBox.Text.Length && index < _keyTextBoxes.Length - 1)
                    {
                        var nextTextBox = _keyTextBoxes[index + 1];
                        
                        nextTextBox.Focus();
                        nextTextBox.SelectionStart = 0;
                        
                        e.Handled = true;
                    }

                    break;

                case Key.V:

                    // Only Control on its own counts, so Ctrl+Shift+V falls through. The view
                    // model gets the text, the box index and the caret offset, and marking the
                    // event handled stops the TextBox's own paste.
                    if (e.KeyboardDevice.Modifiers == ModifierKeys.Control)
                    {
                        ViewModel.SetKey(Clipboard.GetText(), index, textBox.SelectionStart);
                        e.Handled = true;
                    }

                    break;
            }
        }

        [SuppressMessage("Style", "IDE0060:Remove unused parameter", Justification = "<Pending>")]
        private void KeyTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            var textBox = (TextBox)sender;

            // Only the focused box advances, so text set through the binding in other boxes, as
            // after a paste, does not move focus.
            if (textBox.IsFocused)
            {
                if (textBox.Text.Length == textBox.MaxLength)
                {
                    textBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                }
            }

            // Marking the event handled stops TextChanged from bubbling to parent elements.
            e.Handled = true;
        }
    }
}

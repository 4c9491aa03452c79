using System.Windows;
using System.Windows.Controls;

namespace ZalvaTro.WpfBridge
{
    /// <summary>
    /// A small borderless window showing what is in progress (its caption), e.g. while the
    /// configuration is saved.
    /// </summary>
    public class StatusWindow : Window
    {
        private readonly TextBlock _captionText = new TextBlock { Margin = new Thickness(24), TextWrapping = TextWrapping.Wrap };

        public StatusWindow()
        {
            WindowStyle = WindowStyle.ToolWindow;
            ResizeMode = ResizeMode.NoResize;
            SizeToContent = SizeToContent.WidthAndHeight;
            ShowInTaskbar = false;
            Content = _captionText;
        }

        public string Caption
        {
            get { return _captionText.Text; }
            set
            {
                _captionText.Text = value;
                Title = value;
            }
        }
    }
}

using System.Windows;
using System.Windows.Controls;

namespace ContentManager.UI.Wpf.Controls
{
    /// <summary>
    /// Provides drag adornment on a content control.
    /// </summary>
    public class LimitedResizeAdorner : ChromeAdornerBase<LimitedResizeChrome>
    {
        /// <summary>
        /// The control is passed to the base unchanged. The type argument names the chrome it
        /// shows.
        /// </summary>
        public LimitedResizeAdorner(ContentControl control) : base(control)
        {
        }
    }
}

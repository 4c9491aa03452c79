using System.Windows;
using ContentManager.UI.Common;
using ContentManager.UI.Common.Controls;

namespace ContentManager.UI.Controls
{
    /// <summary>
    /// Each axis is answered on its own; a false value locks resizing along that direction.
    /// </summary>
    public interface IResizeTogglable
    {

        bool CanResizeHorizontal { get; }

        bool CanResizeVertical { get; }
    }    
}

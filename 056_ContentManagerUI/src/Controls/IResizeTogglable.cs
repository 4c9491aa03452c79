/*
 * Lets a control state whether it may be resized on each axis.
 */
using System.Windows;

namespace ContentManager.UI.Controls
{
    public interface IResizeTogglable
    {

        bool CanResizeHorizontal { get; }

        bool CanResizeVertical { get; }
    }    
}

/*
 * Declares a factory that builds a view object for a preview player.
 */
using System;
using ContentManager.UI.ViewModels.Charts;

namespace ContentManager.UI.Wpf.Charts
{
    public interface IPreviewFactory
    {
        Object CreateView(PreviewPlayer player);
    }
}

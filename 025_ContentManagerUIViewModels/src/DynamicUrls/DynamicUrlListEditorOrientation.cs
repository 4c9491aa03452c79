/*
 * Editor buttons below (zero, the default) or above the list.
 */
namespace ContentManager.UI.ViewModels.DynamicUrls;

public enum DynamicUrlListEditorOrientation
{
   ButtonsOnBottom = 0,
   ButtonsOnTop
}

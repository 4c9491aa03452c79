/*
 * Kinds of layout band: Footer (zero, the default), Header, GroupBy, Item.
 */
namespace ContentManager.UI.ViewModels.LiveData;

public enum BandEditorType
{
   Footer = 0,
   Header,
   GroupBy,
   Item
}

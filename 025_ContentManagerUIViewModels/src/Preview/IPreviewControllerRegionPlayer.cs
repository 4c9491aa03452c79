/*
 * Exposes only a region player's name; preview controllers list these players and take one back to
 * advance it.
 */
using ZalvaTro.Download.Context;

namespace ContentManager.UI.ViewModels.Preview;

public interface IPreviewControllerRegionPlayer
{
  //--------------------------------------------------------------------------------
  #region properties

  string Name { get; }

  #endregion properties
}

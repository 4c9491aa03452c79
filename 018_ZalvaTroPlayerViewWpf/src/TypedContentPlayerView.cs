using ZalvaTro.Base;
using ZalvaTro.Download;
using static Logging;
using ZalvaTro.PlayerViewWpf.Controls;
using ZalvaTro.PlayerViewWpf.Performers;
using ZalvaTro.UtilWpf;
using Signage.Contents;

namespace ZalvaTro.PlayerViewWpf
{
  #region TypedContentPlayerView<T>

  /// <summary>
  /// A ContentPlayerView that can convert its ContentPlayer property to a typed reference for T.
  /// </summary>
  public abstract class TypedContentPlayerView<T> : ContentPlayerView where T : ContentPlayer
  {
    public TypedContentPlayerView(T player, RegionPlayerView regionView)
      : base(player, regionView)
    {
    }


    /// <summary>
    /// Typed ContentPlayer property.
    /// </summary>
    protected internal T TypedPlayer
    {
      get { return (T)Player; }
    }
  }
  #endregion // Typed ContentPlayerView
}

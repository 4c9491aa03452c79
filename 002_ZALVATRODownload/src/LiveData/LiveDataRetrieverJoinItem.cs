using System;
using ContentManager.DataModel;
using ZalvaTro.Download.Cache;

namespace ZalvaTro.Download.LiveData;

/// <summary>
/// Item that supports a LiveDataRetriever consisting of joined datasets.
/// </summary>
public class LiveDataRetrieverJoinItem : LiveDataRetrieverItem
{
  #region Constructors

  public LiveDataRetrieverJoinItem (LiveDataRetriever owner, JoinedDataSet jds, TimeSpan updateInterval, IFileRetriever fileRetriever)
    : base (owner, jds.DynamicUrl, jds.DataFormat, updateInterval, null, fileRetriever)
  {
    // The join is required for a joined dataset even though the base item gets no detail join.
    Join = jds.Join ?? throw new ArgumentNullException (nameof (Join));
  }

  #endregion


  #region Fields

  /// <summary>
  /// Join of the joined dataset this item was created from.
  /// </summary>
  internal readonly Join Join;

  #endregion
}

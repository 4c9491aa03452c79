using System;
using ContentManager.DataModel;

namespace ZalvaTro.PlayerViewWpf.Gestures
{
  /// <summary>
  /// What a completed gesture did, for the interaction log: the gesture itself, set by
  /// GestureCompletedEventArgs, and what the views that handled it add (content, region, field
  /// values, pagination, quick index).
  /// </summary>
  public class LoggedInteraction
  {
    public GestureType GestureType { get; set; }
    public GestureDirection GestureDirection { get; set; }
    public double GesturePositionX { get; set; }
    public double GesturePositionY { get; set; }
    public double GestureSpeed { get; set; }

    public string ContentName { get; set; }
    public Guid Guid { get; set; }
    public string RegionName { get; set; }

    public string FieldValue { get; set; }
    public string ToggleFieldValue { get; set; }
    public bool ShowDetails { get; set; }

    public PaginationKind? GesturePagination { get; set; }
    public PaginationKind? LabelPagination { get; set; }
    public bool IsContinuousPagination { get; set; }

    public string QuickIndexFieldName { get; set; }
    public string QuickIndexText { get; set; }
  }
}

using ContentManager.DataModel;
using ContentManager.Util;
using ZalvaTro.Download.Context;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ContentManager.UI.ViewModels.Preview;

/// <summary>
/// Logic signifying the ability to control preview interactions.
/// </summary>
public interface IPreviewController : IAsyncDisposable, IDisposable
{
  //--------------------------------------------------------------------------------
  #region properties

  /// <summary>
  /// Gets whether the view controller has been initialized.
  /// </summary>
  bool IsInitialized { get; }

  /// <summary>
  /// Gets whether the view controller requires child labels.
  /// </summary>
  bool NeedsLabelsInitially { get; }

  #endregion properties
  //--------------------------------------------------------------------------------
  #region zoom

  /// <summary>
  /// Set the zoom level, where 1.0 = normal size.
  /// </summary>
  decimal Zoom { get; set; }

  /// <summary>
  /// Gets or sets whether the current Zoom is actual size.
  /// </summary>
  bool IsActualSize { get; set; }

  #endregion zoom
  //--------------------------------------------------------------------------------
  #region addressability

  Task<IEnumerable<IPreviewControllerRegionPlayer>> RegionPlayers();

  /// <summary>
  /// Advance the given region, potentially wrapping around if necessary (such as
  /// in the case of no further content identified in the playlist).
  /// </summary>
  /// <param name="controllerRegion"></param>
  /// <param name="canWrap"></param>
  Task Advance(IPreviewControllerRegionPlayer controllerRegion, bool canWrap);

  #endregion addressability
  //--------------------------------------------------------------------------------
  #region command functions

  /// <summary>
  /// Called to cause the preview panel to get resized. Used for certain situations
  /// involving the playing of tests within the app preview/content preview views.
  /// </summary>
  void UpdatePreviewPanel();

  /// <summary>
  /// Send a barcode to the preview panel.
  /// </summary>
  /// <param name="barcode">barcode string to send</param>
  void SendBarcode(string barcode);

  #endregion command functions
  //--------------------------------------------------------------------------------
  #region delegated functions

  /// <summary>
  /// Called to initialize the view controller.
  /// </summary>
  /// <param name="previewContainer">The GUI-specific container that maintains
  /// the preview window</param>
  /// <param name="previewControlPanelHeight"></param>
  /// <param name="controllerState">Method hook for this controller to control any state on the view requesting preview</param>
  /// <param name="playlist">The playlist to preview</param>
  /// <param name="context">The context the playlist is running in</param>
  /// <param name="cloudDeviceId">If using a cloud player, the PK Identifier</param>
  /// <param name="persistentVarsId">The var file to use for playlist testing</param>
  void Initialize(
    object previewContainer,
    int previewControlPanelHeight,
    IPreviewStateController controllerState,
    Playlist playlist,
    PlayerContext context,
    string cloudDeviceId,
    Guid persistentVarsId
  );

  #endregion delegated functions

  /// <summary>
  /// Start the view controller. This call will take place only after potential
  /// initialization of the playlist itself is held off.
  /// </summary>
  void Start();

  /// <summary>
  /// Raised with a string payload describing a preview error. Subscribers should detach before the
  /// controller is disposed, because the interface supports both synchronous and asynchronous
  /// disposal.
  /// </summary>
  event EventHandler<FieldEventArgs<string>> ErrorReported;
}

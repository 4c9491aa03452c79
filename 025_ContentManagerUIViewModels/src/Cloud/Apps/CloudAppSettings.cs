using ZalvaTro.Contracts;

namespace ContentManager.UI.ViewModels.Cloud.Apps
{
  using System;
  using System.Collections.Generic;
  using Infragistics.Undo;
  using ContentManager.DataModel;
  using ContentManager.UI.Shared.Settings;

  /// <summary>
  /// Encapsulates supporting classes and services that the application navigation window view model needs.
  /// </summary>
  public class CloudAppSettings
  {
    /// <summary>
    /// Initializes a new <see cref="CloudAppSettings"/> instance.
    /// </summary>
    /// <param name="accessSettings">White-label cloud settings</param>
    /// <param name="connectionProperties">Cloud server connection info</param>
    /// <param name="context">Cloud server cache repository</param>
    /// <param name="userSettings">Application user settings</param>
    /// <param name="originalApp">App state before begin edits</param>
    /// <exception cref="ArgumentNullException">
    /// If parameter <paramref name="accessSettings"/>, <paramref name="context"/>,
    /// <paramref name="originalApp"/> or <paramref name="userSettings"/> is null.
    /// </exception>
    public CloudAppSettings(
      CloudAccessSettings accessSettings,
      SftpConnectionProperties connectionProperties,
      ZalvaTro.Download.Context.IPlayerContext context,
      IUserSettings userSettings,
      CloudApp originalApp
    )
    {
      // The connection properties are the only argument allowed to be null, and
      // ConnectionProperties is nullable to match.
      AccessSettings = accessSettings ??
                       throw new ArgumentNullException(nameof(accessSettings));

      Context = context ?? throw new ArgumentNullException(nameof(context));

      UserSettings = userSettings ??
                     throw new ArgumentNullException(nameof(userSettings));

      OriginalApp = originalApp ??
                    throw new ArgumentNullException(nameof(originalApp));

      // A null value here is stored as given, so code that uploads must check ConnectionProperties
      // before using it.
      ConnectionProperties = connectionProperties;
    }

    /// <summary>
    /// Gets the access setting to cloud servers.
    /// </summary>
    public CloudAccessSettings AccessSettings { get; }

    /// <summary>
    /// Gets the <see cref="DataModel.SftpConnectionProperties"/> used to upload app scripts & setup.bat file to the cloud.
    /// </summary>
    public SftpConnectionProperties? ConnectionProperties { get; }

    /// <summary>
    /// Gets the player context repository.
    /// </summary>
    public ZalvaTro.Download.Context.IPlayerContext Context { get; }

    /// <summary>
    /// Gets the application wide <see cref="IUserSettings"/> object.
    /// </summary>
    public IUserSettings UserSettings { get; }

    /// <summary>
    /// Gets the original <see cref="DataModel.CloudApp"/> selected for edits.
    /// </summary>
    public CloudApp OriginalApp { get; }

    /// <summary>
    /// Merging is off so each edit stays its own undo step, which keeps CanUndo tied to whether any
    /// edit was made.
    /// </summary>
    internal UndoManager UndoManager { get; } = new UndoManager()
    {
      AllowMerging = false
    };

    /// <summary>
    /// Gets or sets a function that retrieves cloud app publish events.
    /// </summary>
    public Func<Guid, IEnumerable<CloudAppPublishAuditEvent>> GetHistory { get; set; }
  }
}

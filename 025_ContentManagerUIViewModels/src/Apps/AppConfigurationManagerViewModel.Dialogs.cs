using System;
using System.Collections.Generic;

using ContentManager.DataModel;
using ContentManager.DataModel.Apps;
using ContentManager.UI.ViewModels.DynamicUrls;
using ZalvaTro.Download.Context;

namespace ContentManager.UI.ViewModels.Apps
{
  #region Dialog Requests Interface
  /// <summary>
  /// Contract through which app configuration view models ask the view to show editors without
  /// referencing WPF; each call blocks until the view's handler returns.
  /// </summary>
  public interface IAppConfigurationDialogRequests
  {
    /// <summary>
    /// Requests display of a file browsing dialog.
    /// </summary>
    string ShowFileBrowseDialog( );

    /// <summary>
    /// Requests display of a folder browsing dialog.
    /// </summary>
    string ShowFolderBrowseDialog( );

    /// <summary>
    /// Request display of an URL browse editor dialog
    /// </summary>
    bool ShowUrlBrowseDialog( UrlBrowseViewModel viewModel, out DynamicUrl modifiedDynamicUrl );

    /// <summary>
    /// Requests display of a table editor dialog.
    /// </summary>
    /// <param name="tableData">The initial set of data to display/edit</param>
    /// <param name="translations">The possible translations</param>
    /// <param name="columnNames">Each row's data in <paramref name="tableData"/> will contain these named columns of data.</param>
    bool ShowTableEditor( IEnumerable<IDictionary<string, string>> tableData, Translations translations, IEnumerable<string> columnNames, out IEnumerable<IDictionary<string, string>> modifiedTableData );

    /// <summary>
    /// Request display of a text format editor dialog.
    /// </summary>
    /// <param name="textFormatData">The initial text formatting to display/edit</param>
    bool ShowTextFormatEditor( TextFormat textFormatData, out TextFormat modifiedTextFormat );

    /// <summary>
    /// Requests display of a color picker dialog.
    /// </summary>
    /// <param name="color">The initial color to display/pick</param>
    /// <param name="modifiedColorString">The selected color</param>
    bool ShowColorPickerDialog( string color, out string modifiedColorString );

    /// <summary>
    /// Requests display of a content feed editor dialog.
    /// </summary>
    /// <param name="contentItems">The initial content items to display/edit</param>
    bool ShowContentFeedDialog(IEnumerable<AppContentFeedTableData> contentItems, IEnumerable<Type> contentTypes, out IEnumerable<AppContentFeedTableData> modifiedContentItems);

    /// <summary>
    /// Requests data necessary to display the URL Browse editor dialog
    /// </summary>
    UrlBrowseInputDataEventArgs GetUrlBrowseInputData();
  }
  #endregion

  #region ShowParameterEditorEventArgs
  /// <summary>
  /// Round-trips one editable value to a view-side editor: the handler sets EditWasAccepted and may
  /// replace Data with the edited value.
  /// </summary>
  public class ShowParameterEditorEventArgs< T > : EventArgs
  {
    public ShowParameterEditorEventArgs( T data, IPlayerContext context )
    {
      this.Data    = data;
      this.Context = context;
    }

    public bool        EditWasAccepted { get; set; }
    public T           Data            { get; set; }
    /// <summary>
    /// Context is fixed at construction so the editor resolves content against the same player
    /// context as the caller.
    /// </summary>
    public IPlayerContext Context         { get; private set; }
  }
  #endregion

  #region ShowTableEditorEventArgs
  /// <summary>
  /// Table editor round-trip; the handler writes the edited rows back into TableData and sets
  /// EditWasAccepted.
  /// </summary>
  public class ShowTableEditorEventArgs : EventArgs
  {
    public ShowTableEditorEventArgs( IEnumerable<IDictionary<string, string>> data, DataModel.Translations translations, IEnumerable<string> columnNames )
    {
      this.TableData       = data;
      this.ColumnNames     = columnNames;
      this.Translations    = translations;
    }

    public bool                                EditWasAccepted { get; set; }
    public IEnumerable<IDictionary<string, string>>  TableData       { get; set; }
    public IEnumerable<string>                 ColumnNames     { get; private set; }
    public DataModel.Translations              Translations    { get; private set; }
  }
  #endregion

  #region ShowContentFeedEditorEventArgs
  /// <summary>
  /// Content feed editor round-trip; ContentTypes lists the content types the editor offers and is
  /// fixed at construction.
  /// </summary>
  public class ShowContentFeedEditorEventArgs : EventArgs
  {
    public ShowContentFeedEditorEventArgs(IEnumerable<AppContentFeedTableData> data, IEnumerable<Type> contentTypes, IPlayerContext context)
    {
      this.Data = data;
      this.ContentTypes = contentTypes;
      this.Context = context;
    }

    public bool                                 EditWasAccepted { get; set; }
    public IEnumerable<AppContentFeedTableData> Data { get; set; }
    public IEnumerable<Type>                    ContentTypes { get; private set; }
    public IPlayerContext Context        { get; private set; }
  }
  #endregion

  #region UrlBrowseInputDataEventArgs
  /// <summary>
  /// Filled in by the view with the dynamic file and folder URLs available to apps.
  /// </summary>
  public class UrlBrowseInputDataEventArgs : EventArgs
  {
    public UrlBrowseInputDataEventArgs() : this(null, null) { }

    public UrlBrowseInputDataEventArgs(IEnumerable<AppEnabledDynamicFileUrl> fileUrls, IEnumerable<AppEnabledDynamicFolderUrl> folderUrls)
    {
      // Null inputs become empty lists, so readers can enumerate FileUrls and FolderUrls without
      // null checks even when no handler supplies data.
      this.FileUrls   = fileUrls   ?? new List<AppEnabledDynamicFileUrl>();
      this.FolderUrls = folderUrls ?? new List<AppEnabledDynamicFolderUrl>();
    }

    public IEnumerable<AppEnabledDynamicFileUrl>   FileUrls   { get; private set; }
    public IEnumerable<AppEnabledDynamicFolderUrl> FolderUrls { get; private set; }
  }
  #endregion
}

/*
 * Backs an app configuration dialog. It edits one library app, one scheduled app, or a set of
 * per-channel scheduled app configurations, runs a live preview, and applies the edits on OK or on
 * an approval request. Each public constructor chains to the private one, which sets the read-only
 * flag, the player context and the preview view model. The public constructor then builds the
 * configuration view model being edited and passes this instance to it, because this class
 * implements the dialog-request interface. Each dialog request becomes an event; the subscribed
 * view fills in the event args, which are read back once the handler returns. Closing first runs
 * Cleanup, which stops the preview, and then raises Closing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.Input;
using ContentManager.DataModel;
using ContentManager.DataModel.Apps;
using ContentManager.DataModel.Security;
using ContentManager.UI.ViewModels.Preview;
using ContentManager.UI.Shared;
using ContentManager.UI.Shared.Settings;
using ContentManager.UI.ViewModels.DynamicUrls;
using ZalvaTro.Download.Context;
using ZalvaTro.UtilWpf.ViewModels;

namespace ContentManager.UI.ViewModels.Apps
{
  public class AppConfigurationManagerViewModel : MvvmViewModelBase, IAppConfigurationDialogRequests
  {
    /// <summary>
    /// The preview button switches between these two captions. StartPreview sets the stop caption
    /// and StopPreview restores the start caption.
    /// </summary>
    private const String StopPreviewCaption  = "app-Stop";
    private const String StartPreviewCaption = "app-Preview";

    private readonly IDataLookupHelper _dataHelper;

    /// <summary>
    /// When true, the OK button is hidden, and both the OK command and the approval request are
    /// disabled.
    /// </summary>
    private readonly bool _isReadOnly;

    private readonly IPlayerContext _context;
    /// <summary>
    /// Set only by the two constructors that take a Channel. When it is non-null, ApplyChanges
    /// writes every entry of _channelConfigs back to this channel, and StartPreview builds its
    /// Machine from it.
    /// </summary>
    private readonly Channel _channel;

    private readonly PreviewViewModel _appPreviewViewModel;
    /// <summary>
    /// Not readonly because the SelectedChannelConfiguration setter replaces it. ParameterGroups,
    /// AppDisplayName and approval checks all read through it.
    /// </summary>
    private          AppConfigurationViewModel     _appConfigViewModel;

    private String _previewButtonCaption;
    private AppParameterGroupViewModel _selectedGroup;

    private IRelayCommand _previewCommand;
    private IRelayCommand _okCommand;
    private IRelayCommand _requestApprovalCommand;

    // LIBRARY VERSION
    public AppConfigurationManagerViewModel(
      SignApp                     app,
      IDataLookupHelper           dataHelper,
      PreviewInitializationData   previewInitData,
      bool                        isReadOnly          = false )
      : this( dataHelper, previewInitData, new BasicContext(channel: null, dataHelper), isReadOnly )
    {
      // The library version edits the app with a BasicContext that has no channel.
      this._appConfigViewModel = new LibraryAppConfigurationViewModel(app, this, this._context);

      // This must run after the configuration view model exists, because ParameterGroups reads
      // from it. FirstOrDefault leaves the selection null when there are no groups.
      this._selectedGroup = this.ParameterGroups.FirstOrDefault();
      this.IsRequestApprovalButtonVisible = this.CanRequestApproval();
      this.SetFormCaptionForApp( app );
    }

    // channel independent scheduled app config
    public AppConfigurationManagerViewModel(
      ScheduledSignApp schApp,
      IDataLookupHelper dataHelper,
      PreviewInitializationData   previewInitData,
      bool                        isReadOnly          = false )
      : this(dataHelper, previewInitData, 
             new ScheduledContentContext(
               (schApp.FindParentChannel() == null ? new BasicContext(channel: null, dataHelper) : new PlayerContext(schApp.FindParentChannel(), dataHelper, deploymentAttributes: null)),
               schApp),
             isReadOnly)
    {
      // The context for this constructor was built in the chained call. It is a PlayerContext for
      // the app's parent channel when FindParentChannel returns one, otherwise a BasicContext with
      // no channel. Either way it is wrapped in a ScheduledContentContext for the app.
      this._appConfigViewModel = new ScheduledAppConfigurationViewModel( schApp, this, this._context );

      this._selectedGroup = this.ParameterGroups.FirstOrDefault();
      this.IsRequestApprovalButtonVisible = this.CanRequestApproval();
      this.IsDisplayNameVisible = true;
      this.SetFormCaptionForScheduledApp( schApp );
    }

    // channel dependent scheduled app config
    public AppConfigurationManagerViewModel(
      Channel                     channel,
      ScheduledSignApp            scheduledApp,
      IDataLookupHelper           dataHelper,
      PreviewInitializationData   previewInitData,
      bool                        isReadOnly          = false )
      : this(dataHelper, previewInitData, new BasicContext(channel, dataHelper), isReadOnly)
    {
      this._channel  = channel;

      // cac stays null when the channel holds no configuration under this app's UniqueId, and it
      // is passed on as is.
      channel.ScheduledAppConfigurations.TryGetValue(scheduledApp.UniqueId, out ChannelSignAppConfiguration cac);
      var configVm = new ChannelScheduledAppConfigurationViewModel( cac, scheduledApp, scheduledApp.Name, this, this._context );
      // The configuration is added to the list so that ApplyChanges, which iterates
      // _channelConfigs whenever _channel is set, writes it back to the channel.
      this._channelConfigs.Add(configVm);

      // This goes through the setter, which installs the view model as the one being edited and
      // selects its first parameter group.
      this.SelectedChannelConfiguration = configVm;
      // This must come after the selection above, because CanRequestApproval reads the
      // configuration that selection installs.
      this.IsRequestApprovalButtonVisible = this.CanRequestApproval();
      this.IsDisplayNameVisible = true;
      this.SetFormCaptionForScheduledApp(scheduledApp);
    }

    // public or recurring scheduled app config
    // may generate multiple configurations 
    //  - one for each schedule
    //  - includes any additional linked apps in the config
    public AppConfigurationManagerViewModel(
      Channel                     channel,
      IEnumerable<ScheduledSignApp> scheduledApps,
      IDataLookupHelper           dataHelper,
      PreviewInitializationData   previewInitData )
      : this(dataHelper, previewInitData, new PlayerContext(channel, dataHelper, deploymentAttributes: null), isReadOnly: false)
    {
      this._channel  = channel;

      // Maps each app name to a two-slot array: the number of apps with that name, and a running
      // index. For example, apps named A, A and B give A:[2,0] and B:[1,0].
      var counts = scheduledApps
        .GroupBy(k => k.Name)
        .ToDictionary(g => g.Key, g => new[] { g.Count(), 0 });
      foreach (var schedApp in scheduledApps)
      {
        channel.ScheduledAppConfigurations.TryGetValue(schedApp.UniqueId, out ChannelSignAppConfiguration cac);
        // A missing stored configuration is replaced with a new, empty one, so every schedule gets
        // an editable configuration.
        if (cac == null) cac = new ChannelSignAppConfiguration();
        var values = counts[schedApp.Name];
        var total = values[0];
        // This increments the array held in the dictionary, so the next app with the same name
        // sees the updated count. In the A, A, B example the indexes are 1, 2, 1.
        var index = ++values[1];
        var name = string.IsNullOrWhiteSpace(cac.DisplayName) ? schedApp.Name : cac.DisplayName;

        // The suffix is added only when the name is shared, so the example yields "A 1", "A 2" and
        // "B". The suffix is appended even when the name came from the configuration's
        // DisplayName, because counting is by schedApp.Name.
        if (total > 1) name += " " + index;
        // Each configuration gets its own ScheduledContentContext wrapping the shared
        // PlayerContext built in the chained call.
        var ctx = new ScheduledContentContext(_context, schedApp);
        this._channelConfigs.Add(new ChannelScheduledAppConfigurationViewModel(cac, schedApp, name, this, ctx));
      }

      // The combo box is shown only when there is more than one configuration to choose between.
      this.IsAppComboBoxVisible = this._channelConfigs.Count > 1;
      this.SelectedChannelConfiguration = this._channelConfigs.FirstOrDefault();
      this.IsDisplayNameVisible = true;
      // The caption uses the channel name because several apps may be listed.
      this.SetFormCaptionForChannel(channel);
    }
    /// <summary>
    /// Holds the per-channel configurations; only the two channel constructors fill it. It is
    /// initialised inline, so it exists before any public constructor body adds to it.
    /// </summary>
    readonly List<ChannelScheduledAppConfigurationViewModel> _channelConfigs = new List<ChannelScheduledAppConfigurationViewModel>();


    /// <summary>
    /// Common setup for every public constructor. The configuration view model is not created here;
    /// each caller creates its own afterwards.
    /// </summary>
    private AppConfigurationManagerViewModel(
      IDataLookupHelper         dataHelper,
      PreviewInitializationData previewInitData,
      IPlayerContext            context,
      bool                      isReadOnly)
    {
      this._isReadOnly = isReadOnly;
      // Every public constructor passes a context; the fallback covers a null one.
      this._context    = context ?? new BasicContext(channel: null, dataHelper);

      this._dataHelper = dataHelper;

      this._appPreviewViewModel = new PreviewViewModel(previewInitData.PlaylistService, previewInitData.ControllerService, previewInitData.DataFactory);

      this.IsOkButtonVisible     = !isReadOnly;
      this.PreviewButtonCaption  = StartPreviewCaption;
      // The factory is kept so StartPreview can build preview data for whichever configuration is
      // current.
      this.PreviewDataFactory    = previewInitData.DataFactory;
    }

    public IContentCreator ContentCreator { get; set; }

    public IUserSettings UserSettings { get; set; }

    public String FormCaption { get; private set; }

    public bool ApprovalRequested { get; private set; }

    public bool IsAppComboBoxVisible { get; private set; }

    public bool IsDisplayNameVisible { get; private set; }

    public bool IsOkButtonVisible { get; private set; }

    public bool IsRequestApprovalButtonVisible { get; private set; }

    public String PreviewButtonCaption
    {
      get { return this._previewButtonCaption; }
      set { SetProperty(ref this._previewButtonCaption, value, nameof(this.PreviewButtonCaption)); }
    }

    /// <summary>
    /// The getter is null-safe, but the setter writes through _appConfigViewModel. A change
    /// notification is raised only when the value actually differs.
    /// </summary>
    public String AppDisplayName
    {
      get { return this._appConfigViewModel?.AppDisplayName; }
      set
      {
        if (value != this.AppDisplayName)
        {
          this._appConfigViewModel.AppDisplayName = value;
          this.OnPropertyChanged(nameof(this.AppDisplayName));
        }
      }
    }

    public IPlayerContext Context
    {
      get { return this._context; }
    }

    public IEnumerable<ChannelScheduledAppConfigurationViewModel> ChannelConfigurations
    {
      get { return this._channelConfigs; }
    }

    /// <summary>
    /// The getter returns null when the current configuration is not a
    /// ChannelScheduledAppConfigurationViewModel, as with the library and channel-independent
    /// constructors.
    /// </summary>
    public ChannelScheduledAppConfigurationViewModel SelectedChannelConfiguration
    {
      get { return this._appConfigViewModel as ChannelScheduledAppConfigurationViewModel; }
      set
      {
        string currentName = (this._appConfigViewModel as ChannelScheduledAppConfigurationViewModel)?.DisplayName;
        // Configurations are compared by DisplayName, so assigning one whose DisplayName equals
        // the current one changes nothing.
        if (value?.DisplayName != currentName)
        {
          this._appConfigViewModel = value;
          // The parameter group is reset through its setter, so the view sees the first group of
          // the newly selected configuration.
          this.SelectedGroup = this.ParameterGroups.FirstOrDefault();

          this.OnPropertyChanged(nameof(this.SelectedChannelConfiguration));
          this.OnPropertyChanged(nameof(this.ParameterGroups));
          this.OnPropertyChanged(nameof(this.AppDisplayName));
          // Whether approval can be requested depends on the selected configuration, so the
          // command must be re-queried.
          this.RequestApprovalCommand.NotifyCanExecuteChanged();
        }
      }
    }

    public ObservableCollection<AppParameterGroupViewModel> ParameterGroups
    {
      get { return this._appConfigViewModel?.ParameterGroups; }
    }

    public AppParameterGroupViewModel SelectedGroup
    {
      get { return this._selectedGroup; }
      set { SetProperty(ref this._selectedGroup, value, nameof(this.SelectedGroup)); }
    }

    private IPreviewDataFactory PreviewDataFactory { get; }

    public PreviewViewModel AppPreviewViewModel
    {
      get { return this._appPreviewViewModel; }
    }

    public IRelayCommand PreviewCommand
    {
      // Commands are created on first access and reused afterwards.
      get { return this._previewCommand ?? (this._previewCommand = new RelayCommand(this.Preview)); }
    }

    public IRelayCommand OkCommand
    {
      get { return this._okCommand ?? (this._okCommand = new RelayCommand(this.AcceptChanges, this.CanAcceptChanges)); }
    }

    public IRelayCommand RequestApprovalCommand
    {
      get { return this._requestApprovalCommand ?? (this._requestApprovalCommand = new RelayCommand(this.RequestApproval, this.CanRequestApproval)); }
    }

    public override void Cleanup()
    {
      // The preview is stopped before the configuration view model is cleaned up.
      this.AppPreviewViewModel.StopPreview();
      this._appConfigViewModel?.Cleanup();
      base.Cleanup();
    }

    private void Preview( )
    {
      // The button toggles on the preview view model's own running state, not on the caption.
      if (this.AppPreviewViewModel.IsPreviewRunning)
      {
        this.StopPreview();
      }
      else
      {
        this.StartPreview();
      }
    }

    private void StartPreview( )
    {
      AppConfigurationViewModel appConfigVm = this._appConfigViewModel;
      // With no configuration to preview, nothing starts and the caption stays unchanged.
      if (appConfigVm == null) return;

      this.PreviewButtonCaption = StopPreviewCaption;

      Machine machine;
      // Machine source in order of preference: the explicitly passed channel, then the context's
      // channel, then a Machine with no channel.
      if (this._channel == null)
        machine = (this._context.Channel != null) ? new Machine(this._context.Channel) : new Machine();
      else
        machine = new Machine(this._channel);

      // PreviewData is an interface class that allows us to be independent of exactly which type of configuration
      // we are trying to preview, ie Channel versus Library.
      PreviewData previewData = this.PreviewDataFactory.CreatePreviewDataForAppPreview(this._context, machine, appConfigVm);
      this.AppPreviewViewModel.StartPreview(previewData);

    }

    private void StopPreview( )
    {
      this.AppPreviewViewModel.StopPreview();
      this.PreviewButtonCaption = StartPreviewCaption;
    }

    private void AcceptChanges( )
    {
      this.ApplyChanges();
      this.Close();
    }

    /// <summary>
    /// In channel mode every configuration in the list is applied, not only the selected one. Each
    /// result is written back to the channel when its Configuration is a
    /// ChannelSignAppConfiguration. Otherwise only the current configuration is applied.
    /// </summary>
    private void ApplyChanges( )
    {
      if (this._channel != null)
      {
        foreach (var d in _channelConfigs)
        {
          d.ApplyChanges();
          if (d.Configuration is ChannelSignAppConfiguration csa)
            _channel.SetScheduledAppConfiguration(d.ScheduledAppId, csa, true);
        }
      }
      else
      {
        _appConfigViewModel.ApplyChanges();
      }
    }

    private bool CanAcceptChanges( )
    {
      return !this._isReadOnly;
    }

    private void RequestApproval( )
    {
      // The flag is set before Close raises Closing, so Closing handlers can see that approval was
      // requested.
      this.ApprovalRequested = true;

      this.ApplyChanges();
      this.Close();
    }

    private bool CanRequestApproval( )
    {
      var config = this._appConfigViewModel?.Configuration;
      // False when read-only or when no configuration is loaded; otherwise the workflow permission
      // check decides.
      return !this._isReadOnly && config != null && WorkflowPermissionsManager.CanRequestApproval(config, this._dataHelper);
    }

    private void Close( )
    {
      // Cleanup runs before Closing is raised, so the preview is already stopped when listeners
      // react.
      this.Cleanup();
      this.OnClosing();
    }

    private void SetFormCaptionForApp( SignApp app )
    {
      // For example, an app named Clock with version 2.1 gives "Clock (2.1) - Configuration".
      this.FormCaption = $"{app.Name} ({app.Version}) - Configuration";
    }

    private void SetFormCaptionForScheduledApp(ScheduledSignApp schApp)
    {
      // The version is shown only when the scheduled app's App is a SignApp.
      if (schApp.App is SignApp signApp)
      {
        this.FormCaption = $"{schApp.Name} ({signApp.Version}) - Configuration";
      }
      else
      {
        this.FormCaption = $"{schApp.Name} - Configuration";
      }
    }
    private void SetFormCaptionForChannel(Channel channel)
    {
      this.FormCaption = $"{channel.Name} - App Configurations";
    }

    public event EventHandler Closing;

    private void OnClosing( )
    {
      this.Closing?.Invoke( this, EventArgs.Empty );
    }

    #region dialog request: ShowFileBrowseDialog

    public string ShowFileBrowseDialog()
    {
      return this.OnShowFileBrowseDialogRequested();
    }

    public event EventHandler<ShowBrowseDialogEventArgs> ShowFileBrowseDialogRequested;

    /// <summary>
    /// Returns null when nothing subscribes; otherwise it returns whatever the handler left in
    /// args.Path.
    /// </summary>
    private string OnShowFileBrowseDialogRequested()
    {
      String path = null;

      EventHandler<ShowBrowseDialogEventArgs> handlers = this.ShowFileBrowseDialogRequested;
      if (handlers != null)
      {
        var args = new ShowBrowseDialogEventArgs( browseForFolder: false );
        handlers( this, args );
        path = args.Path;
      }

      return path;
    }
    #endregion

    #region dialog request: ShowFolderBrowseDialog
    public string ShowFolderBrowseDialog()
    {
      return this.OnShowFolderBrowseDialogRequested();
    }

    public event EventHandler<ShowBrowseDialogEventArgs> ShowFolderBrowseDialogRequested;

    private string OnShowFolderBrowseDialogRequested()
    {
      String path = null;

      EventHandler<ShowBrowseDialogEventArgs> handlers = this.ShowFolderBrowseDialogRequested;
      if (handlers != null)
      {
        var args = new ShowBrowseDialogEventArgs( browseForFolder: true );
        handlers( this, args );
        path = args.Path;
      }

      return path;
    }
    #endregion

    #region dialog request: ShowUrlBrowseDialog

    public bool ShowUrlBrowseDialog(UrlBrowseViewModel viewModel, out DynamicUrl modifiedDynamicUrl)
    {
      return this.OnShowUrlBrowseDialogRequested(viewModel, out modifiedDynamicUrl);
    }

    public event EventHandler<ShowParameterEditorEventArgs<UrlBrowseViewModel>> ShowUrlBrowseDialogRequested;

    private bool OnShowUrlBrowseDialogRequested(UrlBrowseViewModel viewModel, out DynamicUrl modifiedDynamicUrl)
    {
      bool editWasAccepted = false;
      modifiedDynamicUrl   = null;

      EventHandler<ShowParameterEditorEventArgs<UrlBrowseViewModel>> handlers = this.ShowUrlBrowseDialogRequested;
      if (handlers != null)
      {
        // The editor gets the URL view model's own context, not this instance's _context.
        var args = new ShowParameterEditorEventArgs<UrlBrowseViewModel>(viewModel, viewModel.Context);
        handlers(this, args);
        editWasAccepted = args.EditWasAccepted;
        // The out value is set only on acceptance and is read from the view model's DynamicUrl.
        if (editWasAccepted)
        {
          modifiedDynamicUrl = args.Data.DynamicUrl;
        }
      }

      return editWasAccepted;
    }

    #endregion

    #region dialog request: ShowTableEditorDialog

    public bool ShowTableEditor(IEnumerable<IDictionary<string,string>> tableData, Translations translations, IEnumerable<string> columnNames, out IEnumerable<IDictionary<string, string>> modifiedTableData)
    {
      return this.OnShowTableEditorRequested(tableData, translations, columnNames, out modifiedTableData);
    }

    public event EventHandler<ShowTableEditorEventArgs> ShowTableEditorRequested;

    private bool OnShowTableEditorRequested(IEnumerable<IDictionary<string,string>> tableData, Translations translations, IEnumerable<string> columnNames, out IEnumerable<IDictionary<string, string>> modifiedTableData)
    {
      bool editWasAccepted = false;
      modifiedTableData = null;

      EventHandler<ShowTableEditorEventArgs> handlers = this.ShowTableEditorRequested;
      if (handlers != null)
      {
        var args = new ShowTableEditorEventArgs(tableData, translations, columnNames);

        handlers( this, args );

        editWasAccepted = args.EditWasAccepted;
        // The table data is returned even when the edit is declined; it is then the original data
        // unless the handler replaced it.
        modifiedTableData = args.TableData;
      }


      return editWasAccepted;
    }
    #endregion


    #region dialog request: ShowTextFormatEditor
    public bool ShowTextFormatEditor(TextFormat textFormatData, out TextFormat modifiedTextFormat)
    {
      return this.OnShowTextFormatEditorRequested(textFormatData, out modifiedTextFormat);
    }

    public event EventHandler<ShowParameterEditorEventArgs<TextFormat>> ShowTextFormatEditorRequested;

    private bool OnShowTextFormatEditorRequested(TextFormat textFormat, out TextFormat modifiedTextFormat)
    {
      bool editWasAccepted = false;
      modifiedTextFormat   = null;

      EventHandler<ShowParameterEditorEventArgs<TextFormat>> handlers = this.ShowTextFormatEditorRequested;
      if (handlers != null)
      {
        var args = new ShowParameterEditorEventArgs<TextFormat>(textFormat, this._context);

        handlers( this, args );

        editWasAccepted   = args.EditWasAccepted;
        // As with the table editor, Data is passed back even when the edit is declined.
        modifiedTextFormat = args.Data;
      }


      return editWasAccepted;
    }
    #endregion

    #region dialog request: ShowColorPickerDialog

    public bool ShowColorPickerDialog(string color, out string modifiedColorString)
    {
      return this.OnShowColorPickerRequested(color, out modifiedColorString);
    }

    public event EventHandler<ShowParameterEditorEventArgs<string>> ShowColorPickerRequested;

    private bool OnShowColorPickerRequested(string color, out string modifiedColorString)
    {
      bool editWasAccepted = false;

      modifiedColorString = null;

      EventHandler<ShowParameterEditorEventArgs<string>> handlers = this.ShowColorPickerRequested;
      if (handlers != null)
      {
        var args = new ShowParameterEditorEventArgs<String>(color, this._context);

        handlers( this, args );

        editWasAccepted     = args.EditWasAccepted;
        modifiedColorString = args.Data;
      }


      return editWasAccepted;
    }
    #endregion

    #region dialog request: ShowContentFeedDialog
    public bool ShowContentFeedDialog(IEnumerable<AppContentFeedTableData> contentItems, IEnumerable<Type> contentTypes, out IEnumerable<AppContentFeedTableData> modifiedContentItems)
    {
      return this.OnShowContentFeedDialogRequested(contentItems, contentTypes, out modifiedContentItems);
    }

    public event EventHandler<ShowContentFeedEditorEventArgs> ShowContentFeedDialogRequested;

    private bool OnShowContentFeedDialogRequested(IEnumerable<AppContentFeedTableData> contentItems, IEnumerable<Type> contentTypes, out IEnumerable<AppContentFeedTableData> modifiedContentItems)
    {
      bool editWasAccepted = false;
      // Unlike the other editors, the default out value is an empty list, not null.
      modifiedContentItems = new List<AppContentFeedTableData>();

      EventHandler<ShowContentFeedEditorEventArgs> handlers = this.ShowContentFeedDialogRequested;
      if (handlers != null)
      {
        var args = new ShowContentFeedEditorEventArgs(contentItems, contentTypes, this._context);

        handlers(this, args);

        editWasAccepted = args.EditWasAccepted;
        // ToList copies whatever the handler left in Data into a new list.
        modifiedContentItems = args.Data.ToList();
      }


      return editWasAccepted;
    }

    #endregion

    #region dialog request: GetUrlBrowseInputData

    public UrlBrowseInputDataEventArgs GetUrlBrowseInputData()
    {
      return this.OnWantUrlBrowseInputData();
    }

    public event EventHandler<UrlBrowseInputDataEventArgs> WantUrlBrowseInputData;

    private UrlBrowseInputDataEventArgs OnWantUrlBrowseInputData()
    {
      // Default construction gives empty file and folder lists, so callers get empty lists rather
      // than null when nothing subscribes.
      var args = new UrlBrowseInputDataEventArgs();
      WantUrlBrowseInputData?.Invoke(this, args);

      return args;
    }
    #endregion
  }
}

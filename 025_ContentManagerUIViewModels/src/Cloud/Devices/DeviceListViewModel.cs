/*
 * Backs a device picker that shows either a folder tree or a label filter panel, loading devices
 * for the chosen folder or label search from the device management client. LoadAsync must run
 * first: it loads folders, selects the root, loads its devices and only then subscribes to folder
 * selection changes. Every load runs under one CancellationTokenSource whose presence is IsBusy,
 * and requests that arrive while busy set a rerun flag instead of overlapping. Loaded devices are
 * kept in a private list so the text filter can rebuild the visible Devices collection locally
 * without calling the service again.
 */
using ContentManager.UI.Shared.Settings;
using ContentManager.UI.ViewModels.Cloud;
using CommunityToolkit.Mvvm.Input;
using ZALVATRO.CloudClient;
using ZALVATRO.CloudClient.Devices;
using ZalvaTro.UtilWpf.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;


namespace ContentManager.UI.ViewModels.Cloud.Devices;

public class DeviceListViewModel : MvvmViewModelBase
{
    private string _status;
    private string _filterString;
    private DeviceViewModel _selectedItem;
    /// <summary>
    /// Non-null exactly while a device load or label-definition fetch runs; IsBusy and CanClose
    /// read it, and the create and dispose helpers refresh the show/hide command's enabled state
    /// whenever it changes.
    /// </summary>
    private CancellationTokenSource _cancelTokenSource;
    /// <summary>
    /// Set by a folder selection or label search that arrives during a load; the running handler
    /// clears it after its own load and calls itself again, so that request is replayed against the
    /// current labels and selection.
    /// </summary>
    private bool _needRerunLoadDevices;
    /// <summary>
    /// True when the last search load ignored the folder because labels or search text were given,
    /// so hiding the labels panel knows it must reload the selected folder's devices.
    /// </summary>
    private bool _loadFromLabelsHappened;
    /// <summary>
    /// Device id to preselect, compared with each loaded DeviceId or with
    /// DeviceConstants.DefaultIdString to pick the leading default entry.
    /// </summary>
    private readonly string _initialSelectedId;
    private readonly IDeviceManagementClient _client;
    private const string DeviceTypeLabelName = "Device_Type";
    private const string FiltersLabel = "Filters";
    private const string FoldersLabel = "Folders";
    /// <summary>
    /// Every device from the last service load, without the default entry; Filter rebuilds Devices
    /// from this list.
    /// </summary>
    private readonly List<DeviceViewModel> _cloudDevices = new ();
    /// <summary>
    /// The button text doubles as the panel state: FiltersLabel means the folder tree is showing
    /// and pressing will show the labels panel.
    /// </summary>
    private string _showHideLabelsButtonText = FiltersLabel;

    public ObservableCollection<DeviceViewModel> Devices { get; } = new ObservableCollection<DeviceViewModel>();

    public DeviceListViewModel(CloudAccessSettings settings, string title, string initialSelectedId, IDeviceManagementClient deviceManagementClient = null)
    {
        // Base URL, company id and token container are needed to build a client when none is
        // injected, so settings lacking any of them are rejected.
        ArgumentNullException.ThrowIfNull(settings, nameof(settings));
        if (string.IsNullOrEmpty(settings.BaseUrl) ||
            settings.CompanyId == default(Guid) ||
            settings.TokenContainer == null)
        {
            throw new ArgumentException("Settings not valid.", nameof(settings));
        }
        Title = title;
        CloseCommand = new RelayCommand(Close, CanClose);
        ClearFilterCommand = new RelayCommand(ClearFilter, CanClearFilter);
        ShowHideLabelsCommand = new AsyncRelayCommand(ShowHideLabelsButtonPressed, CanShowHideLabels);

        _initialSelectedId = initialSelectedId;
        _client = deviceManagementClient ?? CloudClientFactory.CreateDeviceManagementClient(settings.BaseUrl, settings.TokenContainer, settings.CompanyId);

        // The folder tree shares the device client; its selection handler is attached only at the
        // end of LoadAsync, so selecting the root there does not start a second load.
        ControlViewModel = new FolderBrowseViewModel(_client, null, "Devices");
        LabelsViewModel = new LabelListViewModel(settings) { IsVisible = false};
        LabelsViewModel.SearchRequested += LabelsViewModel_SearchRequested;
    }

    /// <summary>
    /// An async void event handler, so exceptions are caught and logged here because no caller can
    /// observe them.
    /// </summary>
    private async void LabelsViewModel_SearchRequested(object sender, EventArgs e)
    {
        try
        {
            await HandleSearchRequested();
        }
        catch (Exception ex)
        {
            Logging.Logger.Error("Unexpected exception handling search for devices.", ex);
        }
    }

    private async Task HandleSearchRequested()
    {
        if (IsBusy)
        {
            _needRerunLoadDevices = true;
            return;
        }

        // Resets the text filter without running Filter, since the device list is about to be
        // replaced anyway.
        SetFilterString(string.Empty, false);

        var searchLabelsDictionary = LabelsViewModel.GetSearchLabels();
        // Labels or search text make the query ignore folders with a null parent id; otherwise it
        // uses the selected folder. Example: no labels and an empty search string give the
        // selected folder's ItemId.
        string selectedNodeId = (searchLabelsDictionary?.Count > 0 || !string.IsNullOrEmpty(LabelsViewModel.SearchString)) ? null : ControlViewModel.SelectedItem?.ItemId;

        await LoadDevicesAsync(LabelsViewModel.SearchString, selectedNodeId, searchLabelsDictionary);

        _loadFromLabelsHappened = selectedNodeId == null;

        if (_needRerunLoadDevices)
        {
            _needRerunLoadDevices = false;
            await HandleSearchRequested();
        }
    }

    private async void ControlViewModel_SelectedItemChanged(object sender, EventArgs e)
    {
        try
        {
            await HandleSelectedItemChanged();
        }
        catch (Exception ex)
        {
            Logging.Logger.Error("Unexpected exception handling device folder selection.", ex);
        }
    }

    private async Task HandleSelectedItemChanged()
    {
        if (IsBusy)
        {
            _needRerunLoadDevices = true;
            return;
        }

        SetFilterString(string.Empty, false);
        
        // A folder selection queries by folder id only, with no search text or labels.
        await LoadDevicesAsync(null, ControlViewModel.SelectedItem.ItemId, null);

        if (_needRerunLoadDevices)
        {
            _needRerunLoadDevices = false;
            await HandleSelectedItemChanged();
        }
    }

    /// <summary>
    /// The folder browse view model
    /// </summary>
    public FolderBrowseViewModel ControlViewModel { get; }

    /// <summary>
    /// The labels(previously: options) view model
    /// </summary>
    public LabelListViewModel LabelsViewModel { get; }

    /// <summary>
    /// Title of devices UI.
    /// </summary>
    public string Title { get; }

    /// <summary>
    /// Event invoked when the close button is pressed in the device UI.
    /// </summary>
    public event EventHandler CloseRequested;

    public IRelayCommand CloseCommand { get; }

    public IRelayCommand ClearFilterCommand { get; }

    public IRelayCommand ShowHideLabelsCommand { get; }

    public bool IsBusy
    {
        get { return _cancelTokenSource != null; }
    }

    public string ShowHideLabelsButtonText
    {
        get { return _showHideLabelsButtonText; }
        set { SetProperty(ref _showHideLabelsButtonText, value); }
    }

    /// <summary>
    /// Status
    /// </summary>
    public string Status
    {
        get { return _status; }
        set
        {
            // HasStatus is derived, so its change is raised only when Status crosses between empty
            // and non-empty, such as from "Loading devices..." to null.
            bool oldValue = HasStatus;
            SetProperty(ref _status, value);
            bool newValue = HasStatus;
            if (oldValue != newValue)
            {
                OnPropertyChanged(nameof(HasStatus));
            }
        }
    }

    public bool HasStatus
    {
        get { return !string.IsNullOrEmpty(Status); }
    }

    /// <summary>
    /// The filter as entered by the user.
    /// </summary>
    public string FilterString
    {
        get => _filterString;
        set => SetFilterString(value, true);
    }

    private void SetFilterString(string value, bool executeFilter)
    {
        if (value == _filterString)
        {
            return;
        }
        _filterString = value;
        OnPropertyChanged(nameof(FilterString));
        OnPropertyChanged(nameof(FilterIsEmpty));

        // User edits filter only at three or more characters or when cleared: typing "ab" keeps
        // the current list, "abc" filters it, and deleting everything restores all devices.
        if (executeFilter && (value.Length >= 3 || value.Length == 0))
        {
            Filter();
        }
        ClearFilterCommand.NotifyCanExecuteChanged();
    }

    public bool FilterIsEmpty => string.IsNullOrEmpty(FilterString);

    public DeviceViewModel SelectedItem
    {
        get => _selectedItem;
        set => SetProperty(ref _selectedItem, value);
    }

    private bool CanClose()
    {
        return _cancelTokenSource == null;
    }

    private void Close()
    {
        CloseRequested?.Invoke(this, EventArgs.Empty);
    }

    private bool CanClearFilter()
    {
        return !string.IsNullOrEmpty(FilterString);
    }
    /// <summary>
    /// Clear filter that is currently typed into the filter box.
    /// </summary>
    private void ClearFilter()
    {
        FilterString = string.Empty;
    }

    /// <summary>
    /// Handle the event when the user presses the show or hide option button.
    /// </summary>
    private async Task ShowHideLabelsButtonPressed()
    {
        if(IsBusy)
        {
            return;
        }
        // Read before the text flips, so FiltersLabel here means the labels panel is about to be
        // shown.
        bool show = ShowHideLabelsButtonText == FiltersLabel;
        ShowHideLabelsButtonText = _showHideLabelsButtonText == FiltersLabel ? FoldersLabel : FiltersLabel;
        LabelsViewModel.IsVisible = show;
        ControlViewModel.IsVisible = !show;
        if (show)
        {
            // The options will already be loaded so just need to get the latest definitions from the API.
            try
            {
                Status = "Loading label definitions...";
                CreateCancelTokenSource();
                // The string returned by the label-definition load becomes the status text.
                Status = await LabelsViewModel.EnsureLabelDefinitionsLoaded(_cancelTokenSource.Token);
            }
            catch (Exception ex)
            {
                Status = ex.Message;
                Logging.Logger.Error("Unexpected error loading devices from ZALVATRO Cloud.", ex);
            }
            finally
            {
                DisposeCancelTokenSource();
            }
        }
        else
        {
            // Leaving the labels panel drops the label selection and search text, then reloads the
            // folder's devices only if the current list came from a label or text search.
            LabelsViewModel.ClearLabelsAndSearchString();
            if(_loadFromLabelsHappened)
            {
                _loadFromLabelsHappened = false;
                // Reload the devices of the selected folder.
                await LoadDevicesAsync(null, ControlViewModel.SelectedItem.ItemId, null);
            }
        }
    }

    private bool CanShowHideLabels()
    {
        return !IsBusy;
    }

    /// <summary>
    /// Load the UI (including devices)
    /// </summary>
    /// <returns></returns>
    public async Task LoadAsync()
    {
        if (IsBusy)
        {
            return;
        }

        try
        {
            Status = "Loading folders...";
            CreateCancelTokenSource();
            // A null result from the folder load means success; any other string is an error shown
            // as status, and no devices are loaded.
            string result = await ControlViewModel.LoadAsync(_cancelTokenSource.Token);
            Status = result;
            if(result == null)
            {
                ControlViewModel.SelectRootItem();
                // Calls the internal loader directly because this method already holds the token
                // source; LoadDevicesAsync would see IsBusy and return without loading.
                await LoadDevicesInternalAsync(null, ControlViewModel.RootFolderId, null);

                ControlViewModel.SelectedItemChanged += ControlViewModel_SelectedItemChanged;
            }
        } 
        catch (Exception ex)
        {
            Status = ex.Message;
            Logging.Logger.Error("Unexpected error loading devices from ZALVATRO Cloud.", ex);
        }
        finally
        {
            DisposeCancelTokenSource();
        }
    }

    /// <summary>
    /// Replaces the field without checking for an existing source, so callers test IsBusy first.
    /// </summary>
    private void CreateCancelTokenSource()
    {
        _cancelTokenSource = new CancellationTokenSource();
        ShowHideLabelsCommand.NotifyCanExecuteChanged();
    }

    private void CancelAndDisposeCancelTokenSource()
    {
        // Cancelling before disposing lets awaits that hold the token observe the cancellation.
        _cancelTokenSource?.Cancel();
        DisposeCancelTokenSource();
    }

    private void DisposeCancelTokenSource()
    {
        _cancelTokenSource?.Dispose();
        _cancelTokenSource = null;
        ShowHideLabelsCommand.NotifyCanExecuteChanged();
    }

    /// <summary>
    /// Load devices.
    /// </summary>
    /// <param name="searchString"></param>
    /// <param name="parentFolderId"></param>
    /// <param name="searchLabels"></param>
    /// <returns></returns>
    public async Task LoadDevicesAsync(string searchString, string parentFolderId, Dictionary<string, List<string>> searchLabels)
    {
        if (IsBusy)
        {
            return;
        }

        try
        {
            CreateCancelTokenSource();
            await LoadDevicesInternalAsync(searchString, parentFolderId, searchLabels);
        }
        catch (Exception ex)
        {
            Status = ex.Message;
            Logging.Logger.Error("Unexpected error loading devices from ZALVATRO Cloud.", ex);
        }
        finally
        {
            DisposeCancelTokenSource();
        }
    }

    private async Task LoadDevicesInternalAsync(string searchString, string parentFolderId, Dictionary<string, List<string>> searchLabels)
    {
        Status = "Loading devices...";
        // Both lists are emptied before the request, so a failed load leaves an empty list with
        // the error as status.
        Devices.Clear();
        _cloudDevices.Clear();
        var cloudDevices = await _client.GetDevicesAsync(searchString, parentFolderId, searchLabels, _cancelTokenSource.Token);

        // Add the default device - the first one in the list allows
        // the user to not target a particular device.
        Devices.Add(new DeviceViewModel());

        foreach (var d in cloudDevices.Items)
        {
            var labels = GetLabels(d.Labels, out var combinedLabels);
            var deviceType = FindDeviceType(d.Labels);
            var deviceVm = new DeviceViewModel(d.Id, d.DeviceId, d.Name, deviceType, labels, combinedLabels);
            Devices.Add(deviceVm);
            _cloudDevices.Add(deviceVm);

            // Later matches overwrite SelectedItem, so if several devices share the id the last
            // one stays selected.
            if(_initialSelectedId == deviceVm.DeviceId)
            {
                SelectedItem = deviceVm;
            }
        }

        // Checked after the loop so a default-id request selects the leading default entry at
        // index 0.
        if(_initialSelectedId == DeviceConstants.DefaultIdString)
        {
            SelectedItem = Devices[0];
        }
        Status = null;
    }


    /// <summary>
    /// Filter devices after the user has changed the filter text.
    /// </summary>
    private void Filter()
    {
        try
        {
            Status = "Filtering devices...";
            string filterVal = FilterString;
            Devices.Clear();

            // Add the default device - the first one in the list allows
            // the user to not target a particular device.
            Devices.Add(new DeviceViewModel());

            foreach (var d in _cloudDevices)
            {
                if (!string.IsNullOrEmpty(filterVal))
                {
                    // If filter is set and we don't find text in either device name,
                    // device type, or any of the labels then skip this device.
                    if(!Contains(d.Name, filterVal) && !Contains(d.DeviceType, filterVal) &&
                        !d.Labels.Any(x => Contains(x.Key, filterVal) || x.Value.Any(y => Contains(y, filterVal))))
                    {
                        continue;
                    }
                }
                Devices.Add(d);
            }
            Status = null;
        }
        catch (Exception ex)
        {
            Status = ex.Message;
            Logging.Logger.Error("Unexpected error filtering devices.", ex);
        }
    }

    /// <summary>
    /// Get the a dictionary where the Key = label name and value = list of label values.
    /// </summary>
    /// <param name="labelList"></param>
    /// <param name="combinedLabels"></param>
    /// <returns></returns>
    private IDictionary<string, List<string>> GetLabels(IEnumerable<CloudLabel> labelList, out string combinedLabels)
    {
        // Put labels into a dictionary where key = name and value = value(s)
        var labelDict = new Dictionary<string, List<string>>();
        var sb = new StringBuilder();
        bool first = true;

        // Sort explicit labels before wildcards, since explicit match takes precedence.
        var labels = labelList.Where(s => !s.IsDefault).OrderByDescending(x => x.AssignmentType);
        foreach (var l in labels)
        {
            if (labelDict.TryGetValue(l.Name, out var valueList))
            {
                valueList.Add(l.Value);
            }
            else
            {
                labelDict[l.Name] = new List<string> { l.Value };
            }
        }

        foreach (var l in labelDict)
        {
            if (first)
            {
                first = false;
            }
            else
            {
                sb.Append("; ");
            }
            sb.Append($"{l.Key}: {string.Join(',', l.Value)}");
        }
        combinedLabels = sb.ToString();
        return labelDict;
    }

    /// <summary>
    /// Find the device_type label.
    /// </summary>
    /// <param name="labels"></param>
    /// <returns></returns>
    private static string FindDeviceType(IEnumerable<CloudLabel> labels)
    {
        string deviceType = string.Empty;
        var deviceTypeLabel = labels.FirstOrDefault(x => x.Name == DeviceTypeLabelName);
        if (deviceTypeLabel != null)
        {
            deviceType = deviceTypeLabel.Value;
        }
        return deviceType;
    }
 
    /// <summary>
    /// Check if a source string contains another string  regardless of the case.
    /// </summary>
    /// <param name="source"></param>
    /// <param name="toCheck"></param>
    /// <returns></returns>
    private static bool Contains(string source, string toCheck)
    {
        // A null source counts as no match, because the null-conditional yields null and a null
        // compared with 0 is false.
        return source?.IndexOf(toCheck, StringComparison.CurrentCultureIgnoreCase) >= 0;
    }

    /// <summary>
    /// Handlers are detached before cancelling so a late selection or search cannot start a new
    /// load on this instance.
    /// </summary>
    public override void Cleanup()
    {
        base.Cleanup();

        ControlViewModel.SelectedItemChanged -= ControlViewModel_SelectedItemChanged;

        LabelsViewModel.SearchRequested -= LabelsViewModel_SearchRequested;
        
        CancelAndDisposeCancelTokenSource();
    }
}

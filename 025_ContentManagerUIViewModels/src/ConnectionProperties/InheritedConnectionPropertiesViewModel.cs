/*
 * Wraps a remote connection-properties view model with inheritance and a live connection check.
 * Its pass-through properties forward to the inner model. A level either inherits properties from
 * another owner, shown read-only, or overrides them, which makes them editable; the Override
 * command toggles between the two by moving ConnectionPropertiesOwner. Edits to host, port, user,
 * password, path or protocol restart a 2.5 second timer. When it fires, a throwaway layer tries to
 * connect and reports the result through ConnectionStatus.
 */
using System.ComponentModel;
using System.Windows.Threading;
using ZalvaTro.Download;
using ZalvaTro.Download.Layers;
using ZalvaTro.PlayerManagerLink;

namespace ContentManager.UI.ViewModels.ConnectionProperties;

public class InheritedConnectionPropertiesViewModel : MvvmViewModelBase
{
	/// <summary>
	/// Debounce timer: each connection edit restarts it, so a check runs only 2.5 seconds after the
	/// last edit.
	/// </summary>
	private readonly DispatcherTimer _connectionTimer = new();
	private ILevel? _currentLevel;
	private ILevel? _connectionPropertiesOwner;
	private ILevel? _inheritedConnectionPropertiesOwner;
	private SftpConnectionProperties? _effectiveConnectionProperties;
	private SftpConnectionProperties? _inheritedConnectionProperties;
	private string? _title = "Connection Properties";
	private string? _overrideLabel;
	private string? _overrideLink;
	private bool _showInheritance = true;
	private bool? _connectionStatus;
	private bool _isConnectionStatusVisible = true;

	public InheritedConnectionPropertiesViewModel(ILayerFactory layerFactory)
	{
		LayerFactory = layerFactory;
		ConnectionPropertiesViewModel = new RemoteConnectionPropertiesViewModel();
		ConnectionPropertiesViewModel.PropertyChanged += ConnectionPropertiesViewModel_PropertyChanged;

		OverrideCommand = new RelayCommand(Override);

		_connectionTimer.Interval = TimeSpan.FromSeconds(2.5);
		_connectionTimer.Tick += CheckConnectionTimer_Tick;
	}

	/// <summary>
	/// Forwards under the same name, so a change in the inner model refreshes bindings to the
	/// matching pass-through property here.
	/// </summary>
	private void ConnectionPropertiesViewModel_PropertyChanged(object? sender, PropertyChangedEventArgs e)
	{
		OnPropertyChanged(e.PropertyName!);
	}

	public string? Title
	{
		get => _title;
		set => SetProperty(ref _title, value);
	}

	public bool IsCompanyConnection => CurrentLevel is Company;

	public ILevel? CurrentLevel
	{
		get => _currentLevel;
		set
		{
			// Only a real change raises IsCompanyConnection, which depends on the type of this
			// level.
			if (_currentLevel != value)
			{
				_currentLevel = value;
				OnPropertyChanged(nameof(IsCompanyConnection));
			}
		}
	}

	public ILevel? ConnectionPropertiesOwner
	{
		get => _connectionPropertiesOwner;
		set => SetProperty(ref _connectionPropertiesOwner, value);
	}

	public ILevel? InheritedConnectionPropertiesOwner
	{
		get => _inheritedConnectionPropertiesOwner;
		set
		{
			if (_inheritedConnectionPropertiesOwner != value)
			{
				_inheritedConnectionPropertiesOwner = value;
				OnPropertyChanged(nameof(InheritSourceTypeName));
				OnPropertyChanged(nameof(IsOverriding));
			}
		}
	}

	public bool IsOwner(ILevel? level) => level == ConnectionPropertiesOwner;

	public SftpConnectionProperties? EffectiveConnectionProperties
	{
		get => _effectiveConnectionProperties;
		set
		{
			if (_effectiveConnectionProperties != value)
			{
				_effectiveConnectionProperties = value;
			}
		}
	}

	public SftpConnectionProperties? InheritedConnectionProperties
	{
		get => _inheritedConnectionProperties;
		set
		{
			if (_inheritedConnectionProperties != value)
			{
				_inheritedConnectionProperties = value;
				// Setting the inherited properties also reapplies the override state, which copies
				// them into the displayed properties when not overriding.
				OnPropertyChanged(nameof(IsInheritanceVisible));
				SetOverrideState();
			}
		}
	}

	public bool ShowInheritance
	{
		get => _showInheritance;
		set
		{
			if (_showInheritance != value)
			{
				_showInheritance = value;
				OnPropertyChanged(nameof(IsInheritanceVisible));
			}
		}
	}

	public bool IsInheritanceVisible => ShowInheritance && HasInheritance;

	public bool HasInheritance => _inheritedConnectionProperties != null;

	public string InheritSourceTypeName
	{
		get
		{
			// No inherited owner yields an empty name; a Company owner shows as Project, and any
			// other level as Folder.
			if (_inheritedConnectionPropertiesOwner == null)
			{
				return "";
			}

			return _inheritedConnectionPropertiesOwner is Company
				? "Project"
				: "Folder";
		}
	}

	/// <summary>
	/// Overriding means an inheritance source exists and the current owner is a different level
	/// than that source; with no source this is always false.
	/// </summary>
	public bool IsOverriding => InheritedConnectionPropertiesOwner != null && InheritedConnectionPropertiesOwner != ConnectionPropertiesOwner;

	public IRelayCommand OverrideCommand { get; }

	public string? OverrideLabel
	{
		get => _overrideLabel;
		set => SetProperty(ref _overrideLabel, value);
	}

	public string? OverrideLink
	{
		get => _overrideLink;
		set => SetProperty(ref _overrideLink, value);
	}

	private void SetOverrideState()
	{
		if (IsOverriding)
		{
			IsReadOnly = false;
			OverrideLabel = "Overriding";
			OverrideLink = "Revert";
		}
		else
		{
			IsReadOnly = true;
			OverrideLabel = "From";
			OverrideLink = "Override";
			// In inherited mode the displayed values are replaced by the inherited ones, which
			// discards any local values shown before.
			ConnectionProperties = InheritedConnectionProperties;
		}

		// IsOverriding depends on ConnectionPropertiesOwner, whose setter notifies only itself, so
		// it and the labels are raised here explicitly.
		OnPropertyChanged(nameof(OverrideLabel));
		OnPropertyChanged(nameof(OverrideLink));
		OnPropertyChanged(nameof(IsOverriding));
		OnPropertyChanged(nameof(IsReadOnly));
	}

	private void Override()
	{
		if (HasInheritance)
		{
			// Clears the old result, because it belonged to the other set of properties.
			ConnectionStatus = null;
			// Toggles: when overriding, ownership returns to the inherited source, which ends
			// overriding. Otherwise the current level takes ownership, which makes IsOverriding
			// true whenever that level differs from the source.
			ConnectionPropertiesOwner = IsOverriding ? InheritedConnectionPropertiesOwner : CurrentLevel;
		}

		SetOverrideState();
	}

	#region IRemoteConnectionProperties

	public bool IsEditable => ConnectionPropertiesViewModel.IsEditable;

	public void SetAvailableProtocols(params Protocol[] value) => ConnectionPropertiesViewModel.SetAvailableProtocols(value);

	#region Direct Properties


	public bool IsPortEnabled => ConnectionPropertiesViewModel.IsPortEnabled;


	public bool IsReadOnly
	{
		get => ConnectionPropertiesViewModel.IsReadOnly;
		set => ConnectionPropertiesViewModel.IsReadOnly = value;
	}

	public int Port
	{
		get => ConnectionPropertiesViewModel.Port;
		set
		{
			// The notification comes before the assignment, but the check runs after the timer
			// interval and reads the values then, so it sees the new value.
			OnConnectionInfoChanged();
			ConnectionPropertiesViewModel.Port = value;
		}
	}

	public bool IsHostnameValid
	{
		get => ConnectionPropertiesViewModel.IsHostnameValid;
		set => ConnectionPropertiesViewModel.IsHostnameValid = value;
	}

	public bool IsHostnameEnabled => ConnectionPropertiesViewModel.IsHostnameEnabled;

	public bool IsPathValid
	{
		get => ConnectionPropertiesViewModel.IsPathValid;
		set => ConnectionPropertiesViewModel.IsPathValid = value;
	}

	public bool IsUsernameValid
	{
		get => ConnectionPropertiesViewModel.IsUsernameValid;
		set => ConnectionPropertiesViewModel.IsUsernameValid = value;
	}

	public string? Password
	{
		get => ConnectionPropertiesViewModel.Password;
		set
		{
			OnConnectionInfoChanged();
			ConnectionPropertiesViewModel.Password = value;
		}
	}

	public ObservableCollection<Protocol> AvailableProtocols => ConnectionPropertiesViewModel.AvailableProtocols;

	public Protocol SelectedProtocol
	{
		get => ConnectionPropertiesViewModel.SelectedProtocol;
		set
		{
			OnConnectionInfoChanged();
			ConnectionPropertiesViewModel.SelectedProtocol = value;
		}
	}

	public bool IsPathEnabled => ConnectionPropertiesViewModel.IsPathEnabled;

	public bool IsUserNameEnabled => ConnectionPropertiesViewModel.IsUserNameEnabled;

	public bool IsPasswordEnabled => ConnectionPropertiesViewModel.IsPasswordEnabled;

	public string? Hostname
	{
		get => ConnectionPropertiesViewModel.Hostname;
		set
		{
			OnConnectionInfoChanged();
			ConnectionPropertiesViewModel.Hostname = value;
		}
	}

	public string? Username
	{
		get => ConnectionPropertiesViewModel.Username;
		set
		{
			OnConnectionInfoChanged();
			ConnectionPropertiesViewModel.Username = value;
		}
	}

	public string? Path
	{
		get => ConnectionPropertiesViewModel.Path;
		set
		{
			OnConnectionInfoChanged();
			ConnectionPropertiesViewModel.Path = value;
		}
	}

	public bool IsCloseButtonVisible
	{
		get => ConnectionPropertiesViewModel.IsCloseButtonVisible;
		set => ConnectionPropertiesViewModel.IsCloseButtonVisible = value;
	}

	public bool IsForUploadingFiles
	{
		get => ConnectionPropertiesViewModel.IsForUploadingFiles;
		set => ConnectionPropertiesViewModel.IsForUploadingFiles = value;
	}

	public SftpConnectionProperties? ConnectionProperties
	{
		get => ConnectionPropertiesViewModel.ConnectionProperties;
		set => ConnectionPropertiesViewModel.ConnectionProperties = value;
	}

	#endregion
	
	#endregion

	private void CheckConnectionTimer_Tick(object? sender, EventArgs e)
	{
		// Stopped so the check runs once per burst of edits; the next edit starts it again.
		_connectionTimer.Stop();
		_connectionTimer.IsEnabled = false;

		// Incomplete properties produce no check and leave ConnectionStatus null, as the edit set
		// it.
		if (SftpConnectionProperties.IsValid(ConnectionProperties))
		{
			CheckConnection();
		}
	}

	private void OnConnectionInfoChanged()
	{
		ConnectionStatus = null;
		_connectionTimer.Stop();
		_connectionTimer.Start();
	}

	private void CheckConnection()
	{
		// While the status is hidden, no connection is attempted.
		if (!_isConnectionStatusVisible)
		{
			return;
		}

		var layerFactory = LayerFactory;
		try
		{
			// A fresh layer is created for each check; the handlers below close and dispose it
			// after the first outcome.
			var layer = layerFactory.LayerForConnectionProperties(ConnectionProperties!);
			if (layer != null)
			{
				layer.HostName = Hostname!;
				layer.UserName = Username!;
				layer.Password = Password;
				layer.Port = Port;
				layer.ConnectionOpened += Layer_ConnectionOpened;
				layer.FatalError += Layer_FatalError;

				layer.OpenConnection();
			}
		}
		catch
		{
			ConnectionStatus = false;
		}
	}

	private void Layer_FatalError(object? sender, FatalErrorEventArgs e)
	{
		var layer = (ILayer)sender!;
		ConnectionStatus = false;
		layer?.CloseConnection();
		layer?.Dispose();
	}

	private void Layer_ConnectionOpened(object? sender, EventArgs e)
	{
		var layer = (ILayer)sender!;
		ConnectionStatus = true;
		layer?.CloseConnection();
		layer?.Dispose();
	}

	public bool IsCloudSelected => ConnectionPropertiesViewModel.IsCloudSelected;
	public string? CloudPathId
	{
		get => ConnectionPropertiesViewModel.CloudPathId;
		set => ConnectionPropertiesViewModel.CloudPathId = value;
	}

	private RemoteConnectionPropertiesViewModel ConnectionPropertiesViewModel { get; }

	private ILayerFactory LayerFactory { get; }


	/// <summary>
	/// Null means unknown or pending, true a successful open, and false a failed one.
	/// </summary>
	public bool? ConnectionStatus
	{
		get => _connectionStatus;
		set => SetProperty(ref _connectionStatus, value);
	}

	public bool IsConnectionStatusVisible
	{
		get => _isConnectionStatusVisible;
		set => SetProperty(ref _isConnectionStatusVisible, value);
	}
}

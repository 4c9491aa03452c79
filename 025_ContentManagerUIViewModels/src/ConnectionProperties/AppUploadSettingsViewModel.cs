/*
 * Loads and saves where app uploads are stored for a database settings object, and feeds the
 * matching connection properties into a shared inherited-connection view model. Read decides which
 * storage locations and protocols to offer. A cloud database with no protocols is pinned to cloud
 * storage, and in that case the connection view model is left untouched. Write maps the selection
 * back, and copies the connection properties only when the Other location is chosen.
 */
namespace ContentManager.UI.ViewModels.ConnectionProperties;

public class AppUploadSettingsViewModel : MvvmViewModelBase
{
	private readonly InheritedConnectionPropertiesViewModel _connectionPropertiesViewModel;
	private AppUploadLocation _selectedAppStorageLocation;

	/// <summary>
	/// Starts true and is only cleared by Read, when a cloud database offers no protocols.
	/// </summary>
	public bool NonCloudLocationsAvailable { get; private set; } = true;

	public AppUploadSettingsViewModel(InheritedConnectionPropertiesViewModel connectionPropertiesViewModel)
	{
		_connectionPropertiesViewModel = connectionPropertiesViewModel;
	}

	public void Read(DatabaseSettings settings, bool showAllStorageOptions)
	{
		Protocol[] availableProtocols;
		// Non-cloud databases always get both FTP and HTTP, and ZalvatroCloudAvailable stays false.
		if (settings.IsZalvatroCloudDatabase)
		{
			ZalvatroCloudAvailable = true;
			availableProtocols = DetermineProtocols(settings, showAllStorageOptions);

			// An empty protocol list leaves cloud storage as the only choice, so the selection is
			// forced and the protocol setup below is skipped.
			if (availableProtocols.Length == 0)
			{
				NonCloudLocationsAvailable = false;
				SelectedAppStorageLocation = AppUploadLocation.ZALVATROCloud;
			}
		}
		else
		{
			availableProtocols = [Protocol.FTP, Protocol.HTTP];
		}

		if (NonCloudLocationsAvailable)
		{
			SelectedAppStorageLocation = ToAppUploadLocation(settings.AppStorageLocation);
			_connectionPropertiesViewModel.ConnectionProperties = settings.AppUploadConnectionProperties;

			_connectionPropertiesViewModel.SetAvailableProtocols(availableProtocols);
		}
	}

	public void Write(DatabaseSettings settings)
	{
		settings.AppStorageLocation = ToAppStorageLocation(SelectedAppStorageLocation);
		// For the other locations, the stored connection properties are left as they were.
		if (SelectedAppStorageLocation == AppUploadLocation.Other)
		{
			settings.AppUploadConnectionProperties = _connectionPropertiesViewModel.ConnectionProperties;
		}
	}

	public bool ZalvatroCloudAvailable { get; private set; }

	public AppUploadLocation SelectedAppStorageLocation
	{
		get => _selectedAppStorageLocation;
		set => SetProperty(ref _selectedAppStorageLocation, value);
	}

	public InheritedConnectionPropertiesViewModel ConnectionProperties => _connectionPropertiesViewModel;

	private static Protocol[] DetermineProtocols(DatabaseSettings settings, bool showAllStorageOptions)
	{
		var protocols = new List<Protocol>();

		// Example: showAllStorageOptions is false and the stored location is UploadLocation, so
		// the array is empty and Read forces cloud storage.
		if (showAllStorageOptions || settings.AppStorageLocation == AppStorageLocation.Other)
		{
			protocols.AddRange([Protocol.FTP, Protocol.HTTP]);
		}

		return protocols.ToArray();
	}

	/// <summary>
	/// Unlisted enum values fall back to Other in both directions.
	/// </summary>
	private static AppUploadLocation ToAppUploadLocation(AppStorageLocation appStorageLocation) => appStorageLocation switch
	{
		AppStorageLocation.Other => AppUploadLocation.Other,
		AppStorageLocation.UploadLocation => AppUploadLocation.UploadLocation,
		AppStorageLocation.ZALVATROCloud => AppUploadLocation.ZALVATROCloud,
		_ => AppUploadLocation.Other
	};

	private static AppStorageLocation ToAppStorageLocation(AppUploadLocation appUploadLocation) => appUploadLocation switch
	{
		AppUploadLocation.Other => AppStorageLocation.Other,
		AppUploadLocation.UploadLocation => AppStorageLocation.UploadLocation,
		AppUploadLocation.ZALVATROCloud => AppStorageLocation.ZALVATROCloud,
		_ => AppStorageLocation.Other
	};
}

/*
 * Loads a CSV file, offers one mapping entry per header column, and writes each row as a player
 * machine into a SQL, hosted or XML database, under a location path read from the row. Setting
 * CsvPath parses the file into _csvRows and rebuilds _propertyMappings. The view supplies file
 * paths, connection strings, credentials and confirmations by handling the events raised here.
 * ApplyChanges checks the mappings, the company count and admin rights, then runs ApplyChangesImpl
 * on a pool thread, which resolves or creates locations, builds machines and saves once at the
 * end. ReadXml and WriteXml persist the CSV path and the mappings.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

using CommunityToolkit.Mvvm.Input;

using ContentManager.UI;

using ZalvaTro.Download.Parsers;
using ZalvaTro.UtilWpf.ViewModels;

using Util;

using static Logging;

namespace ContentManager.Loader
{
	public class MainWindowViewModel : MvvmViewModelBase, System.Xml.Serialization.IXmlSerializable
	{
		private string _csvPath;

		/// <summary>
		/// A changed path clears and rebuilds the mappings and rows at once. The apply command is
		/// re-queried because CanApplyChanges depends on whether any mappings exist.
		/// </summary>
		public string CsvPath
		{
			get
			{
				return _csvPath;
			}
			set
			{
				if(_csvPath != value)
				{
					_csvPath = value;
					OnPropertyChanged(nameof(CsvPath));
					LoadHeaderColumns();
					ApplyChangesCommand.NotifyCanExecuteChanged();
				}
			}
		}

		private string _databasePath;

		/// <summary>
		/// Holds the folder path in XML mode, or the ConnectionInfo display text in SQL and hosted
		/// modes. Applying stays disabled while it is blank.
		/// </summary>
		public string DatabasePath
		{
			get
			{
				return _databasePath;
			}
			set
			{
				if(_databasePath != value)
				{
					_databasePath = value;
					OnPropertyChanged(nameof(DatabasePath));
					ApplyChangesCommand.NotifyCanExecuteChanged();
				}
			}
		}

		private string _statusText;

		public string StatusText
		{
			get
			{
				return _statusText;
			}
			set
			{
				if(_statusText != value)
				{
					_statusText = value;
					OnPropertyChanged(nameof(StatusText));
				}
			}
		}

		/// <summary>
		/// Read through IsNotBusy. Only ApplyChanges toggles it, and it re-queries the apply
		/// command after each change.
		/// </summary>
		private bool _isBusy;
		/// <summary>
		/// The database command checks the three mode flags in the order SQL, XML, hosted, so SQL
		/// wins when more than one is true. ApplyChangesImpl reads SQL or hosted mode as "take the
		/// first company of the connection".
		/// </summary>
		public bool UseSqlDatabase
		{
			get
			{
				return _useSqlDatabase;
			}
			set
			{
				if(_useSqlDatabase != value)
				{
					_useSqlDatabase = value;
					OnPropertyChanged(nameof(UseSqlDatabase));
				}
			}
		}
		private bool _useHostedDatabase;

		public bool UseHostedDatabase
		{
			get
			{
				return _useHostedDatabase;
			}
			set
			{
				if(_useHostedDatabase != value)
				{
					_useHostedDatabase = value;
					OnPropertyChanged(nameof(UseHostedDatabase));
				}
			}
		}
		private bool _useXmlDatabase;

		public bool UseXmlDatabase
		{
			get
			{
				return _useXmlDatabase;
			}
			set
			{
				if(_useXmlDatabase != value)
				{
					_useXmlDatabase = value;
					OnPropertyChanged(nameof(UseXmlDatabase));
				}
			}
		}

		/// <summary>
		/// When true (the default, see the field initialiser), rows are added to the opened
		/// database. When false, a new company is built from the first row, and XML mode first asks
		/// for confirmation.
		/// </summary>
		public bool UpdateExistingDatabase
		{
			get
			{
				return _updateExistingDatabase;
			}
			set
			{
				if(_updateExistingDatabase != value)
				{
					_updateExistingDatabase = value;
					OnPropertyChanged(nameof(UpdateExistingDatabase));
				}
			}
		}

		/// <summary>
		/// Parsed CSV rows, looked up by header name. Null when no file is set or loading failed.
		/// </summary>
		List<ContentManager.DataModel.Event> _csvRows;

		public ObservableCollection<PropertyMappingViewModel> PropertyMappings
		{
			get
			{
				return _propertyMappings;
			}
		}

		public bool IsNotBusy
		{
			get
			{
				return !_isBusy;
			}
		}

		private IAsyncRelayCommand _applyChangesCommand;
		/// <summary>
		/// Created lazily. CanApplyChanges runs on each NotifyCanExecuteChanged, which comes from
		/// the path setters, the busy toggles and ReadXml.
		/// </summary>
		public IAsyncRelayCommand ApplyChangesCommand
		{
			get
			{
				if(_applyChangesCommand == null)
				{
					_applyChangesCommand = new AsyncRelayCommand(ApplyChanges, CanApplyChanges);
				}
				return _applyChangesCommand;
			}
		}

		private IRelayCommand _selectFileCommand;
		public ICommand SelectFileCommand
		{
			get
			{
				if(_selectFileCommand == null)
				{
					_selectFileCommand = new RelayCommand(OnShowFileBrowseDialogRequested);
				}
				return _selectFileCommand;
			}
		}

		private IRelayCommand _selectDatabaseCommand;
		public ICommand SelectDatabaseCommand
		{
			get
			{
				if(_selectDatabaseCommand == null)
				{
					_selectDatabaseCommand = new RelayCommand(OnShowDatabaseBrowseDialogRequested);
				}
				return _selectDatabaseCommand;
			}
		}

#pragma warning disable MA0010
		public event EventHandler<ShowBrowseDialogEventArgs> ShowFileBrowseDialogRequested;
		/// <summary>
		/// The false flag asks for a file rather than a folder. CsvPath takes whatever Path the
		/// handler leaves, so a blank path that differs from the current one clears the mappings
		/// and rows.
		/// </summary>
		private void OnShowFileBrowseDialogRequested()
		{
			var h = ShowFileBrowseDialogRequested;
			if(h != null)
			{
				var e = new ShowBrowseDialogEventArgs(false);
				h(this, e);
				CsvPath = e.Path;
			}
		}

		public event EventHandler<ShowBrowseDialogEventArgs> ShowFolderBrowseDialogRequested;
		public event EventHandler<ShowSqlDialogEventArgs> ShowSqlDialogRequested;
		public event EventHandler<ShowSqlDialogEventArgs> ShowHostedDialogRequested;

		/// <summary>
		/// Built from whichever database dialog last returned a non-blank result. ApplyChanges
		/// hands it to the DataProvider and to ApplyChangesImpl.
		/// </summary>
		private ZALVATRO.CmCpWebShared.ConnectionInfo _connInfo;
		/// <summary>
		/// Only a non-blank dialog result replaces _connInfo and DatabasePath, so a cancelled
		/// dialog keeps the previous selection.
		/// </summary>
		private void OnShowDatabaseBrowseDialogRequested()
		{
			if(_useSqlDatabase)
			{
				var h = ShowSqlDialogRequested;
				if(h != null)
				{
					var e = new ShowSqlDialogEventArgs();
					h(this, e);
					if(!string.IsNullOrWhiteSpace(e.ConnectionString))
					{
						_connInfo = new ZALVATRO.CmCpWebShared.ConnectionInfo(e.ConnectionString);
						DatabasePath = _connInfo.ToString();
					}
				}
			}

			else if (_useXmlDatabase)
			{
				var h = ShowFolderBrowseDialogRequested;
				if (h != null)
				{
					var e = new ShowBrowseDialogEventArgs(true);
					h(this, e);
					if(!string.IsNullOrWhiteSpace(e.Path))
					{
						DatabasePath = e.Path;
						_connInfo = new ZALVATRO.CmCpWebShared.ConnectionInfo(DatabasePath);
					}
				}
			}

			else if (_useHostedDatabase)
			{
				var h = ShowHostedDialogRequested;
				if (h != null)
				{
					var e = new ShowSqlDialogEventArgs();
					h(this, e);
					if (!string.IsNullOrWhiteSpace(e.ConnectionString))
					{
						_connInfo = new ZALVATRO.CmCpWebShared.ConnectionInfo(e.ConnectionString);
						DatabasePath = _connInfo.ToString();
					}
				}
			}
		}

		public event EventHandler<ShowCredentialsDialogEventArgs> ShowCredentialsDialogRequested;

		public event EventHandler<ShowMessageBoxDialogEventArgs> ShowMessageBoxDialogRequested;
		/// <summary>
		/// Returns false when no handler is subscribed, so ApplyChanges treats an unanswered
		/// confirmation as a refusal.
		/// </summary>
		private bool OnShowMessageBoxDialogRequested(string message, string caption)
		{
			var result = false;
			var h = ShowMessageBoxDialogRequested;
			if (h != null)
			{
				var e = new ShowMessageBoxDialogEventArgs(message,caption);
				h(this, e);
				result = e.Result;
			}
			return result;
		}

		private IRelayCommand<PropertyMappingViewModel> _valueMappingCommand;
		public ICommand ValueMappingCommand
		{
			get
			{
				if (_valueMappingCommand == null)
				{
					_valueMappingCommand = new RelayCommand<PropertyMappingViewModel>(OnShowValueMappingDialogRequested, CanShowValueMappingDialog);
				}
				return _valueMappingCommand;
			}
		}

		/// <summary>
		/// Value mapping applies only to enum properties, because ParseEnumAndSetValue is its only
		/// consumer.
		/// </summary>
		private bool CanShowValueMappingDialog(PropertyMappingViewModel mappingViewModel)
		{
			if (mappingViewModel == null)
			{
				return false;
			}
			return mappingViewModel.IsEnumProperty;
		}

		public event EventHandler<PropertyMappingEventArgs> ShowValueMappingDialogRequested;

		private void OnShowValueMappingDialogRequested(PropertyMappingViewModel mappingViewModel)
		{
			var h = ShowValueMappingDialogRequested;
			if (h != null)
			{
				var e = new PropertyMappingEventArgs(mappingViewModel);
				h(this, e);
			}
		}

		bool _updateExistingDatabase = true;
		bool _useSqlDatabase = true;
		private async Task ApplyChanges()
		{
			// Every row needs both values to create a player, so nothing starts until both
			// properties are mapped.
			if (!_propertyMappings.Any(x => x.SelectedProperty == PlayerMappedProperty.Name) || 
				!_propertyMappings.Any(x => x.SelectedProperty == PlayerMappedProperty.ParentLocation))
			{
				StatusText = "Need to map Name and ParentLocation in order to save.";
				return;
			}

			ContentManager.Services.DataProvider dataProvider = null;
			try
			{
				// Busy is set before the provider is built, so the command stays disabled through
				// the dialogs as well as the save. Each early return below still passes through
				// finally.
				_isBusy = true;
				ApplyChangesCommand.NotifyCanExecuteChanged();

				dataProvider = new ContentManager.Services.DataProvider(_connInfo, null, _httpClientFactory);
				// Only the first company is ever opened, here and in ApplyChangesImpl, so a
				// connection with several companies is refused.
				if (_updateExistingDatabase && dataProvider.ConnectionCompanies(_connInfo).Count > 1)
				{
					StatusText = "Adding to existing databases is not supported for multi-company databases.";
					return;
				}

				if (_updateExistingDatabase)
				{
					ContentManager.DataModel.CompanyInfo ci = dataProvider.ConnectionCompanies(_connInfo).First();
					ContentManager.DataModel.IDataLookupHelper helper = dataProvider.OpenInfo(_connInfo, ci);
					if (helper.IsSecured)
					{
						// The current Windows principal is checked first. The credentials dialog
						// appears only when that user is unknown or is not an administrator.
						ContentManager.DataModel.User u = UI.Authentication.CurrentUserAsContentManagerUser(System.Security.Claims.ClaimsPrincipal.Current, helper.Users, helper.Groups);
						if (u is null || !u.IsAdministrator)
						{
							var h = ShowCredentialsDialogRequested;
							if (h != null)
							{
								var crEventArgs = new ShowCredentialsDialogEventArgs();
								h(this, crEventArgs);

								// Both values null is taken to mean the dialog was cancelled.
								if(crEventArgs.Username is null && crEventArgs.Password is null)
								{
									StatusText = "You must login as an administrator to add to an existing database.";
									return;
								}

								string message;
								var user = ZALVATRO.CmCpWebShared.Security.AuthenticatedUser(crEventArgs.Username, crEventArgs.Password, helper.Users, helper.Groups, out message);
								if(user == null)
								{
									StatusText = $"Authentication failed. {message}";
									return;
								}
								if(!user.IsAdministrator)
								{
									StatusText = $"You must be an administrator to add to an existing database.";
									return;
								}
							}
						}
					}
				}
				else
				{
					if(_useXmlDatabase)
					{
						// Only a new XML target is confirmed. Declining returns before any data is
						// touched.
						if (!OnShowMessageBoxDialogRequested("The XML database will have its current Company structure be replaced with the \"ParentLocation\" + \"Player\" structure from the CSV, previous data will be lost. This cannot be undone", "Warning"))
						{
							return;
						}
					}
				}

				// ApplyChangesImpl runs on a pool thread and sets StatusText from there. Any
				// exception it throws comes back through await into the catch below.
				await Task.Factory.StartNew(() =>
				{
					ApplyChangesImpl(_connInfo,dataProvider);
				});
			}
			catch (Exception ex)
			{
				StatusText = "Unexpected exception when saving database - see log file for details.";
				Logger.Error("Unexpected exception when saving database.", ex);
			}
			finally
			{
				// The provider is closed on every path, including the early returns and failures.
				if (dataProvider != null)
				{
					dataProvider.Close();
				}
				_isBusy = false;
				ApplyChangesCommand.NotifyCanExecuteChanged();
			}
		}

		/// <summary>
		/// In update mode the existing database is opened first; XML mode passes a null company. In
		/// new mode nothing is opened, so ProcessParentLocations creates the company from the first
		/// usable row. Rows with a missing or blank name or location are skipped without a warning.
		/// </summary>
		private void ApplyChangesImpl(ZALVATRO.CmCpWebShared.ConnectionInfo connInfo, ContentManager.Services.IDataProviderHelper dataProvider)
		{
			var warnings = false;

			if (_updateExistingDatabase)
			{
				StatusText = "Opening database...";
				ContentManager.DataModel.CompanyInfo companyInfo = null;
				if (_useSqlDatabase || _useHostedDatabase)
				{
					companyInfo = dataProvider.ConnectionCompanies(_connInfo).First();
				}
				dataProvider.Open(null, connInfo, companyInfo);
			}
			else if( _useXmlDatabase)
			{
				if(!Directory.Exists(DatabasePath))
				{
					Directory.CreateDirectory(DatabasePath);
					// Only XML mode needs the target folder to exist before Save.
					Logger.DebugFormat("'{0}' does not exist. Creating directory...", DatabasePath);
				}
			}

			StatusText = "Generating data from CSV...";
			foreach (var csvRow in _csvRows)
			{
				string name = null;
				var parentCompanyLocations = string.Empty; 
				if (csvRow.TryGetValue(GetCsvColumnName(PlayerMappedProperty.Name), out name) && 
					csvRow.TryGetValue(GetCsvColumnName(PlayerMappedProperty.ParentLocation), out parentCompanyLocations) && 
					!string.IsNullOrWhiteSpace(name) && !string.IsNullOrWhiteSpace(parentCompanyLocations))
				{
					// we (now) have name and location values
					var parentLocation = ProcessParentLocations(parentCompanyLocations, dataProvider, connInfo);
					if (parentLocation != null)
					{
						bool createPlayer = true;
						if (_updateExistingDatabase)
						{
							// Duplicate player names are checked case-insensitively, and only
							// against an existing database.
							if (parentLocation.Machines.Any(x => x.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase)))
							{
								Logger.WarnFormat("Ignoring player with name '{0}' in Location {1} that already exists.", name, parentLocation);
								createPlayer = false;
							}
						}
						if (createPlayer)
						{
							// CreatePlayer ORs its result with the flag passed in, so once a
							// warning has been recorded it stays set.
							warnings |= CreatePlayer(warnings, csvRow, name, parentLocation);
						}
					}
					else
					{
						Logger.WarnFormat("No parent location for {0}.", parentCompanyLocations);
						warnings = true;
					}
				}
			}

			StatusText = "Saving to database...";
			// All rows are written with one Save after the loop.
			dataProvider.Save();

			if (warnings)
			{
				StatusText = "Database saved with warnings - see log file for details.";
			}
			else
			{
				StatusText = "Database saved successfully.";
			}
		}

		/// <summary>
		/// Unmapped columns read as null and leave the machine defaults in place. A value that
		/// fails to parse is logged and left unset, yet the machine is still added. For example,
		/// DisplayId "abc" logs a warning, leaves DisplayIds unset and returns true.
		/// </summary>
		private bool CreatePlayer(bool hasWarnings, ContentManager.DataModel.Event csvRow, string name, ContentManager.DataModel.Location parentLocation)
		{
			// via channel
			var deploymentId = GetCsvRowValue(csvRow, PlayerMappedProperty.DeploymentId);

			// via machine
			var port = GetCsvRowValue(csvRow, PlayerMappedProperty.Port);
			var strDisplayType = GetCsvRowValue(csvRow, PlayerMappedProperty.DisplayType);
			var displayId = GetCsvRowValue(csvRow,PlayerMappedProperty.DisplayId);

			var scaling = GetCsvRowValue(csvRow, PlayerMappedProperty.ContentScalingBehavior);
			var strDeploymentType = GetCsvRowValue(csvRow,PlayerMappedProperty.DeploymentType);
			var deleteUnused = GetCsvRowValue(csvRow, PlayerMappedProperty.DeleteUnusedContent);

			// aggregate all the Variables
			var machineVars = GetVariables(csvRow);

			var machine = new ContentManager.DataModel.Machine
			{
				Name = name,
				DeploymentId = deploymentId,
				DisplayPort = port,
				Variables = machineVars
			};

			// enum
			hasWarnings |= !ParseEnumAndSetValue<ContentManager.DataModel.MachineDisplayType>(strDisplayType, PlayerMappedProperty.DisplayType, s => machine.DisplayType = s);

			// enum
			hasWarnings |= !ParseEnumAndSetValue<ContentManager.DataModel.ScalingBehavior>(scaling, PlayerMappedProperty.ContentScalingBehavior, s => machine.ContentScalingBehavior = s);

			// enum
			hasWarnings |= !ParseEnumAndSetValue<ContentManager.DataModel.MachineDeploymentType>(strDeploymentType, PlayerMappedProperty.DeploymentType, s => machine.DeploymentType = s);

			// uint
			hasWarnings |= !ParseUIntAndSetValue(displayId, PlayerMappedProperty.DisplayId.ToString(), s => machine.DisplayIds = new List<uint> { s });

			// bool
			hasWarnings |= !ParseBoolAndSetValue(deleteUnused, PlayerMappedProperty.DeleteUnusedContent.ToString(), s => machine.DeleteUnusedContent = s);

			// assign to location
			parentLocation.AddPlayer(machine);

			return hasWarnings;
		}

		/// <summary>
		/// Blank input counts as success and leaves the setter uncalled. A value mapping, if any,
		/// first turns the CSV text into an enum name; otherwise the raw text is parsed. This
		/// TryParse overload is case-sensitive and also accepts numeric text.
		/// </summary>
		private bool ParseEnumAndSetValue<T>(string enumValAsString, PlayerMappedProperty mappedProperty, Action<T> setter) where T : struct
		{
			var result = true;
			if(!string.IsNullOrWhiteSpace(enumValAsString))
			{
				var valToParse = enumValAsString;
				var mapping = _propertyMappings.FirstOrDefault(x => x.SelectedProperty == mappedProperty);
				if(mapping != null)
				{
					string enumValAsStringMapped;
					if(mapping.TryGetEnumValueFromValueMapping(enumValAsString,out enumValAsStringMapped))
					{
						valToParse = enumValAsStringMapped;
					}
				}

				T val;
				if(Enum.TryParse<T>(valToParse,out val))
				{
					setter(val);
				}
				else
				{
					Logger.WarnFormat("Unable to parse {0} as {1}.", valToParse,typeof(T).Name);
					result = false;
				}
			}
			return result;
		}

		/// <summary>
		/// Blank input succeeds without calling the setter. Text like "-1" or "4294967296" fails to
		/// parse and is logged.
		/// </summary>
		private bool ParseUIntAndSetValue(string intValAsString , string fieldName, Action<uint> setter)
		{
			var result = true;
			uint val = 0;
			if (!string.IsNullOrWhiteSpace(intValAsString)) 
			{
				if (uint.TryParse(intValAsString, out val))
				{
					setter(val);
				}
				else
				{
					Logger.WarnFormat("Unable to parse {0} value {1}.", fieldName,intValAsString);
					result = false;
				}
			}
			return result;
		}

		/// <summary>
		/// bool.TryParse accepts only "true" or "false" in any case, so values like "1" or "yes"
		/// are logged as failures.
		/// </summary>
		private bool ParseBoolAndSetValue(string boolValAsString, string fieldName, Action<bool> setter)
		{
			var result = true;
			bool val = false;
			if (!string.IsNullOrWhiteSpace(boolValAsString))
			{
				if (bool.TryParse(boolValAsString, out val))
				{
					setter(val);
				}
				else
				{
					Logger.WarnFormat("Unable to parse {0} value {1}.", fieldName, boolValAsString);
					result = false;
				}
			}
			return result;
		}

		private ContentManager.DataModel.Location ProcessParentLocations(string parentLocations, ContentManager.Services.IDataProviderHelper dataProvider, ZALVATRO.CmCpWebShared.ConnectionInfo connInfo)
		{
			// Quotes are removed and the text is split on commas. The first segment names the
			// company and the rest form a nested location path. Segments are not trimmed, so
			// "Main, North" looks for " North".
			parentLocations = parentLocations.Replace("\"","");

			var allLoc = parentLocations.Split(",");
			// With no company open (new mode), the first row to get here creates the company and
			// names it. Later rows with a different first segment are rejected by the exact,
			// case-sensitive check below.
			if (dataProvider.Company == null)
			{
				// also create the new company
				dataProvider.NewCompany(null, connInfo);
				dataProvider.Company.Name = allLoc[0];
			}
			else 
			{
				if(dataProvider.Company.Name != allLoc[0])
				{
					Logger.WarnFormat("Unable to map {0} to the parent company.", allLoc[0]);
					return null;
				}
			}

			ContentManager.DataModel.Location parentLocation = dataProvider.Company;
			// Each segment is matched case-insensitively among the current location's children and
			// created when missing. For example, "Main,North,Store5" walks from company Main to
			// North to Store5 and returns Store5.
			for (int i = 1; i < allLoc.Length; i++)
			{
				string locationName = allLoc[i];
				var foundLoc = parentLocation.Locations.FirstOrDefault(loc => loc.Name.Equals(locationName, StringComparison.InvariantCultureIgnoreCase));
				if (foundLoc == null)
				{	//  make a location
					foundLoc = new ContentManager.DataModel.Location
					{
						Name = locationName
					};
					parentLocation.AddLocation(foundLoc);
				}
				parentLocation = foundLoc;
			}

			// A path with only the company segment never leaves the company, so it returns null
			// and the row is logged as having no parent location.
			return (parentLocation is ContentManager.DataModel.Company)? null : parentLocation;
		}

		/// <summary>
		/// Mappings are read in collection order. A VariableColumn mapping stores its header and
		/// cell as one variable. VariableName and VariableValue mappings pair up until the row has
		/// both cells and a non-blank name; the pair is then added and reset. For example, the
		/// mappings K1 (name) and V1 (value) with cells K1="zone" and V1="east" give zone=east. A
		/// later variable with the same key overwrites an earlier one.
		/// </summary>
		private Dictionary<string, string> GetVariables(ContentManager.DataModel.Event csvRow)
		{
			var machineVars = new Dictionary<string, string>();
			string varName = null;
			string varValue = null;

			// aggregate all the Variables
			foreach (var mapping in _propertyMappings)
			{
				if (mapping.SelectedProperty == PlayerMappedProperty.VariableColumn)
				{
					var columnNameWithVars = mapping.CsvColumnName;
					string xVal;
					if (!string.IsNullOrWhiteSpace(columnNameWithVars) && csvRow.TryGetValue(columnNameWithVars, out xVal))
					{
						// use as col{row} value
						machineVars[columnNameWithVars] = xVal;
					}
				}
				else if (mapping.SelectedProperty == PlayerMappedProperty.VariableName)
				{
					varName = mapping.CsvColumnName;
				}
				else if (mapping.SelectedProperty == PlayerMappedProperty.VariableValue)
				{
					varValue = mapping.CsvColumnName;
				}

				string n;
				string v;
				// If the name cell is blank or a column is missing, both remain set, and the next
				// VariableName or VariableValue mapping overwrites one of them.
				if(varName != null && varValue != null && csvRow.TryGetValue(varName, out n) && csvRow.TryGetValue(varValue, out v) && !string.IsNullOrWhiteSpace(n))
				{
					// we have both, add as n=v
					machineVars[n] = v;

					// going to clear both
					varName = null;
					varValue = null;
				}
			}

			return machineVars;
		}

		/// <summary>
		/// Non-empty mappings mean the last CSV load parsed, because LoadHeaderColumns clears them
		/// first and adds entries only after parsing.
		/// </summary>
		bool CanApplyChanges()
		{
			return IsNotBusy && _propertyMappings.Any() && !string.IsNullOrWhiteSpace(DatabasePath);
		}

		ObservableCollection<PropertyMappingViewModel> _propertyMappings = new ObservableCollection<PropertyMappingViewModel>();

		/// <summary>
		/// One factory instance is passed to every DataProvider that ApplyChanges creates, and is
		/// exposed through ClientFactory.
		/// </summary>
		readonly ZALVATRO.UtilWebApiClient.IHttpClientFactory _httpClientFactory = new ZALVATRO.UtilWebApiClient.HttpClientFactory();

		public ZALVATRO.UtilWebApiClient.IHttpClientFactory ClientFactory
		{
			get
			{
				return _httpClientFactory;
			}
		}

		/// <summary>
		/// Clearing first keeps mappings from an old file from outliving a path change. Each header
		/// becomes one unmapped entry.
		/// </summary>
		void LoadHeaderColumns()
		{
			_propertyMappings.Clear();
			if(!string.IsNullOrWhiteSpace(CsvPath) && File.Exists(CsvPath))
			{
				try
				{
					using (var fs = new FileStream(CsvPath, FileMode.Open, FileAccess.Read))
					{
						var csvParser = new CsvDataParser(new ContentManager.DataModel.CsvDataFormat());
						var headers = new List<string>();
						csvParser.ParsedDataAndHeadersFromStream(fs,out _csvRows, out headers);
						
						foreach (var header in headers)
						{
							var pmvm = new PropertyMappingViewModel(header);
							_propertyMappings.Add(pmvm);
						}
					}
				}
				catch (Exception ex)
				{
					// A failed parse leaves no rows, and the mappings stay empty because they are
					// added only after parsing succeeds.
					_csvRows = null;
					StatusText = "Unexpected exception when loading data - see log file for details.";
					Logger.Error("Unexpected exception when loading CSV file.", ex);
				}
			}
			else
			{
				_csvRows = null;
			}
		}

		/// <summary>
		/// When several mappings select the same property, the first one in the collection wins.
		/// Returns null when none does.
		/// </summary>
		private string GetCsvColumnName(PlayerMappedProperty mappedProperty)
		{
			string result = null;
			PropertyMappingViewModel pmvm = _propertyMappings.FirstOrDefault(x => x.SelectedProperty == mappedProperty);
			if (pmvm != null)
			{
				result = pmvm.CsvColumnName;
			}
			return result;
		}

		/// <summary>
		/// Returns null when the property is unmapped, its column name is blank, or the row lacks
		/// that column.
		/// </summary>
		private string GetCsvRowValue(ContentManager.DataModel.Event csvRow, PlayerMappedProperty mappedProperty)
		{
			string result = null;
			var name = GetCsvColumnName(mappedProperty);
			if (!string.IsNullOrWhiteSpace(name))
			{
				csvRow.TryGetValue(name, out result);
			}
			return result;
		}

		public System.Xml.Schema.XmlSchema GetSchema()
		{
			return null;
		}

		/// <summary>
		/// Expects the layout that WriteXml produces. Setting CsvPath loads the headers first, so a
		/// saved mapping only replaces the entry for a column with the same name; saved mappings
		/// for columns absent from the current file are dropped.
		/// </summary>
		public void ReadXml(System.Xml.XmlReader reader)
		{
			reader.Read();
			reader.ReadStartElement("ApplicationData");			
			CsvPath = reader.ReadElementString(nameof(CsvPath));

			reader.ReadStartElement("PropertyMappings");
			//	get the list of mappings from the XML file
			while (reader.NodeType != System.Xml.XmlNodeType.EndElement)
			{
				reader.ReadStartElement("PropertyMapping");
				var pm = new PropertyMappingViewModel();
				pm.ReadXml(reader);

				// ensure that we don't add a new mapping for an existing column
				var existingMapping = _propertyMappings.FirstOrDefault(p => p.CsvColumnName == pm.CsvColumnName);
				if (existingMapping != null)
				{
					// Remove and then Add moves the entry to the end of the collection. This
					// changes which mapping GetCsvColumnName finds first and how GetVariables
					// pairs names with values.
					_propertyMappings.Remove(existingMapping);
					_propertyMappings.Add(pm);
				}
				reader.ReadEndElement();
				reader.MoveToContent();
			}

			// Re-raised because the mappings changed after the CsvPath setter ran. The loop stops
			// at the PropertyMappings end element without consuming it.
			OnPropertyChanged(nameof(CsvPath));
			ApplyChangesCommand.NotifyCanExecuteChanged();
		}

		/// <summary>
		/// Only the CSV path and the mappings are written. Each mapping writes its own content
		/// inside a PropertyMapping element, and the database path and mode flags are not saved.
		/// </summary>
		public void WriteXml(System.Xml.XmlWriter writer)
		{
			writer.WriteStartDocument();
			writer.WriteStartElement("ApplicationData");					

			writer.WriteElementString(nameof(CsvPath), CsvPath);

			writer.WriteStartElement(nameof(PropertyMappings));
			foreach (var mapping in _propertyMappings)
			{
				writer.WriteStartElement("PropertyMapping");
				mapping.WriteXml(writer);
				writer.WriteEndElement();
			}
			writer.WriteEndElement();

			writer.WriteEndDocument();
		}
		#pragma warning restore MA0010
	}
}

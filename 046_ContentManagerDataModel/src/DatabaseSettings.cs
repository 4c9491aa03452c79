using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Serialization;
using ContentManager.Util;

namespace ContentManager.DataModel
{
	/// <summary>
	/// Settings for a database.
	/// </summary>
	public class DatabaseSettings : ExternallyReferencedLevel
	{
        /// <summary>
        /// Hidden from XML so the database name is not written with these settings; NameSpecified
        /// below also always reports false.
        /// </summary>
        [XmlIgnore]
        public override string Name
        {
            get { return base.Name; }
            set { base.Name = value; }
        }

	    /// <summary>
	    /// Gets/sets whether integration with Content Store is activated for this database
	    /// </summary>
	    public virtual bool ContentStoreIntegrationEnabled
	    {
            get { return _contentStoreIntegrationEnabled; }
	        
            set
	        {
                // The guard skips the side effects when the value is unchanged, so an existing
                // connection object is not replaced or dropped on a redundant set.
                if (_contentStoreIntegrationEnabled != value)
                {
                    ProcessChange(ref _contentStoreIntegrationEnabled, value, "Content Store integration enabled");
                    // Turning integration on seeds a clone of the HTTP defaults only when none
                    // exist yet, so a configured connection survives off/on toggles within one
                    // call; turning it off discards the connection.
                    if (value && _contentStoreConnectionProperties == null)
                        _contentStoreConnectionProperties = (SftpConnectionProperties)_defaultHttpConnectionProperties.Clone();
                    else if (value == false)
                        _contentStoreConnectionProperties = null;
                }
	        }
	    }

        /// <summary>
        /// Gets or sets default settings for this database
        /// </summary>
        public virtual DatabaseDefaultContentSettings DefaultSettings
        {
            get { return _defaultSettings; }
            set
            {
                // Null is replaced by a fresh empty settings object, so DefaultSettings and
                // DefaultContentItems never see a null.
                var defaultSettings = value ?? new DatabaseDefaultContentSettings();                
                ProcessChange(ref _defaultSettings, defaultSettings, "Content Default Settings", BaseLevel.Changed);
            }
        }

        /// <summary>
        /// Gets one or more default content items that have been defined for this database.
        /// </summary>
        public virtual IEnumerable<Content> DefaultContentItems
        {
            get { return _defaultSettings.DefaultContentItems; }
        }

        /// <summary>
        /// Sets a (new) default content item that is to be used when creating a new instance of
        /// a specified type
        /// </summary>
        /// <param name="type">The data type for which the item is to be set as default</param>
        /// <param name="content">The default content item</param>
        public virtual void SetDefault(Type type, Content content)
        {
            // Only marks the level changed when the inner settings report an actual change, so
            // setting the same default twice does not dirty the database.
            if (_defaultSettings.SetDefault(type, content))
                MarkChanged("Content Defaults");
        }

        /// <summary>
        /// Gets a default content item that was defined for a specified type, or null if no
        /// default item has been defined for that type.
        /// </summary>
        /// <param name="type">The data type for which default content was to be returned (can be <c>null</c>)</param>
        /// <returns>The default content item, or <c>null</c> if not exists</returns>
        public virtual Content GetDefault(Type type)
        {
            return _defaultSettings.GetDefault(type);
        }

	    /// <summary>
	    /// Gets/sets whether diagostic audit logging is activated for this database
	    /// </summary>
	    public virtual bool DiagnosticAuditLogging
	    {
	        get { return _diagnosticAuditLogging; }
	        set { ProcessChange(ref _diagnosticAuditLogging, value, "Diagnostic audit logging"); }
	    }

        /// <summary>
        /// Gets/sets whether Content Store workflow is activated for this database
        /// </summary>
        [ExternalProperty("property_isWorkflowEnabled")]
        public virtual bool WorkflowEnabled
        {
            get { return _workflowEnabled; }
            set 
            { 
                // Unlike ContentStoreIntegrationEnabled there is no equality guard, so setting
                // false again still clears the workflow settings.
                ProcessChange(ref _workflowEnabled, value, "Workflow enabled");
                if (value && _workflowSettingsConfig == null)
                    _workflowSettingsConfig = (WorkflowSettings)_defaultWorkflowSettings.Clone();
                else if (value == false)
                    _workflowSettingsConfig = null;
            }
        }

        /// <summary>
        /// Gets or sets workflow settings associated with this database
        /// </summary>
        [ExternalProperty("property_workflowSettings")]
        public virtual WorkflowSettings WorkflowSettingsConfig
        {
            // Never returns null: with workflow off it hands out a fresh clone of the defaults, so
            // callers may modify the result without touching the shared default instance.
            get { return _workflowSettingsConfig ?? (WorkflowSettings)_defaultWorkflowSettings.Clone(); }
            set
            {
                // Settings equal to the defaults are stored as null, so only non-default workflow
                // settings are kept; the getter then rebuilds the defaults.
                var settings = _defaultWorkflowSettings.Equals(value) ? null : value;
                ProcessChange(ref _workflowSettingsConfig, settings, "Workflow settings", BaseLevel.Changed);
            }
        }

	    /// <summary>
	    /// Gets and sets the HTTP connection properties specific to the Content Store interface.
	    /// </summary>
	    public virtual SftpConnectionProperties ContentStoreConnectionProperties
	    {
	        get { return _contentStoreConnectionProperties; }
	        set
	        {
                // Invalid connection properties are stored as null rather than rejected.
                var storeProps = SftpConnectionProperties.IsValid(value) ? value : null;
                ProcessChange(ref _contentStoreConnectionProperties, storeProps, "Content Store connection properties");
	        }
	    }

        /// <summary>
        /// Gets and sets the HTTP connection properties specific to the Reporting interface.
        /// </summary>
        public virtual SftpConnectionProperties ReportingConnectionProperties
        {
            get { return _reportingConnectionProperties; }
            set
            {
                var reportProps = SftpConnectionProperties.IsValid(value) ? value : null;
                ProcessChange(ref _reportingConnectionProperties, reportProps, "Reporting connection properties");
            }
        }

        /// <summary>
        /// Gets and sets the serializable connection properties for the config upload location.
        /// </summary>
        [XmlElement("UploadConnectionProperties")]
        public virtual SftpConnectionProperties SerializableUploadConnProps
        {
            get { return _uploadConnectionProperties; }
            set
            {
                // The XML path bypasses ProcessChange and IsValid and silently drops ZalvatroDrive
                // and Sftp connections read from a file; null passes the check and clears the
                // field.
                if (value?.Protocol != Protocol.ZalvatroDrive && value?.Protocol != Protocol.Sftp)
                    _uploadConnectionProperties = value;
            }
        }

        /// <summary>
        /// Gets and sets the (non-serialized) property for connection properties for the config upload 
        /// location.
        /// </summary>
        [ExternalProperty("property_uploadConnectionProperties")]
        [XmlIgnore]
        public virtual SftpConnectionProperties UploadConnectionProperties
        {
            get { return _uploadConnectionProperties; }
            set 
            { 
                // ZalvatroDrive and Sftp connections are ignored without error and the current
                // value is kept; null goes on to clear the field.
                if (value != null && (value?.Protocol == Protocol.ZalvatroDrive || value.Protocol == Protocol.Sftp))
                    return;

                var uploadProps = SftpConnectionProperties.IsValid(value) ? value : null;
                ProcessChange(ref _uploadConnectionProperties, uploadProps, "Upload connection properties");                
            }
        }

        /// <summary>
        /// Gets or sets whether to automatically upload an item that is getting imported into an
        /// app package
        /// </summary>
        [ExternalProperty("property_automaticallyUploadImportedItems")]
        public virtual bool AutomaticallyUploadImportedItem
        {
            get { return _automaticallyUploadImportedItems; }
            set { ProcessChange(ref _automaticallyUploadImportedItems, value, "Automatically upload imported items", BaseLevel.Changed); }
        }

        /// <summary>
        /// App storage location for the database
        /// </summary>
        [ExternalProperty("property_appStorageLocation")]
        public virtual AppStorageLocation AppStorageLocation
        {
            get { return _appStorageLocation; }
            // Unknown is ignored, so the stored location never becomes Unknown through this
            // setter.
            set { if (value != AppStorageLocation.Unknown) ProcessChange(ref _appStorageLocation, value, "App storage location", BaseLevel.Changed); }
        }

        /// <summary>
        /// Connection properties for Content Store App Configuration folder
        /// </summary>
        [XmlElement("AppUploadConnectionProperties")]
        public virtual SftpConnectionProperties SerializableAppUploadConnProps
        {
            get { return _appUploadConnectionProperties; }
            set
            {
                // Mirrors AppUploadConnectionProperties: Sftp values from XML are dropped and no
                // change is recorded.
                if (value?.Protocol != Protocol.Sftp)
                    _appUploadConnectionProperties = value;
            }
        }

        /// <summary>
        /// Connection properties for Content Store App Configuration folder
        /// </summary>
        [ExternalProperty("property_appUploadConnectionProperties")]
        [XmlIgnore]
        public virtual SftpConnectionProperties AppUploadConnectionProperties
        {
            get { return _appUploadConnectionProperties; }
            set
            {
                // Sftp connections are refused silently and the old value stays.
                if (value != null && value.Protocol == Protocol.Sftp)
                    return;

                var uploadProps = SftpConnectionProperties.IsValid(value) ? value : null;
                ProcessChange(ref _appUploadConnectionProperties, uploadProps, "App upload connection");
            }
        }

        /// <summary>
        /// Gets and sets the URL of the WebPlayer used for this database.
        /// </summary>
        [ExternalProperty("property_webPlayerUrl")]
        public virtual string WebPlayerUrl
        {
            get { return _webPlayerUrl; }
            set
            {
                // Blank or whitespace-only URLs are stored as null, and
                // DbSerializableSimpleProperties then omits the key.
                var webPlayerUrl = string.IsNullOrWhiteSpace(value) ? null : value;
                ProcessChange(ref _webPlayerUrl, webPlayerUrl, "Web Player URL", BaseLevel.Changed);
            }
        }

	    /// <summary>
	    /// Gets/sets the static variables.
	    /// </summary>
	    [XmlIgnore]
        [ExternalProperty("property_variables")]
	    public virtual IDictionary<string, string> Variables
	    {
	        get { return _variables; }
            set { ProcessDictionaryChange(_variables, value, "Variables"); }
	    }

	    /// <summary>
	    /// Gets/sets whether hash values are to be computed or not.
	    /// </summary>
	    public virtual bool ComputeSparseHashValues
	    {
	        get { return _computeSparseHashValues; }
	        set { this.ProcessChange(ref _computeSparseHashValues, value, "Compute sparse hash values"); }
	    }

        /// <summary>
        /// Gets/sets the maximum bytes to hash.
        /// </summary>
        public virtual long MaxBytesToHash
        {
            get { return _maxBytesToHash; }
            set
            {
                // Values below the default are raised to it, so the stored limit is never below
                // 20000; for example 500 becomes 20000.
                var maxBytesToHash = value < DefaultMaxBytesToHash ? DefaultMaxBytesToHash : value;
                ProcessChange(ref _maxBytesToHash, maxBytesToHash, "Maximum bytes to hash");
            }
        }

        /// <summary>
        /// Gets/sets the file extensions for files that need full hash computation
        /// </summary>
        public virtual string FullHashComputationExtensions
        {
            get { return _fullHashComputationExtensions; }
            set
            {
                var extensions = value ?? string.Empty;
                ProcessChange(ref _fullHashComputationExtensions, extensions, "File Extensions for full hash computation");
            }
        }

		/// <summary>
		/// Gets/sets the static variables in a database-friendlier format, as is used when persisting the data, and internally between operator and MacroPlayer.
		/// </summary>
        [XmlIgnore]
		public virtual string DbSerializableVariables
		{
            get { return JsonDictionarySerializer.Serialize(_variables); }
		    // Reads JSON into the existing dictionary without ProcessChange, so no change is
		    // recorded.
		    set { JsonDictionarySerializer.Deserialize(value, _variables); }
		}

        /// <summary>
        /// Gets/sets the simple properties in a database-friendlier format, as is used when persisting the data, and internally between operator and MacroPlayer.
        /// </summary>
        [XmlIgnore]
        public virtual string DbSerializableSimpleProperties
        {
            get
            {
                // Key names here must match the ones read in the setter below; booleans use
                // bool.ToString ("True"/"False"), which bool.TryParse reads back.
                var settings = new Dictionary<string, string>
                {
                    {"AutomaticallyUploadImportedItems", _automaticallyUploadImportedItems.ToString()},
                    {"ContentStoreIntegrationEnabled", _contentStoreIntegrationEnabled.ToString()},
                    {"DiagnosticAuditLogging", _diagnosticAuditLogging.ToString()},
                    {"WorkflowEnabled", _workflowEnabled.ToString()},
                    {"ReportVariables", JsonListSerializer.Serialize(_reportVariables)},
                    {"ComputeSparseHashValues", _computeSparseHashValues.ToString()},
                    {"MaxBytesToHash", _maxBytesToHash.ToString(I18n.InvariantCulture)},
                    {"FileExtensionsForFullHashComputation", _fullHashComputationExtensions},
                    {"AppStorageLocation", _appStorageLocation.ToString()}
                };

                if (!string.IsNullOrWhiteSpace(_webPlayerUrl))
                    settings["WebPlayerUrl"] = _webPlayerUrl;

                return JsonDictionarySerializer.Serialize(settings);
            }

            // Writes the backing fields directly, bypassing ProcessChange and the property side
            // effects, so it neither marks changes nor creates or clears the connection and
            // workflow objects.
            set
            {
                var properties = new Dictionary<string, string>();
                JsonDictionarySerializer.Deserialize(value, properties);

                // A missing or unparsable key resets the flag to false, not to its current value
                // or field default; ComputeSparseHashValues therefore becomes false when its key
                // is absent.
                TryParseBoolValue(properties, "AutomaticallyUploadImportedItems", out _automaticallyUploadImportedItems);
                TryParseBoolValue(properties, "ContentStoreIntegrationEnabled", out _contentStoreIntegrationEnabled);
                TryParseBoolValue(properties, "DiagnosticAuditLogging", out _diagnosticAuditLogging);
                TryParseBoolValue(properties, "WorkflowEnabled", out _workflowEnabled);
                // A missing or unparsable key sets the location to the enum's zero value, not to
                // UploadLocation.
                TryParseEnumValue(properties, "AppStorageLocation", out _appStorageLocation);
                // A missing WebPlayerUrl key sets the URL to null, matching the getter, which
                // leaves out blank URLs.
                properties.TryGetValue("WebPlayerUrl", out _webPlayerUrl);

                string reportVariables;
                if (properties.TryGetValue("ReportVariables", out reportVariables))
                    JsonListSerializer.Deserialize(reportVariables, _reportVariables);

                TryParseBoolValue(properties, "ComputeSparseHashValues", out _computeSparseHashValues);

                long maxBytesToHash;
                string maxBytesToHashText;
                // Only values strictly above the default replace the limit; anything else leaves
                // the current value untouched, unlike the property setter which clamps.
                if (properties.TryGetValue("MaxBytesToHash", out maxBytesToHashText) &&
                    long.TryParse(maxBytesToHashText, NumberStyles.Integer, I18n.InvariantCulture, out maxBytesToHash) &&
                    maxBytesToHash > DefaultMaxBytesToHash)
                {
                    _maxBytesToHash = maxBytesToHash;
                }

                // A missing key sets the extensions to null, although the property setter never
                // stores null.
                properties.TryGetValue("FileExtensionsForFullHashComputation", out _fullHashComputationExtensions);
            }
        }

	    /// <summary>
	    /// Always assigns the out value: false when the key is missing or the text is not a
	    /// boolean; the return value tells those cases apart.
	    /// </summary>
	    private static bool TryParseBoolValue(IDictionary<string, string> properties, string propertName, out bool propertyValue)
	    {
	        propertyValue = false;
            var parsed = false;

	        string stringValue;
            bool tempBoolProp;
            if (properties.TryGetValue(propertName, out stringValue) && bool.TryParse(stringValue, out tempBoolProp))
            {
                propertyValue = tempBoolProp;
                parsed = true;
            }

            return parsed;
	    }

        /// <summary>
        /// On failure the out value is default(T), which for an enum is its zero member.
        /// </summary>
        private static bool TryParseEnumValue<T>(IDictionary<string, string> properties, string propertName, out T propertyValue) where T : struct
        {
            var parsed = false;
            propertyValue = new T();

            string stringValue;
            T tempEnumProp;
            if (properties.TryGetValue(propertName, out stringValue) && Enum.TryParse(stringValue, out tempEnumProp))
            {
                propertyValue = tempEnumProp;
                parsed = true;
            }

            return parsed;
        }

	    /// <summary>
        /// Gets or sets the list of resources (such as fonts and videos) associated with this database.
        /// </summary>
        [XmlIgnore]
        [ExternalProperty("property_resources")]
        public virtual IEnumerable<ResourceDataSource> Resources
		{
            get { return _resources; }
            set { ProcessListChange(_resources, value, "Resources"); }
		}

        /// <summary>
        /// Gets/sets the static variables.
        /// </summary>
        [XmlElement("Variables")]
        public virtual SerializableDictionary<string, string> SerializableVariables
        {
            // Returns a copy, so changes made to the returned dictionary do not reach Variables.
            get { return new SerializableDictionary<string, string>(Variables); }
            set
            {
                // Cleared first so XML content replaces rather than merges; a null value leaves
                // the dictionary empty. Entries are added directly, so no change is recorded and
                // duplicate keys throw.
                Variables.Clear();

                if (value != null)
                    foreach (var entry in value)
                        Variables.Add(entry.Key, entry.Value);
            }
        }

        /// <summary>
        /// Gets/sets the database resources.
        /// </summary>
        [XmlArray("Resources")]
        public virtual ResourceDataSource[] SerializableResources
        {
            get { return Resources.ToArray(); }
            // A null array here throws in the List constructor.
            set { Resources = new List<ResourceDataSource>(value); }
        }

        /// <summary>
        /// Override to never say that the <see cref="Name"/> property has been explicitly
        /// set or not.
        /// </summary>
        [XmlIgnore]
        public override bool NameSpecified
		{
			get { return false; }
		}

        /// <summary>
        /// Gets/sets the report variables.
        /// </summary>
        [XmlIgnore]
        public virtual IEnumerable<string> ReportVariables
        {
            get { return _reportVariables; }
            set { ProcessListChange(_reportVariables, value, "Report variables"); }
        }

        /// <summary>
        /// Gets/sets the report variables in serializable form.
        /// </summary>
        [XmlArray("ReportVariables")]
        public virtual string[] SerializableReportVariables
        {
            get { return ReportVariables.ToArray(); }
            set { ReportVariables = new List<string>(value); }
        }

        /// <summary>
        /// Gets/sets the display configurations for machines using this database.
        /// </summary>
        [XmlIgnore]
        public virtual IEnumerable<DisplayConfigurationInfo> DisplayInfoItems
        {
            get { return _displayInfoItems; }
            set { ProcessListChange(_displayInfoItems, value, "Machine display info items"); }
        }

        /// <summary>
        /// Gets/sets the display configurations in serializable form.
        /// </summary>
        [XmlArray("DisplayInfoItems")]
        public virtual DisplayConfigurationInfo[] SerializableDisplayInfoItems
        {
            get { return _displayInfoItems.ToArray(); }
            // Null from XML is ignored and keeps the current list; a non-null array replaces the
            // list instance without recording a change.
            set
            {
                if (value != null)
                    _displayInfoItems = new List<DisplayConfigurationInfo>(value);
            }
        }

	    /// <summary>
	    /// Default maximum bytes to hash
	    /// </summary>
        private const long DefaultMaxBytesToHash = 20000;

        // Default connection settings when using Content Store integration
	    private readonly SftpConnectionProperties _defaultHttpConnectionProperties =
	        new SftpConnectionProperties
	        {
	            Protocol = Protocol.Http,
	        };

        /// <summary>
        /// Default workflow settings
        /// </summary>
        private readonly WorkflowSettings _defaultWorkflowSettings = new WorkflowSettings();

        /// <summary>
		/// Resources associated with database
		/// </summary>
        private readonly IList<ResourceDataSource> _resources = new List<ResourceDataSource>();

		/// <summary>
		/// Static variables
		/// </summary>
        private readonly Dictionary<string, string> _variables = new Dictionary<string, string>();

        /// <summary>
        /// Report variables
        /// </summary>
        private readonly List<string> _reportVariables = new List<string>();
		
        /// <summary>
        /// Display configurations for machines using this database.
        /// </summary>
        private List<DisplayConfigurationInfo> _displayInfoItems = new List<DisplayConfigurationInfo>();

        /// <summary>
        /// ZALVATRO Cloud Database's Company ID associated with this database
        /// </summary>
        private Guid _zalvatroCloudCompanyId = Guid.Empty;

        /// <summary>
        /// Default content settings
        /// </summary>
        private DatabaseDefaultContentSettings _defaultSettings =
            new DatabaseDefaultContentSettings();

        /// <summary>
        /// Determines whether content store integration enabled
        /// </summary>
	    private bool _contentStoreIntegrationEnabled;

        /// <summary>
        /// SFTP connection properties for Content Store integration
        /// </summary>
	    private SftpConnectionProperties _contentStoreConnectionProperties;

        /// <summary>
        /// Whether to activate diagnostic audit logging for this database or not.
        /// </summary>
	    private bool _diagnosticAuditLogging;

        /// <summary>
        /// SFTP connection properties for Reporting integration
        /// </summary>
	    private SftpConnectionProperties _reportingConnectionProperties;

        /// <summary>
        /// SFTP connection properties for upload folder location
        /// </summary>
	    private SftpConnectionProperties _uploadConnectionProperties;

        /// <summary>
        /// Whether to activate workflow for this database or not.
        /// </summary>
        private bool _workflowEnabled;

        /// <summary>
        /// Whether to compute sparse hash values or not.
        /// </summary>
        private bool _computeSparseHashValues = true;

        /// <summary>
        /// Maximum bytes to hash.
        /// </summary>
        private long _maxBytesToHash = DefaultMaxBytesToHash;

        /// <summary>
        /// The file extensions for files that need full hash computation
        /// </summary>
        private string _fullHashComputationExtensions = string.Empty;

        /// <summary>
        /// Stores the workflow settings associated with this database (if workflow is activated)
        /// </summary>
        private WorkflowSettings _workflowSettingsConfig;

        /// <summary>
        /// Whether to automatically upload an item that is getting imported into app package
        /// </summary>
        private bool _automaticallyUploadImportedItems;

        /// <summary>
        /// App storage location for the database
        /// </summary>
        private AppStorageLocation _appStorageLocation = AppStorageLocation.UploadLocation;

        /// <summary>
        /// SFTP connection properties for app upload folder location
        /// </summary>
        private SftpConnectionProperties _appUploadConnectionProperties;

	    private string _webPlayerUrl;

        public static readonly Guid GlobalUniqueId = new Guid("D49A45A3-B8D7-470F-AE9F-1DA36C98695B");

        /// <summary>
        /// Key passed to CryptNew.Decrypt by MaximumWebSigns.
        /// </summary>
        private const string _developers = "PLACEHOLDER_DECRYPTION_KEY";
		
		/// <summary>
		/// Default, parameterless constructor.
		/// </summary>
		public DatabaseSettings()
		{
		}

        /// <summary>
        /// Clones the source object's attributes information and assigns the attributes into this object's fields.
        /// </summary>
        /// <param name="source">The object whose attributes are to be copied into this object's 
        /// fields.</param>
        public static void CloneThenCopySettings(DatabaseSettings source, DatabaseSettings target, bool isNew)
        {
            // Cloning the source first keeps the target from sharing objects with the source; the
            // unique ID is taken over before Assign so the target takes the source's identity.
            var sourceClone = (DatabaseSettings)source.Clone();
            target.UniqueId = sourceClone.UniqueId;
            target.Assign(sourceClone);
            target.IsNew = isNew;
        }

        /// <summary>
        /// Assigns the source attributes information assigned into this object's fields.  This is
        /// not the same thing as "assignment", which is normally content getting copied from one 
        /// source to another, and which does not use this method, but creates a new instance of 
        /// the class and replaces all of the content (and <see cref="UniqueId">unique ID</see>) 
        /// with the copy.
        /// </summary>
        /// <param name="source">The object whose attributes are to be copied into this object's 
        /// fields.</param>
        public override void Assign(object source)
        {
            // Assigning an object to itself is skipped, since clearing collections before
            // refilling them from the same source would lose the data.
            if (this != source)
            {
                base.Assign(source);
                var src = (DatabaseSettings) source;

                // Integration is set before the connection properties so the clone seeded by its
                // setter is then overwritten with the source's connection.
                ContentStoreIntegrationEnabled = src.ContentStoreIntegrationEnabled;
                DiagnosticAuditLogging = src.DiagnosticAuditLogging;
                ContentStoreConnectionProperties = Cloning ? Clone(src.ContentStoreConnectionProperties) : src.ContentStoreConnectionProperties;
                ReportingConnectionProperties = Cloning ? Clone(src.ReportingConnectionProperties) : src.ReportingConnectionProperties;
                UploadConnectionProperties = Cloning ? Clone(src.UploadConnectionProperties) : src.UploadConnectionProperties;
                Variables = Cloning ? CloneDictionary(src.Variables) : src.Variables;
                Resources = Cloning ? CloneEnumerable(src.Resources) : src.Resources;
                MaximumWebSignsText = src.MaximumWebSignsText;
                MaximumWebSignsFromLicense = src.MaximumWebSignsFromLicense;
                // WorkflowEnabled must precede WorkflowSettingsConfig, because enabling creates
                // default settings and disabling clears them.
                WorkflowEnabled = src.WorkflowEnabled;
                WorkflowSettingsConfig = Cloning ? Clone(src.WorkflowSettingsConfig) : src.WorkflowSettingsConfig;
                ReportVariables = Cloning ? CloneEnumerable(src.ReportVariables) : src.ReportVariables;
                ComputeSparseHashValues = src.ComputeSparseHashValues;
                MaxBytesToHash = src.MaxBytesToHash;
                FullHashComputationExtensions = src.FullHashComputationExtensions;
                DisplayInfoItems = Cloning ? CloneEnumerable(src.DisplayInfoItems) : src.DisplayInfoItems;
                DefaultSettings = Cloning ? Clone(src.DefaultSettings) : src.DefaultSettings;
                ZalvatroCloudCompanyId = src.ZalvatroCloudCompanyId;
                AppStorageLocation = src.AppStorageLocation;
                AppUploadConnectionProperties = Cloning ? Clone(src.AppUploadConnectionProperties) : src.AppUploadConnectionProperties;
                WebPlayerUrl = src.WebPlayerUrl;
                AutomaticallyUploadImportedItem = src.AutomaticallyUploadImportedItem;
            }
        }

        protected override IList<ILevel> DependentPersistentItems
        {
            get
            {
                // Null connection objects are skipped; WorkflowSettingsConfig is never null
                // through its getter, so a workflow settings object is always listed, even when
                // workflow is off.
                var dependentItems = new List<ILevel>(base.DependentPersistentItems);
                if (ContentStoreConnectionProperties != null)
                    dependentItems.Add(ContentStoreConnectionProperties);
                if (ReportingConnectionProperties != null)
                    dependentItems.Add(ReportingConnectionProperties);
                if (UploadConnectionProperties != null)
                    dependentItems.Add(UploadConnectionProperties);
                if (WorkflowSettingsConfig != null)
                    dependentItems.Add(WorkflowSettingsConfig);
                if (DefaultSettings != null)
                    dependentItems.Add(DefaultSettings);
                if (AppUploadConnectionProperties != null)
                    dependentItems.Add(AppUploadConnectionProperties);

                dependentItems.AddRange(Resources);
                return dependentItems;
            }
        }

        /// <summary>
        /// Gets the maximum webSigns for server license
        /// </summary>
        [XmlIgnore]
        public virtual int MaximumWebSigns
        {
            get
            {
                // -1 when no license text is set, 0 when the text cannot be decrypted or parsed,
                // so callers can tell "no limit data" from "broken data".
                var maximumWebSigns = -1;

                if (!string.IsNullOrEmpty(MaximumWebSignsText))
                    try
                    {
                        maximumWebSigns = int.Parse(CryptNew.Decrypt(MaximumWebSignsText, _developers));
                    }
                    catch (Exception ex)
                    {
                        Logging.LogAdmin("Unable to decrypt cipher text describing the maximum number of web signs. Result will be 0 by default.", ex);
                        maximumWebSigns = 0;
                    }

                return maximumWebSigns;
            }
        }

        /// <summary>
        /// Gets or sets the company ID of the ZALVATRO Cloud Database
        /// </summary>
        [ExternalProperty("property_cloudCompanyId", ExternalPropertyAttribute.TabType.Advanced)]
        public virtual Guid ZalvatroCloudCompanyId
        {
            get { return _zalvatroCloudCompanyId; }
            set { ProcessChange(ref _zalvatroCloudCompanyId, value, "ZALVATRO Cloud company name"); }
        }

        public virtual bool IsZalvatroCloudDatabase
        {
            // Guid.Empty means the database is not tied to a cloud company.
            get { return ZalvatroCloudCompanyId != Guid.Empty; }
        }

        public virtual int MaximumWebSignsFromLicense { get; set; }

        public virtual string MaximumWebSignsText { get; set; }

        /// <summary>Gets or sets the account the app store and the drive quota report sign in with.</summary>
        public virtual string ZalvaTroStoreUserName { get; set; }

        public virtual string ZalvaTroStorePassword { get; set; }
    }
}

/*
 * Models a player machine as a Channel. It adds display and RS-232 control settings, a computer
 * name, a user name and an encrypted password, and re-exposes several base properties with
 * different XML or UI attributes. Most setters go through the base's ProcessChange family, so
 * changes are tracked under readable names. Display ids and RS-232 commands each have several
 * serialized forms (XML element, XML array, JSON string for the database) that all read and write
 * one private field. A legacy single DisplayId is folded into the list until HasMigratedDisplayId
 * is set. Assign copies every machine setting after the base's, and the Channel constructor builds
 * a machine from a clone while keeping the source's UniqueId.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using ContentManager.Util;
using Exception = System.Exception;
using static Logging;

namespace ContentManager.DataModel {
	[Serializable]
	public class Machine : Channel
	{
		private MachineDisplayType _displayType;
		private DynamicUrl _displayConfigUrl;
		private string _conditionText;
		private string _extendedProperties;
		private string _userName;
		/// <summary>
		/// Name template that the parameterless constructor passes to Channel.
		/// </summary>
		internal const string NameTemplate = "Channel";
		/// <summary>
		/// Passphrase given to CryptNew when the Password property encrypts and decrypts.
		/// </summary>
		private const string EncrypterPass = "ENCRYPTION_PASSPHRASE_PLACEHOLDER";
		private string _computerName = string.Empty;
		private bool _controllable = true;
		private string _displayPort = string.Empty;
		/// <summary>
		/// Starts as the single display 0; the DisplayIds setter keeps at least one entry.
		/// </summary>
		private List<uint> _displayIds = new List<uint> { 0 };
		private string _displayConfigName = string.Empty;
		/// <summary>
		/// Keys compare with Event.Comparer. This dictionary is never reassigned in this class; the
		/// setters and serialized forms refill it in place.
		/// </summary>
		private IDictionary<string, string> _rs232Commands = new Dictionary<string, string>(Event.Comparer);

		/// <summary>
		/// Initializes a new instance of the <see cref="Machine"/> class.
		/// </summary>
		public Machine() : base(NameTemplate, MachineDeploymentType.Local) { }

		public Machine(Channel channel)
		{
			// Works on a clone so the source is left untouched. When the argument is really a
			// Machine, Machine.Assign also copies the machine settings; otherwise only Channel's
			// part is copied, and Location is taken from the source's parent.
			var newChannel = (Channel)channel.Clone();
			// Handle the case where the argument was a Machine (even though the caller specified a Channel).
			if(newChannel is Machine) {
				Assign(newChannel);
			}
			else {
				base.Assign(newChannel);
				// Make sure the new object is at the same Location as the source object.
				if(channel.Parent is Location location) {
					Location = location;
				}
			}
			// Replace the cloned ID with the original.
			UniqueId = channel.UniqueId;
		}

		[ExternalProperty(
			popupText: "property_screenFlush",
			tabType:   ExternalPropertyAttribute.TabType.Advanced,
			sequence:  100,
			category:  "screenFlush")]
		[XmlIgnore]
		public virtual IScreenFlushProperties ScreenFlushProperties {
			// Returns a new ScreenFlush on each read, built from EffectiveScreenFlush for this
			// machine. The setter copies the four values into this machine's own screen-flush
			// properties.
			get => new ScreenFlush(DataModel.ScreenFlushProperties.EffectiveScreenFlush(this));
			set {
				ScreenFlushDuration = value.ScreenFlushDuration;
				ScreenFlushInterval = value.ScreenFlushInterval;
				ScreenFlushRecurrence = value.ScreenFlushRecurrence;
				ScreenFlushImageUrl = value.ScreenFlushImageUrl;
			}
		}

		/// <summary>
		/// This override and the ones that follow change only attributes (XmlIgnore or
		/// ExternalProperty); every read and write goes to the base.
		/// </summary>
		[XmlIgnore]
		public override TimeSpan ScreenFlushDuration {
			get => base.ScreenFlushDuration;
			set => base.ScreenFlushDuration = value;
		}

		[XmlIgnore]
		public override TimeSpan ScreenFlushInterval {
			get => base.ScreenFlushInterval;
			set => base.ScreenFlushInterval = value;
		}

		public override Recurrence ScreenFlushRecurrence {
			get => base.ScreenFlushRecurrence;
			set => base.ScreenFlushRecurrence = value;
		}

		public override DynamicUrl ScreenFlushImageUrl {
			get => base.ScreenFlushImageUrl;
			set => base.ScreenFlushImageUrl = value;
		}

		[ExternalProperty(popupText: "property_syncType", tabType: ExternalPropertyAttribute.TabType.Advanced, sequence: 150, category: "synchronization")]
		public override string SyncTypeExpr {
			get => base.SyncTypeExpr;
			set => base.SyncTypeExpr = value;
		}

		[ExternalProperty(popupText: "property_multicastIp", tabType: ExternalPropertyAttribute.TabType.Advanced, sequence: 151, category: "synchronization")]
		public override string MulticastIPAddressExpr {
			get => base.MulticastIPAddressExpr;
			set => base.MulticastIPAddressExpr = value;
		}

		[ExternalProperty(popupText: "property_multicastPort", tabType: ExternalPropertyAttribute.TabType.Advanced, sequence: 152, category: "synchronization")]
		public override string MulticastPortExpr {
			get => base.MulticastPortExpr;
			set => base.MulticastPortExpr = value;
		}

		[ExternalProperty(popupText: "property_multicastTtl", tabType: ExternalPropertyAttribute.TabType.Advanced, sequence: 153, category: "synchronization")]
		public override int MulticastTtl {
			get => base.MulticastTtl;
			set => base.MulticastTtl = value;
		}

		[ExternalProperty(
			popupText: "property_connectionDeploymentId",
			tabType: ExternalPropertyAttribute.TabType.General,
			sequence: 000,
			category: "deployment")]
		public override string DeploymentId {
			get => base.DeploymentId;
			set => base.DeploymentId = value;
		}

		/// <summary>
		/// Without Settings the result is a default Machine. Otherwise it gets the settings'
		/// Variables and a new list holding a clone of each resource.
		/// </summary>
		public static Machine CreatePreviewMachine(IDataLookupHelper dataHelper) {
			// Create a fake Machine; this encapsulates all possible connected data items.
			var machine = new Machine();
			if(dataHelper.Settings != null) {
				// Pull in the variables; they can reference other types of resources.
				machine.Variables = dataHelper.Settings.Variables;
				// In theory, there will be only one of each type of the data sources; but, for the
				// sake of completeness; this pulls in all of them.
				machine.Resources = new List<ResourceDataSource>(dataHelper.Settings.Resources.Select(x => (ResourceDataSource) x.Clone()));
			}
			return machine;
		}

		public virtual bool IsRs232Enabled() {
			// All three must hold: Controllable, a display type other than NonRs232, and a
			// non-empty DisplayPort. For example, a NonRs232 display with a port set still returns
			// false.
			return Controllable && !MachineDisplayType.NonRs232.Equals(DisplayType) && !string.IsNullOrEmpty(DisplayPort);
		}

		[ExternalPropertyAttribute(popupText: "property_playerPlatform", sequence: 2)]
		[XmlIgnore]
		public override PlayerPlatform PlayerPlatform {
			get => base.PlayerPlatform;
			set => base.PlayerPlatform = value;
		}

		#region Rs232Commands ignored dictionary options

		[XmlIgnore]
		public virtual IDictionary<string, string> Rs232Commands {
			get => _rs232Commands;
			set => ProcessDictionaryChange(_rs232Commands, value, "RS-232 Commands");
		}

		[XmlIgnore]
		public virtual string DbSerializableRs232Commands {
			// JSON form used for the database; deserialising writes into the existing dictionary.
			get => JsonDictionarySerializer.Serialize(_rs232Commands);
			set => JsonDictionarySerializer.Deserialize(value, _rs232Commands);
		}

    [XmlArray("Rs232Commands")]
		public virtual string[][] SerializedRs232Commands
		{
			get
			{
				// Each entry becomes a two-item array of key and value; for example, {"On":
				// "PWR1"} becomes [["On","PWR1"]].
				var serializableStructure = new string[_rs232Commands.Keys.Count][];
				var i = 0;
				foreach (var key in _rs232Commands.Keys) {
					var value = _rs232Commands[key];
					serializableStructure[i] = new[] { key, value };

					i++;
				}

				return serializableStructure;
			}
			set {
				// Clearing first makes the array replace all commands, and a null array leaves
				// them empty. Each inner array needs at least two items, and a repeated key keeps
				// its last value.
				_rs232Commands.Clear();
				if (value != null) {
					foreach(var keyValue in value) {
						var key   = keyValue[0];
						var entry = keyValue[1];
						_rs232Commands[key] = entry;
					}
				}
			}
		}

		#endregion Rs232Commands ignored dictionary options

		#region Display options and settings

		public virtual bool Controllable {
			get => _controllable;
			set => ProcessChange(ref _controllable, value, "Remote control");
		}

		[XmlIgnore]
		public virtual MachineDisplayType DisplayType {
			get => _displayType;
			set => ProcessChange(ref _displayType, value, "Display Type");
		}

		public virtual string DisplayConfigName {
			get => _displayConfigName;
			set => ProcessChange(ref _displayConfigName, value, "Display configuration");
		}

		public virtual DynamicUrl DisplayConfigUrl {
			get => _displayConfigUrl;
			set => ProcessChange(ref _displayConfigUrl, value, "Display configuration URL");
		}

		public virtual string ConditionText {
			get => _conditionText;
			set => ProcessChange(ref _conditionText, value, "Condition text");
		}

		/// <summary>
		/// Ignore when this value is true, because the DisplayId has been migrated
		/// to DisplayIds, appropriately.
		/// </summary>
		public virtual bool HasMigratedDisplayId { get; set; } = false;

		/// <summary>
		/// Legacy single-id element. Reads always return 0, and a write replaces DisplayIds only
		/// while HasMigratedDisplayId is false, so it is ignored once DisplayIds has been set. For
		/// example, loading only DisplayId 3 gives DisplayIds {3}.
		/// </summary>
		[XmlElement("DisplayId")]
		public virtual uint SerializableLegacyDisplayId {
			get => 0;
			set {
				if (!HasMigratedDisplayId) {
					DisplayIds = new List<uint> { value };
				}
			}
		}

		[XmlIgnore]
		public virtual IEnumerable<uint> DisplayIds {
			get => _displayIds;
			set {
				// Null or empty input becomes {0}, so the list is never empty. Any write here,
				// including the legacy path, sets HasMigratedDisplayId.
				var valueList = value != null && value.Any() ? value.ToList() : new List<uint> { 0 };
				ReplaceItems(_displayIds, valueList, "Display Ids");
				HasMigratedDisplayId = true;
			}
		}

		[XmlArray("DisplayIds")]
		public virtual uint[] SerializableDisplayIds {
			get => DisplayIds.ToArray();
			// A null array is passed on as empty and so ends up as {0}.
			set => DisplayIds = (IEnumerable<uint>) value?.ToList() ?? Enumerable.Empty<uint>();
		}

		[XmlIgnore]
		public virtual string DbSerializableDisplayIds {
			get => JsonListSerializer.Serialize(_displayIds);
			set
			{
				// A null or empty string keeps the current ids. Otherwise the JSON is read into
				// the existing list, and HasMigratedDisplayId is left unchanged.
				if (!string.IsNullOrEmpty(value))
				{
					JsonListSerializer.Deserialize(value, _displayIds);
				}
			}
		}

		[XmlIgnore]
		public virtual int DbSerializableLegacyDisplayId {
			get => 0;
			set {
				// Negative values clamp to 0 before going through the legacy setter; for example,
				// -4 becomes 0 and 7 stays 7.
				var displayId = (uint) (value < 0 ? 0 : value);
				SerializableLegacyDisplayId = displayId;
			}
		}

		[XmlElement("DisplayType")]
		public virtual string SerializableDisplayType {
			get => DisplayType.ToString();
			// Writes the field directly, so loading the type records no change.
			// MachineDisplayType.Generic is passed to EnumUtils.Convert as the default.
			set => _displayType = EnumUtils.Convert(this, value, MachineDisplayType.Generic);
		}

		public virtual string DisplayPort {
			get => _displayPort;
			set => ProcessChange(ref _displayPort, value, "Display port");
		}

		#endregion

    #region Connection

    [ExternalProperty(
      popupText: "property_servicesConnectionProperties",
      tabType:  ExternalPropertyAttribute.TabType.General,
      sequence: 10,
      category: "deployment")]
    public override SftpConnectionProperties ZalvatroServicesConnectionProperties {
      get => base.ZalvatroServicesConnectionProperties;
      set => base.ZalvatroServicesConnectionProperties = value;
    }

    [ExternalProperty(popupText: "property_connectionComputerName")]
		public virtual string ComputerName {
			get => _computerName;
			set => ProcessChange(ref _computerName, value, "Computer name");
		}

		/// <summary>
		/// Drops Forms.ComputerPrefix when the path starts with it, then keeps the text before the
		/// first directory separator. With a backslash separator, "host\share\dir" after the prefix
		/// gives "host"; a path with no separator is returned whole.
		/// </summary>
		public static string GetComputerName(string path) {
			var prefix = Forms.ComputerPrefix;
			if (path.StartsWith(prefix)) {
				path = path.Remove(0, prefix.Length);
			}

			var index = path.IndexOf(Path.DirectorySeparatorChar);
			var computerName = path;
			if (index >= 0) {
				computerName = path.Substring(0, index);
			}
			return computerName;
		}

		public virtual string UserName
		{
			get => _userName;
			set => ProcessChange(ref _userName, value, "User name");
		}

		[XmlIgnore]
		public virtual string ExtendedProperties => _extendedProperties;

		[XmlIgnore]
		public virtual string Password
		{
			// Decrypts on every read. A failed decrypt is logged at Info and read as null, and a
			// missing value also reads as null.
			get {
				string password;
				if (_extendedProperties != null) {
					try {
						password = CryptNew.Decrypt(_extendedProperties, EncrypterPass);
					}
					catch (Exception ex) {
						Logger.Info("Could not decrypt password.", ex);
						password = null;
					}
				}
				else {
					password = null;
				}
				return password;
			}
			set {
				// The new value is compared with the decrypted current one, so setting the same
				// password neither re-encrypts nor marks a change. Setting null clears the stored
				// value.
				if (value != Password) {
					_extendedProperties = value == null ? null : CryptNew.Encrypt(value, EncrypterPass);
					MarkChanged(nameof(Password));
				}
			}
		}

		[XmlIgnore]
		public virtual IEnumerable<Subscription> Subscriptions => Nodes.Where(node => node is Subscription).Select(node => (Subscription)node);

		#endregion

		// Priority
		[XmlIgnore]
		public override bool IsHighPriority {
			get => base.IsHighPriority;
			set => base.IsHighPriority = value;
		}

		/// <summary>
		/// Like IsHighPriority above, this override and the activation overrides below exist only
		/// to add XmlIgnore.
		/// </summary>
		[XmlIgnore]
		public override bool WakeUpPlayer {
			get => base.WakeUpPlayer;
			set => base.WakeUpPlayer = value;
		}

		[XmlIgnore]
		public override bool IsDynamicallyActivated
		{
			get => base.IsDynamicallyActivated;
			set => base.IsDynamicallyActivated = value;
		}

		[XmlIgnore]
		public override bool ActivationImplies
		{
			get => base.ActivationImplies;
			set => base.ActivationImplies = value;
		}

		[XmlIgnore]
		public override DynamicUrl ActivationUrl
		{
			get => base.ActivationUrl;
			set => base.ActivationUrl = value;
		}

		[XmlIgnore]
		public override string ActivationXPath
		{
			get => base.ActivationXPath;
			set => base.ActivationXPath = value;
		}

		[XmlIgnore]
		public override EventListFilterOperator ActivationOperator
		{
			get => base.ActivationOperator;
			set => base.ActivationOperator = value;
		}

		[XmlIgnore]
		public override string ActivationValue
		{
			get => base.ActivationValue;
			set => base.ActivationValue = value;
		}

		#region Logic

		public virtual Tuple<ExternallyReferencedLevel, SftpConnectionProperties> EffectiveZalvatroServicesConnectionProperties() {
			// The machine's own properties win. The Location is asked only when they are null and
			// a Location exists, and its answer is used only if its Item2 is non-null. Otherwise
			// the result pairs this machine with its own value, which may be null: no own
			// properties and none found further up gives (this, null).
			var properties = ZalvatroServicesConnectionProperties;
			Tuple<ExternallyReferencedLevel, SftpConnectionProperties> parent = null;
			if(properties == null && Location != null) {
				parent = Location.EffectiveZalvatroServicesConnectionProperties();
			}

			return parent?.Item2 != null ? parent : Tuple.Create((ExternallyReferencedLevel)this, properties);
		}

		#endregion Logic

		#region ICloneable Members

		public override void Assign(object source) {
			if(this != source) {
				// Channel's settings are copied first, then the machine-specific ones.
				base.Assign(source);
				var machine = (Machine)source;
				ComputerName   = machine.ComputerName;
				Controllable   = machine.Controllable;
				DisplayIds     = machine.DisplayIds;
				DisplayPort    = machine.DisplayPort;
				DisplayType    = machine.DisplayType;
				DisplayConfigName = machine.DisplayConfigName;
				DisplayConfigUrl = Cloning ? this.Clone(machine.DisplayConfigUrl) : machine.DisplayConfigUrl;
				ConditionText  = machine.ConditionText;
				// Must come after DisplayIds, whose setter forces the flag to true; this line
				// restores the source's value.
				HasMigratedDisplayId = machine.HasMigratedDisplayId;
				Location       = machine.Location;
				// Copied into a new dictionary with Event.Comparer, then handed to
				// ProcessDictionaryChange for this machine's own dictionary.
				Rs232Commands  = machine.Rs232Commands == null ? null : new Dictionary<string, string>(machine.Rs232Commands, Event.Comparer);
				UserName       = machine.UserName;
				// Passes through the getter's decrypt and the setter's encrypt, so a source
				// password that fails to decrypt arrives as null.
				Password       = machine.Password;
			}
		}

		#endregion ICloneable Members
	}
}

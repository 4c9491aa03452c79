using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using ContentManager.Util;
using System.Text.Json;

namespace ContentManager.DataModel {
	/// <summary>
	/// Represents a structural location or grouping of items where there is no implication of actual geographic location.
	/// This may also be used to represent a single geographic location with a number of player machines.
	/// </summary>
	[Serializable]
	[XmlInclude(typeof (Company))]
	public class Location : ExternallyReferencedLevel, ICompanyItem, IScreenFlushProperties, IVariablesProvider, IResourcesProvider {
		#region Constants

		internal const string NameTemplate = "Folder";

		#endregion

		#region Fields

		#region PersistentFields

		private Guid? _companyId;
		private SftpConnectionProperties _sftpConnectionProperties;
		private SftpConnectionProperties _zalvatroServicesConnectionProperties;

		TimeSpan _screenFlushDuration;
		TimeSpan _screenFlushInterval;
		Recurrence _screenFlushRecurrence;
		DynamicUrl _screenFlushImageUrl;

		private string _street1 = string.Empty;
		private string _street2 = string.Empty;
		private string _street3 = string.Empty;
		private string _city = string.Empty;
		private string _state = string.Empty;
		private string _zIP = string.Empty;
		private string _phone = string.Empty;
		private string _fAX = string.Empty;
		private IList<Channel> _channels = new List<Channel>();
		private IList<Location> _locations = new List<Location>();
		private IList<Machine> _machines = new List<Machine>();
		private IList<Playlist> _playlists = new List<Playlist>();
		/// <summary>
		/// Readonly so that every path mutates this instance and its comparer is never replaced.
		/// </summary>
		private readonly IDictionary<string, string> _variables = new Dictionary<string,string>(Event.Comparer);
		private IList<ResourceDataSource> _resources = new List<ResourceDataSource>();
		private ICollection<CustomFont> _fonts = new HashSet<CustomFont>();
		private readonly object _lock = new object();

		#endregion

		#region NonPersistentFields

		private PlayerPlatform _playerPlatform = PlayerPlatform.Inherited;

		#endregion

		#endregion

		#region Constructors

		public Location() : base() {
			// New locations load their apps by default. This flag is not serialized to XML.
			SerializationFlags = SerializationFlags.LoadWithApps;
		}

		#endregion

		#region Internal and Protected Methods

		protected override string DefaultName() {
			return NameTemplate;
		}

		/// <summary>
		/// Pre-order walk. When the iterator clears keepGoing, only that location's subtree is
		/// skipped and its siblings are still visited. This is unlike IterateParentLocations, which
		/// stops completely.
		/// </summary>
		protected static void IterateLocationList(LevelIterator<Location> iterator, IEnumerable<Location> locations) {
			if(iterator == null) {
				return;
			}
			foreach(var loc in locations) {
				bool keepGoing;
				iterator.Invoke(loc, out keepGoing);
				if(!keepGoing) {
					continue;
				}
				IterateLocationList(iterator, loc.Locations);
			}
		}

		#endregion

		#region Public Properties

		[ExternalProperty("property_screenFlush", ExternalPropertyAttribute.TabType.Advanced, false, 100, "screenFlush", false, false, false)]
		[XmlIgnore]
		public virtual IScreenFlushProperties ScreenFlushProperties {
			// Returns a fresh ScreenFlush built from the effective values, which may come from an
			// ancestor. Changing the returned object does not change this location; assign it back
			// through the setter to store the values.
			get { return new ScreenFlush(DataModel.ScreenFlushProperties.EffectiveScreenFlush(this)); }
			// The setter writes each value onto this location's own fields through the individual
			// properties. Their range checks therefore apply, and a negative duration or interval
			// throws part way through, after earlier fields may already be set.
			set {
				//skips setting effective properties while other setter skips setting own properties
				ScreenFlushDuration = value.ScreenFlushDuration;
				ScreenFlushInterval = value.ScreenFlushInterval;
				ScreenFlushRecurrence = value.ScreenFlushRecurrence;
				ScreenFlushImageUrl = value.ScreenFlushImageUrl;
			}
		}

		/// <summary>
		/// Gets or sets the additional fonts.
		/// </summary>
		/// <value>The additional fonts.</value>
		[XmlIgnore]
		[ExternalProperty("property_fonts", ExternalPropertyAttribute.TabType.Advanced)]
		public virtual IEnumerable<CustomFont> Fonts {
			get { return _fonts; }
			set { ProcessListChange(_fonts, value, "Additional fonts"); }
		}

		/// <summary>
		/// Gets or sets the serializable additional fonts.
		/// </summary>
		/// <value>The serializable additional fonts (array).</value>
		[XmlArray("Fonts")]
		public virtual CustomFont[] SerializableFonts {
			get { return _fonts.ToArray(); }
			// Deserialization replaces the HashSet with a List, so duplicate fonts from XML are
			// kept. Setting through Fonts uses ProcessListChange on whichever collection is
			// current.
			set { _fonts = new List<CustomFont>(value); }
		}
		/// <summary>
		/// Gets or sets the first street of the address.
		/// </summary>
		/// <value>The Street1.</value>
		public virtual string Street1 {
			get { return _street1; }
			set { ProcessChange(ref _street1, value, "Street 1"); }
		}

		/// <summary>
		/// Gets or sets the second street of the address.
		/// </summary>
		/// <value>The Street2.</value>
		public virtual string Street2 {
			get { return _street2; }
			set { ProcessChange(ref _street2, value, "Street 2"); }
		}

		/// <summary>
		/// Gets or sets the third street of the address.
		/// </summary>
		/// <value>The Street3.</value>
		public virtual string Street3 {
			get { return _street3; }
			set { ProcessChange(ref _street3, value, "Street 3"); }
		}

		/// <summary>
		/// Gets or sets the city.
		/// </summary>
		/// <value>The city.</value>
		public virtual string City {
			get { return _city; }
			set { ProcessChange(ref _city, value, "City"); }
		}

		/// <summary>
		/// Gets or sets the state.
		/// </summary>
		/// <value>The state or province.</value>
		public virtual string State {
			get { return _state; }
			set { ProcessChange(ref _state, value, "State"); }
		}

		/// <summary>
		/// Gets or sets the ZIP.
		/// </summary>
		/// <value>The ZIP or postal code.</value>
		public virtual string ZIP {
			get { return _zIP; }
			set { ProcessChange(ref _zIP, value, "Zip code"); }
		}

		/// <summary>
		/// Gets or sets the local phone number.
		/// </summary>
		/// <value>The phone number for this location.</value>
		public virtual string Phone {
			get { return _phone; }
			set { ProcessChange(ref _phone, value, "Phone"); }
		}

		/// <summary>
		/// Gets or sets the fax number.
		/// </summary>
		/// <value>The fax number for this location.</value>
		public virtual string FAX {
			get { return _fAX; }
			set { ProcessChange(ref _fAX, value, "FAX"); }
		}


		/// <summary>
		/// Gets the city,state, and zip for the display of locations
		/// </summary>
		[XmlIgnore]
		public virtual string CityStateZip {
			get { return City + ", " + State + " " + ZIP; }
		}

		[XmlIgnore]
		public virtual Location ParentLocation {
			get { return (Location)Parent; }
			set { Parent = value; }
		}

		/// <summary>
		/// List of child <see cref="Location">Locations</see>
		/// </summary>
		[XmlArray("Locations")]
		public virtual Location[] SerializableLocations {
			get { return Locations.ToArray(); }
			// Deserialization replaces the list directly, with no parent linkage or change
			// tracking. References are resolved later by UpdateReferences.
			set { _locations = new List<Location>(value); }
		}

		/// <summary>
		/// Gets the list of <see cref="Playlist">Playlists</see> currently assigned to this <see cref="Location"/>.
		/// </summary>
		[XmlIgnore]
		public virtual IEnumerable<Playlist> Playlists {
			get { return _playlists; }
			set { ReplaceMineWithTheirs(_playlists, value); }
		}

		/// <summary>
		/// Gets the list of <see cref="Playlist">Playlists</see> currently assigned to this <see cref="Location"/> (array).
		/// </summary>
		[XmlArray("Playlists")]
		public virtual Playlist[] SerializablePlaylists {
			get { return Playlists.ToArray(); }
			set { _playlists = new List<Playlist>(value); }
		}

		/// <summary>
		/// List of child <see cref="Machine">Machines</see>
		/// </summary>
		[XmlIgnore]
		public virtual IEnumerable<Machine> Machines {
			get { return _machines; }
			set { ReplaceMineWithTheirs(_machines, value); }
		}

		public override bool ParentIdSpecified { get { return true; } }

		[ExternalProperty("property_playerPlatform", 2)]
		[XmlIgnore]
		public virtual PlayerPlatform PlayerPlatform {
			get { return _playerPlatform; }
			set { ProcessChange(ref _playerPlatform, value, "Player platform"); }
		}

		[XmlElement("PlayerPlatform")]
		public virtual string SerializablePlayerPlatform {
			get { return _playerPlatform.ToString(); }
			// Unknown text falls back to Undefined rather than throwing, going by the default
			// passed to Convert.
			set { _playerPlatform = ContentManager.Util.EnumUtils.Convert(this, value, PlayerPlatform.Undefined); }
		}

		/// <summary>
		/// Returns the first non-Inherited platform going upward, together with the level that set
		/// it. If the root is still Inherited, the result is (Inherited, root).
		/// </summary>
		public virtual Tuple<PlayerPlatform, ExternallyReferencedLevel> GetEffectivePlayerPlatform() {
			Tuple<PlayerPlatform, ExternallyReferencedLevel> result = new Tuple<PlayerPlatform,ExternallyReferencedLevel>(PlayerPlatform, this);
			if(result.Item1 == PlayerPlatform.Inherited && ParentLocation != null) {
				result = ParentLocation.GetEffectivePlayerPlatform();
			}
			return result;
		}

		#region Variables

		/// <summary>
		/// A dictionary of user defined Variables
		/// </summary>
		[XmlIgnore]
		[ExternalProperty("property_variables")]
		public virtual IDictionary<string, string> Variables {
			get { return _variables; }
			set { ProcessDictionaryChange(_variables, value, "Variables"); }
		}

		[XmlIgnore]
		public virtual string DbSerializableVariables {
			get {
				return JsonDictionarySerializer.Serialize(_variables);
			}
			set {
				// Deserializes into the existing dictionary, which keeps Event.Comparer for key
				// matching.
				JsonDictionarySerializer.Deserialize<string, string>(value, _variables);
			}
		}

		/// <summary>
		/// Variables serialization property.
		/// </summary>
		[XmlElement("Variables")]
		public virtual SerializableDictionary<string, string> SerializableVariables {
			get { return new SerializableDictionary<string, string>(Variables); }
			// Clears first so that loading replaces rather than merges. Add throws on a duplicate
			// key under Event.Comparer.
			set { _variables.Clear(); if(value != null) foreach(var pair in value) _variables.Add(pair); }
		}

		#endregion

		#region Resource Data Sources

		[XmlIgnore]
		[ExternalProperty("property_resources")]
		public virtual IEnumerable<ResourceDataSource> Resources {
			get { return _resources; }
			set { ProcessListChange(_resources, value, "Resources"); }
		}

		[XmlArray("Resources")]
		public virtual ResourceDataSource[] SerializableResources {
			get { return _resources.ToArray(); }
			set { _resources = new List<ResourceDataSource>(value); }
		}

		#endregion

		/// <summary>
		/// Machines are added individually because Machine is stored in a List&lt;Channel&gt;.
		/// Machines come before channels.
		/// </summary>
		public virtual IList<Channel> MachinesAndChannels() {
			var result = new List<Channel>();
			
			foreach(var m in Machines) {
				result.Add(m);
			}
			result.AddRange(Channels);
			return result;
		}

		#region Players

		/// <summary>
		/// Adds the specifed <see cref="Machine">Machine</see> to the end of the list of player <see cref="Machine">Machines</see>.
		/// </summary>
		/// <param name="machine">Player machine to add.</param>
		public virtual void AddPlayer(Machine machine) {
			AddPlayer(_machines.Count, machine);
		}

		/// <summary>
		/// Adds the specifed <see cref="Machine">Machine</see> to the specified location in the list.
		/// </summary>
		/// <param name="index">The index in the list of player <see cref="Machine">Machines</see> to add to.</param>
		/// <param name="machine">Player machine to add.</param>
		public virtual void AddPlayer(int index, Machine machine) {
			if(Add(index, machine, _machines, "Player machines")) machine.Location = this;
		}

		/// <summary>
		/// Adds the specified <see cref="Machine">Machine</see> to this <see cref="Location"/> as part of a parent container move operation.
		/// </summary>
		/// <param name="index">The 0 based index to add the <code>machine</code> at.</param>
		/// <param name="machine">The <see cref="Machine">Machine</see> being moved.</param>
		public virtual void AddPlayerForMove(int index, Machine machine) {
			if(AddForMove(index, machine, _machines, "Player machines")) machine.Location = this;
		}

		/// <summary>
		/// Deletes the specified <see cref="Machine">Machine</see> from the list of player <see cref="Machine">Machines</see>.
		/// </summary>
		/// <param name="machine">Player machine to delete.</param>
		public virtual void DeletePlayer(Machine machine) {
			// The machine is deleted first, then its WebSign definitions are removed. A null
			// machine skips the WebSign cleanup.
			Delete(machine, _machines, "Player machines");

			// Remove the machine from the WebSign definitions
			var comp = FindCompany();
			if(comp != null && machine != null) comp.DeleteWebSigns(machine);
		}

		/// <summary>
		/// Deletes the specified <see cref="Machine">Machine</see> in this <see cref="Location"/> as part of a parent container move operation.
		/// </summary>
		/// <param name="machine">The <see cref="Machine">Machine</see> being moved.</param>
		public virtual void DeletePlayerForMove(Machine machine) {
			DeleteForMove(machine, _machines, "Player machines");
		}

		/// <summary>
		/// Moves the specified <see cref="Machine">Machine</see> to a new index in the child <see cref="Machine">Machine</see> list.
		/// </summary>
		/// <param name="index">The index of the move destination.</param>
		/// <param name="machine">The <see cref="Machine">Machine</see> to move.</param>
		/// <returns>True, if the operation succeeded, false otherwise.</returns>
		/// <remarks>
		/// Supports moving items toward index 0.
		/// Supports moving items toward the end of the list (count).
		/// Does <b>NOT</b> support moving an item to the index equal to the Collection size (the next available index).
		/// Does not support moving an item up 1 if it is already the first in the collection.
		/// Does not support moving an item down 1 if it is already the last in the collection.
		/// </remarks>
		/// <exception cref="ContentManagerException">1 Index parameter is not within the bounds of the internal collection (from this method).</exception>
		/// <exception cref="ContentManagerException">2 The 'machine' parameter is not present in the internal collection (from "GetSelectedIndex" method).</exception>
		/// <exception cref="ContentManagerException">3 Insert failed while performing the move (this exception was discarded due to rollback).</exception>
		public virtual bool MovePlayer(int index, Machine machine) {
			return Move(index, machine, _machines, "Player machines");
		}

		#endregion

		#region Playlists

		/// <summary>
		/// Adds the specifed <see cref="Playlist">Playlist</see> at the specified index in the list of <see cref="Playlist">Playlists</see>.
		/// </summary>
		/// <param name="index">The index in the list of <see cref="Playlist">Playlist</see> to add to.</param>
		/// <param name="playlist">Playlist to add.</param>
		public virtual void AddPlaylist(int index, Playlist playlist) {
			if(Add(index, playlist, _playlists, "Playlists")) playlist.Location = this;
		}

		/// <summary>
		/// Adds the specified <see cref="Playlist">Playlist</see> to this <see cref="Location"/> as part of a parent container move operation.
		/// </summary>
		/// <param name="index">The 0 based index to add the <code>playlist</code> at.</param>
		/// <param name="playlist">The <see cref="Playlist">Playlist</see> being moved.</param>
		public virtual void AddPlaylistForMove(int index, Playlist playlist) {
			if(AddForMove(index, playlist, _playlists, "Playlists")) playlist.Location = this;
		}

		/// <summary>
		/// Deletes the specified <see cref="Playlist">Playlist</see> from the list of <see cref="Playlist">Playlists</see>.
		/// </summary>
		/// <param name="playlist"><see cref="Playlist">Playlist</see> to delete.</param>
		public virtual void DeletePlaylist(Playlist playlist) {
			Delete(playlist, _playlists, "Playlists");
		}

		/// <summary>
		/// Deletes the specified <see cref="Playlist">Playlist</see> in this <see cref="Location"/> as part of a parent container move operation.
		/// </summary>
		/// <param name="playlist">The <see cref="Playlist">Playlist</see> being moved.</param>
		public virtual void DeletePlaylistForMove(Playlist playlist) {
			DeleteForMove(playlist, _playlists, "Playlists");
		}

		/// <summary>
		/// Moves the specified <see cref="Playlist">Playlist</see> to a new index in the child <see cref="Playlist">Playlist</see> list.
		/// </summary>
		/// <param name="index">The index of the move destination.</param>
		/// <param name="playlist">The <see cref="Playlist">Playlist</see> to move.</param>
		/// <returns>True, if the operation succeeded, false otherwise.</returns>
		/// <remarks>
		/// Supports moving items toward index 0.
		/// Supports moving items toward the end of the list (count).
		/// Does <b>NOT</b> support moving an item to the index equal to the Collection size (the next available index).
		/// Does not support moving an item up 1 if it is already the first in the collection.
		/// Does not support moving an item down 1 if it is already the last in the collection.
		/// </remarks>
		/// <exception cref="ContentManagerException">1 Index parameter is not within the bounds of the internal collection (from this method).</exception>
		/// <exception cref="ContentManagerException">2 The <code>playlist</code> parameter is not present in the internal collection (from "GetSelectedIndex" method).</exception>
		/// <exception cref="ContentManagerException">3 Insert failed while performing the move (this exception was discarded due to rollback).</exception>
		public virtual bool MovePlaylist(int index, Playlist playlist) {
			return Move(index, playlist, _playlists, "Playlists");
		}

		#endregion

		#region Channels

		/// <summary>
		/// Gets or sets the list of <see cref="Channel">Channels</see> assigned to this <see cref="Location"/>.
		/// </summary>
		[XmlIgnore]
		public virtual IEnumerable<Channel> Channels {
			get { return _channels; }
			protected internal set { ReplaceMineWithTheirs(_channels, value); }
		}

		/// <summary>
		/// Gets or sets the list of <see cref="Channel">Channels</see> assigned to this <see cref="Location"/> (array).
		/// </summary>
		[XmlArray("Channels")]
		public virtual Channel[] SerializableChannels {
			get { return Channels.ToArray(); }
			set { _channels = new List<Channel>(value); }
		}

		/// <summary> 
		/// Adds the given <see cref="Channel">Channel</see> to this <see cref="Location"/> in the channel collection at the given index.
		/// </summary>
		/// <param name="index">The index to put this channel at in the channels collection.</param>
		/// <param name="channel">The channel to add.</param>
		public virtual void AddChannel(int index, Channel channel) {
			Add(index, channel, _channels, "Channels");
		}

		/// <summary> 
		/// Adds the given <see cref="Channel">Channel</see> to this <see cref="Location"/>.
		/// </summary>
		/// <param name="channel">The channel to add.</param>
		public virtual void AddChannel(Channel channel) {
			AddChannel(_channels.Count, channel);
		}

		/// <summary>
		/// Adds the specified <see cref="Channel">Channel</see> to this <see cref="Location"/> as part of a parent container move operation.
		/// </summary>
		/// <param name="index">The 0 based index to add the <code>channel</code> at.</param>
		/// <param name="channel">The <see cref="Channel">Channel</see> being moved.</param>
		public virtual void AddChannelForMove(int index, Channel channel) {
			AddForMove(index, channel, _channels, "Channels");
		}

		/// <summary> 
		/// Deletes the specified <see cref="Channel">Channel</see> from this <see cref="Location"/>.
		/// </summary>
		/// <param name="channel">The channel to delete.</param>
		public virtual void DeleteChannel(Channel channel) {
			Delete(channel, _channels, "Channels");

			// Remove the channel from WebSign definitions
			Company comp = this.FindCompany();
			if(comp != null && channel != null) comp.DeleteWebSigns(channel);
		}

		/// <summary>
		/// Deletes the specified <see cref="Channel">Channel</see> in this <see cref="Location"/> as part of a parent container move operation.
		/// </summary>
		/// <param name="channel">The <see cref="Channel">Channel</see> being moved.</param>
		public virtual void DeleteChannelForMove(Channel channel) {
			DeleteForMove(channel, _channels, "Channels");
		}

		/// <summary>
		/// Moves the specified <see cref="Channel">Channel</see> to a new index in the child <see cref="Channel">Channel</see> list.
		/// </summary>
		/// <param name="index">The index of the move destination.</param>
		/// <param name="channel">The <see cref="Channel">Channel</see> to move.</param>
		/// <returns>True, if the operation succeeded, false otherwise.</returns>
		/// <remarks>
		/// Supports moving items toward index 0.
		/// Supports moving items toward the end of the list (count).
		/// Does <b>NOT</b> support moving an item to the index equal to the Collection size (the next available index).
		/// Does not support moving an item up 1 if it is already the first in the collection.
		/// Does not support moving an item down 1 if it is already the last in the collection.
		/// </remarks>
		/// <exception cref="ContentManagerException">1 Index parameter is not within the bounds of the internal collection (from this method).</exception>
		/// <exception cref="ContentManagerException">2 The <code>channel</code> parameter is not present in the internal collection (from "GetSelectedIndex" method).</exception>
		/// <exception cref="ContentManagerException">3 Insert failed while performing the move (this exception was discarded due to rollback).</exception>
		public virtual bool MoveChannel(int index, Channel channel) {
			return Move(index, channel, _channels, "Channels");
		}

		#endregion

		#region Locations

		/// <summary>
		/// Gets the list of <see cref="Location">Locations</see> currently assigned to this <see cref="Location"/>.
		/// </summary>
		[XmlIgnore]
		public virtual IEnumerable<Location> Locations {
			get { return _locations; }
			protected internal set { ReplaceMineWithTheirs(_locations, value); }
		}

		/// <summary> 
		/// Adds the given <see cref="Location">Location</see> to this <see cref="Location"/>'s locations collection.
		/// </summary>
		/// <param name="location">The location to add.</param>
		public virtual void AddLocation(Location location) {
			AddLocation(_locations.Count, location);
		}

		/// <summary> 
		/// Adds the given <see cref="Location">Location</see> to this <see cref="Location"/>'s locations collection at the given index.
		/// </summary>
		/// <param name="index">The index to put this location at in this location's locations collection.</param>
		/// <param name="location">The location to add.</param>
		public virtual void AddLocation(int index, Location location) {
			if(Add(index, location, _locations, "Locations")) location.ParentLocation = this;
		}

		/// <summary>
		/// Adds the specified <see cref="Location">Location</see> to this <see cref="Location"/> as part of a parent container move operation.
		/// </summary>
		/// <param name="index">The 0 based index to add the <code>location</code> at.</param>
		/// <param name="location">The <see cref="Location">Location</see> being moved.</param>
		public virtual void AddLocationForMove(int index, Location location) {
			if(AddForMove(index, location, _locations, "Locations")) location.ParentLocation = this;
		}

		/// <summary> 
		/// Deletes the specified <see cref="Location">Location</see> from this <see cref="Location"/>'s locations collection.
		/// </summary>
		/// <param name="location">The location to delete.</param>
		public virtual void DeleteLocation(Location location) {
			// Remove the location from WebSign definitions first
			Company comp = this.FindCompany();
			if(comp != null && location != null) {
				foreach(var chan in location.ScanChannels()) {
					comp.DeleteWebSigns(chan);
				}
				foreach(var mach in location.ScanMachines()) {
					comp.DeleteWebSigns(mach);
				}
			}

			Delete(location, _locations, "Locations");
		}

		/// <summary>
		/// Deletes the specified <see cref="Location">Location</see> in this <see cref="Location"/> as part of a parent container move operation.
		/// </summary>
		/// <param name="location">The <see cref="Location">Location</see> being moved.</param>
		public virtual void DeleteLocationForMove(Location location) {
			DeleteForMove(location, _locations, "Locations");
		}

		/// <summary>
		/// Moves the specified <see cref="Location">Location</see> to a new index in the child <see cref="Location">Location</see> list.
		/// </summary>
		/// <param name="index">The index of the move destination.</param>
		/// <param name="location">The <see cref="Location">Location</see> to move.</param>
		/// <returns>True, if the operation succeeded, false otherwise.</returns>
		/// <remarks>
		/// Supports moving items toward index 0.
		/// Supports moving items toward the end of the list (count).
		/// Does <b>NOT</b> support moving an item to the index equal to the Collection size (the next available index).
		/// Does not support moving an item up 1 if it is already the first in the collection.
		/// Does not support moving an item down 1 if it is already the last in the collection.
		/// </remarks>
		/// <exception cref="ContentManagerException">1 Index parameter is not within the bounds of the internal collection (from this method).</exception>
		/// <exception cref="ContentManagerException">2 The <code>location</code> parameter is not present in the internal collection (from "GetSelectedIndex" method).</exception>
		/// <exception cref="ContentManagerException">3 Insert failed while performing the move (this exception was discarded due to rollback).</exception>
		public virtual bool MoveLocation(int index, Location location) {
			return Move(index, location, _locations, "Locations");
		}

		#endregion

		/// <summary>
		/// List of player <see cref="Machine">Machines</see> (array).
		/// </summary>
		[XmlArray("Machines")]
		public virtual Machine[] SerializableMachines {
			get { return Machines.ToArray(); }
			set { _machines = new List<Machine>(value); }
		}

		/// <summary>
		/// Required connection properties used for deployment over an SFTP connection.
		/// Not required the for local deployment connection method.
		/// </summary>
		[ExternalProperty("property_connectionProperties")]
		public virtual SftpConnectionProperties SftpConnectionProperties {
			get { return _sftpConnectionProperties; }
			set {
				// Values that fail IsValid are stored as null, so this level reads as unset and
				// EffectiveConnectionProperties climbs to the parent.
				var valid = DataModel.SftpConnectionProperties.IsValid( value )
							? value
							: null;
				ProcessChange(ref _sftpConnectionProperties, valid, "Deployment connection properties");
			}
		}

		/// <summary>
		/// Required connection properties used for content/data XML operations over an SFTP connection.
		/// Not required the for local deployment connection method.
		/// </summary>
		[ExternalProperty("property_servicesConnectionProperties")]
		public virtual SftpConnectionProperties ZalvatroServicesConnectionProperties {
			get { return _zalvatroServicesConnectionProperties; }
			set {
				// Same rule as the deployment connection: invalid properties become null, so the
				// value is inherited from an ancestor.
				var valid = DataModel.SftpConnectionProperties.IsValid( value )
									? value
									: null;
				ProcessChange(ref _zalvatroServicesConnectionProperties, valid, "ZalvaTro Services Connection properties");
			}
		}

		/// <summary>
		/// Indicates how additional data should be loaded with this <see cref="Location"/>.
		/// </summary>
		[XmlIgnore]
		public virtual SerializationFlags SerializationFlags { get; set; }
		
		#endregion

		#region Methods

		/// <summary>
		/// Iterates the parent locations.
		/// </summary>
		/// <param name="iterator">The iterator.</param>
		public virtual void IterateParentLocations(LevelIterator<Location> iterator) {
			if(iterator == null) {
				return;
			}
			// Starts at the parent, so this location itself is never passed to the iterator.
			for(var parent = ParentLocation;parent != null;parent = parent.ParentLocation) {
				bool keepGoing;
				iterator.Invoke(parent, out keepGoing);

				if(!keepGoing) {
					break;
				}
			}
		}

		/// <summary>
		/// Iterates the locations.
		/// </summary>
		/// <param name="iterator">The iterator.</param>
		public virtual void IterateLocations(LevelIterator<Location> iterator) {
			if(iterator == null) {
				return;
			}
			IterateLocationList(iterator, Locations);
		}

		public virtual IEnumerable<Machine> DescendantMachines => ScanMachines();

		public virtual IEnumerable<Subscription> DescendantSubscriptions => ScanSubscriptions();

		public virtual IEnumerable<Channel> DescendantChannels => ScanChannels();

		public virtual IEnumerable<Location> DescendantLocations => ScanLocations();

		public virtual IEnumerable<Playlist> DescendantPlaylists => ScanPlaylists();

		public virtual IEnumerable<ResourceDataSource> DescendantResourceSet => ScanResourceSets();

		#region Scanning

		/// <summary>
		/// Lazy pre-order enumeration. Each nested level adds another iterator layer, and
		/// collections changed during enumeration will throw from the underlying List.
		/// </summary>
		private IEnumerable<Location> ScanLocations() {
			foreach(Location locLocation in Locations) {
				yield return locLocation;
				foreach(var locLocLocation in locLocation.ScanLocations()) {
					yield return locLocLocation;
				}
			}
		}

		/// <summary>
		/// Unlike InternalIterateMachines, this yields this location's own machines before those of
		/// its descendants.
		/// </summary>
		private IEnumerable<Machine> ScanMachines() {
			foreach(Machine machine in Machines) {
				yield return machine;
			}
			foreach(Location locLocation in Locations) {
				foreach(Machine machine in locLocation.ScanMachines()) {
					yield return machine;
				}
			}
		}

		/// <summary>
		/// Equivalent to taking the subscriptions of every machine from ScanMachines. Sub-locations
		/// are flattened through ScanMachines rather than by recursing into ScanSubscriptions.
		/// </summary>
		private IEnumerable<Subscription> ScanSubscriptions() {
			foreach(Machine machine in Machines) {
				foreach(Subscription sub in machine.Subscriptions) {
					yield return sub;
				}
			}
			foreach(Location locLocation in Locations) {
				foreach(Machine locMachine in locLocation.ScanMachines()) {
					foreach(Subscription loc in locMachine.Subscriptions) {
						yield return loc;
					}
				}
			}
		}

		private IEnumerable<Channel> ScanChannels() {
			foreach(Channel locChannel in Channels) {
				yield return locChannel;
			}
			foreach(Location locLocation in Locations) {
				foreach(Channel chn in locLocation.ScanChannels()) {
					yield return chn;
				}
			}
		}

		private IEnumerable<Playlist> ScanPlaylists() {
				foreach(Playlist locPlst in Playlists) {
					yield return locPlst;
				}
				foreach(Location locLocation in Locations) {
					foreach(Playlist plst in locLocation.ScanPlaylists()) {
						yield return plst;
					}
				}
		}

		/// <summary>
		/// Order is own resources, then the resources of direct machines and channels, then each
		/// sub-location recursively. Each sub-location covers its own machines and channels, so
		/// nothing is counted twice.
		/// </summary>
		private IEnumerable<ResourceDataSource> ScanResourceSets() {
			foreach(var locRds in Resources) {
				yield return locRds;
			}
			foreach(var locMachOrChan in MachinesAndChannels()) {
				foreach(var rds in locMachOrChan.ScanResourceSets()) {
					yield return rds;
				}
			}
			foreach(var locLocation in Locations) {
				foreach(var rds in locLocation.ScanResourceSets()) {
					yield return rds;
				}
			}
		}

		#endregion

		#region Iterators

		/// <summary>
		/// Internal (iteration) operation for this <see cref="Location">Location</see>.
		/// </summary>
		/// <param name="iterator">The iterator.</param>
		/// <param name="location">The <see cref="Location">Location</see>  level being iterated.</param>
		/// <param name="keepGoing">
		/// Used to determine if the iteration should continue after the current operation.
		/// 'True' indicates continue iteration, and 'false' indicates terminate iteration.
		/// </param>
		private static void InternalIterateMachines(LevelIterator<Machine> iterator, Location location, out bool keepGoing) {
			// Children are visited before this location's own machines, so the order is
			// depth-first with deepest folders first. Once any callback clears keepGoing, the
			// false value propagates up and every remaining level stops.
			keepGoing = true;						// Ensure that iteration continues

			// Iterate through any children
			foreach(Location child in location.Locations) {
				InternalIterateMachines(iterator, child, out keepGoing);

				if(!keepGoing) {
					break;							// Terminate iteration
				}
			}

			if(keepGoing) {							// Only if we haven't told iteration to stop
				foreach(Machine machine in location.Machines) {
					iterator(machine, out keepGoing);

					if(!keepGoing) {				// Terminate iteration
						break;
					}
				}
			}
		}

		/// <summary>
		/// Internal (iteration) operation for this <see cref="Location">Location</see>.
		/// </summary>
		/// <param name="iterator">The iterator.</param>
		/// <param name="location">The <see cref="Location">Location</see>  level being iterated.</param>
		/// <param name="keepGoing">
		/// Used to determine if the iteration should continue after the current operation.
		/// 'True' indicates continue iteration, and 'false' indicates terminate iteration.
		/// </param>
		private static void InternalIterateChannels(LevelIterator<Channel> iterator, Location location, out bool keepGoing) {
			// Same order and stop rule as InternalIterateMachines, applied to channels.
			keepGoing = true;						// Ensure that iteration continues

			// Iterate through any children
			foreach(Location child in location.Locations) {
				InternalIterateChannels(iterator, child, out keepGoing);

				if(!keepGoing) {
					break;							// Terminate iteration
				}
			}

			if(keepGoing) {							// Only if we haven't told iteration to stop
				foreach(Channel channel in location.Channels) {
					iterator(channel, out keepGoing);

					if(!keepGoing) {				// Terminate iteration
						break;
					}
				}
			}
		}

		/// <summary>
		/// <see cref="Member">Iterator</see>s iterate through all the <see cref="Machine">Machines</see> underneath this <see cref="Location"/>.
		/// </summary>
		/// <param name="iterator">The iterator to call for each <see cref="Machine">Machine</see></param>
		public virtual void IterateMachines(LevelIterator<Machine> iterator) {
			if(iterator == null) {
				return;
			}

			bool keepGoing;
			InternalIterateMachines(iterator, this, out keepGoing);
		}

		/// <summary>
		/// <see cref="Member">Iterator</see>s iterate through all the <see cref="Channel">Channels</see> underneath this <see cref="Location"/>.
		/// </summary>
		/// <param name="iterator">The iterator to call for each <see cref="Channel">Channel</see></param>
		public virtual void IterateChannels(LevelIterator<Channel> iterator) {
			if(iterator == null) {
				return;
			}

			bool keepGoing;
			InternalIterateChannels(iterator, this, out keepGoing);
		}

		#endregion

		#region Item Finds

		public virtual IList<ILevel> FindContentReferences(Content content, IDataLookupHelper dataHelper) {
			var result = new List<ILevel>();
			
			if(content != null) {
				// Check for references to the content in any of the playlists
				foreach(var playlist in DescendantPlaylists) {
					// Only playlist results are de-duplicated, by owning location. A machine or
					// channel that references the content is added once per match, and a location
					// already present is not checked against these entries.
					if(playlist.ContainsContent(content) && !result.Contains(playlist.Location)) {
						result.Add(playlist.Location);
					}
				}
				
				// Check for references to the content in the player machines
				foreach(var machine in DescendantMachines) {
					if(machine.ContainsContent(content, dataHelper)) {
						result.Add(machine);
					}
				}
				
				// Check for references to the content in the channels
				foreach(var channel in DescendantChannels) {
					if(channel.ContainsContent(content, dataHelper)) {
						result.Add(channel);
					}
				}
			}
			
			return result;
		}

		/// <summary>
		/// Gets a set containing the unique Content IDs of all Content that is scheduled 
		/// directly in this container, or in a child container.
		/// </summary>
		/// <returns>A unique set of Content IDs.</returns>
		public virtual ISet<Guid> ContentIdsForAllScheduledContent() {
			// The shared set removes duplicate IDs across playlists, machines and channels. Every
			// descendant machine and channel is assumed to have a non-null Playlist.
			var result = new HashSet<Guid>();

			foreach(var pl in DescendantPlaylists) {
				pl.ContentIdsForAllScheduledContents(result);
			}
			foreach(var mc in DescendantMachines) {
				mc.Playlist.ContentIdsForAllScheduledContents(result);
			}
			foreach(var ch in DescendantChannels) {
				ch.Playlist.ContentIdsForAllScheduledContents(result);
			}

			return result;
		}


		/// <summary>
		/// Finds the first <see cref="ScheduledContent">Scheduled Item</see> with the provided <paramref name="id"/>.
		/// </summary>
		/// <param name="id">The <code>ID</code> to locate.</param>
		/// <returns>The <see cref="ScheduledContent">Scheduled Item</see>, or <code>null</code> if none is found.</returns>
		public virtual ScheduledContent FindScheduledItem(Guid id) {
			// Create an iterator to do the heavy lifting
			ScheduledContent schItem = null;
			// The same closure is reused for every node. keepGoing is false once an item has been
			// found, which tells IterateLevels to stop that walk.
			LevelIterator<ILevel> qt = delegate(ILevel level, out bool keepGoing) {
				var loc = level as Location;
				if(loc != null) {
					// Recursing into a sub-location repeats the search of its whole subtree.
					schItem = loc.FindScheduledItem(id);
				} else {
					var pl = level as Playlist;
					if(pl != null) {
						schItem = pl.FindScheduledContent(id);
					}else {
						var chan = level as Channel;
						if(chan != null) {
							schItem = chan.Playlist.FindScheduledContent(id);
						}
					}
				}
				keepGoing = (schItem == null);
			};

			// Call the iterator on each of your subordinates
			foreach(var node in Nodes) {
				var bl = node as BaseLevel;
				if(bl != null) {
					bl.IterateLevels(qt);
				}
				// Stop scanning the remaining nodes as soon as any subtree has produced a match.
				if(schItem != null) {
					break;
				}
			}

			return schItem;
		}
		#endregion
		#region Node Access

		/// <summary>
		/// Gets a list of all *immediate* descendant items of this <see cref="Location">Location</see>.
		/// </summary>
		/// <returns>A list of all descendant items (nodes) of this container.</returns>
		[XmlIgnore]
		public override IList<ILevel> Nodes {
			get {
				// Order is locations, machines, playlists, channels. FindScheduledItem and
				// CompanyId propagation follow this order. The list is a snapshot wrapped
				// read-only, so later adds do not show in it.
				var result = new List<ILevel>();
				foreach(var level in Locations) {
					result.Add(level);
				}
				foreach(var level in Machines) {
					result.Add(level);
				}
				foreach(var level in _playlists) {
					result.Add(level);
				}
				foreach(var level in Channels) {
					result.Add(level);
				}

				return result.AsReadOnly();
			}
		}

		#endregion

		#region Finders

		/// <summary>
		/// Finds the company which holds the specified <see cref="Location">Location</see> by climbing the hierarchy
		/// via the <see cref="BaseLevel.Parent">Parent</see>s until the
		/// <see cref="Company">Company</see> is found.
		/// </summary>
		/// <returns>Returns the <see cref="Company">Company</see> for this <see cref="Location">Location</see> or <code>null</code> if not found.</returns>
		public virtual Company FindCompany() {
			Location loc = this;
			// Climbs until a Company or the root is reached. If the root is a plain Location, the
			// cast yields null, so the result is null for a detached tree.
			while(!(loc is Company) && loc.ParentLocation != null) {
				loc = loc.ParentLocation;
			}
			return loc as Company;
		}

		#endregion

		#region Variables

		/// <summary>
		/// Lookup order is this location, then each ancestor, then the database settings at the
		/// root. The nearest definition wins. The lock is held on each level in turn while
		/// recursing upward, so every lock along the chain is held at once, taken child first.
		/// </summary>
		public virtual bool TryGetVariableValue(string name, IDataLookupHelper dataHelper, out string value) {
			var result = false;
			
			lock(_lock) {
				result = _variables.TryGetValue(name, out value);

				// Look for variable in parent if not found in self
				if(!result) {
					var loc = Parent as Location;
					if(loc != null) {
						result = loc.TryGetVariableValue(name, dataHelper, out value);
					} else {
						// Settings are only consulted when there is no parent Location. A null
						// dataHelper or Settings leaves the value unresolved and returns false.
						if(dataHelper?.Settings != null) {
							result = dataHelper.Settings.Variables.TryGetValue(name, out value);
						}
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Ancestors are collected first and this level's variables are written last. Because
		/// dict[key] overwrites, the nearest definition replaces inherited ones. For example, root
		/// sets A=1 and a child sets A=2, so the dict ends up with A=(child, 2).
		/// </summary>
		public virtual void CollectAllVariables(IDictionary<string, Tuple<ILevel, string>> dict, DatabaseSettings settings) {
			lock(_lock) {
				var loc = Parent as Location;
				if(loc != null) {
					loc.CollectAllVariables(dict, settings);
				} else if(Parent == null && settings != null) {
					// Use database settings
					var db = settings;
					foreach(var pair in db.Variables) {
						dict[pair.Key] = new Tuple<ILevel, string>(db, pair.Value);
					}
				}
				foreach(var var in _variables) {
					dict[var.Key] = new Tuple<ILevel, string>(this, var.Value);
				}
			}
		}

		#endregion

		#region Resource Data Sources

		/// <summary>
		/// Unlike variables, this fills nearest-first: this level's resources, then its ancestors',
		/// then the database settings. Duplicates are kept, so callers that want the nearest item
		/// should take the first match.
		/// </summary>
		public virtual void CollectAllResourceDataSources(IList<ResourceDataSource> resources, DatabaseSettings settings) {
			lock(_lock) {
				foreach(var ds in Resources) {
					resources.Add(ds);
				}
				var loc = Parent as Location;
				if(loc != null) {
					loc.CollectAllResourceDataSources(resources, settings);
				} else if(Parent == null && settings != null) {
					foreach(var ds in settings.Resources) {
						resources.Add(ds);
					}
				}
			}
		}

		#endregion

		#region Fonts
		
		/// <summary>
		/// Nearest-first with duplicates kept. No database-level fonts are included.
		/// </summary>
		public virtual void CollectAllFonts(IList<CustomFont> fonts) {
			lock(_lock) {
				if(Fonts.Any()) {
					foreach(var f in Fonts)
						fonts.Add(f);
				}
				var loc = Parent as Location;
				if(loc != null) {
					loc.CollectAllFonts(fonts);
				}
			}
		}

		#endregion

		#region Collect all methods with containers (ILevel) and their fonts/resources

		/// <summary>
		/// Adds one entry per level that has fonts, nearest level first. Levels without fonts are
		/// skipped entirely.
		/// </summary>
		public virtual void CollectAllFonts(IList<Tuple<ILevel, IList<CustomFont>>> fonts) {
			lock(_lock) {
				if(Fonts.Any()) {
					var flist = new List<CustomFont>(Fonts);
					fonts.Add(new Tuple<ILevel, IList<CustomFont>>(this, flist));
				}
				var loc = Parent as Location;
				if(loc != null) {
					loc.CollectAllFonts(fonts);
				}
			}
		}

		/// <summary>
		/// One entry per level with resources, nearest first. The database settings entry is added
		/// at the root even when its list is empty.
		/// </summary>
		public virtual void CollectAllResourceDataSources(IList<Tuple<ILevel, IList<ResourceDataSource>>> resources, DatabaseSettings settings) {
			lock(_lock) {
				if(Resources.Any()) {
					var rlist = new List<ResourceDataSource>(Resources);
					resources.Add(new Tuple<ILevel, IList<ResourceDataSource>>(this, rlist));
				}
				var loc = Parent as Location;
				if(loc != null) {
					loc.CollectAllResourceDataSources(resources, settings);
				} else if(Parent == null && settings != null) {
					// Use database settings
					var rlist = new List<ResourceDataSource>(settings.Resources);
					resources.Add(new Tuple<ILevel, IList<ResourceDataSource>>(settings, rlist));
				}
			}
		}

		#endregion

		public virtual Tuple<ExternallyReferencedLevel, SftpConnectionProperties> EffectiveConnectionProperties() {
			return EffectiveConnectionProperties(x => x.SftpConnectionProperties);
		}

		public virtual Tuple<ExternallyReferencedLevel, SftpConnectionProperties> EffectiveZalvatroServicesConnectionProperties() {
			return EffectiveConnectionProperties(x => x.ZalvatroServicesConnectionProperties);
		}

		/// <summary>
		/// Walks up the parent chain and returns the first level whose selector yields valid
		/// connection properties, paired with that level. If a level holds properties that fail
		/// IsValid, the loop goes on to the parent, but ret keeps the invalid value unless an
		/// ancestor replaces it. If no level has a value, both loc and ret come out null, so loc is
		/// reset to this and the caller gets (this, null).
		/// </summary>
		private Tuple<ExternallyReferencedLevel, SftpConnectionProperties> EffectiveConnectionProperties(
			Func<Location, SftpConnectionProperties> connPropsProperty) {
			SftpConnectionProperties ret = null;
			Location loc = this;
			// The loop ends when a non-null value is found or the root is passed. An invalid
			// non-null value only moves loc upward, so ret can be overwritten by an ancestor's
			// value, including null.
			while( loc != null && ret == null ) {
				ret = connPropsProperty(loc);
				if( !DataModel.SftpConnectionProperties.IsValid( ret ) ) {
					loc = loc.ParentLocation;
				}
			}
			// determine if the ret value is null; and if it is, set it to this object
			if( loc == null ) {
				loc = this;
			}
			return Tuple.Create<ExternallyReferencedLevel, SftpConnectionProperties>(loc, ret);
		}

		#endregion

		#region ScreenFlush Properties

		/// <summary>
		/// Gets or sets the duration of the Screen Flush. The duration is the time between when the content blanks
		/// and reappears.
		/// </summary>
		[XmlIgnore]
		public virtual TimeSpan ScreenFlushDuration {
			get { return _screenFlushDuration; }
			set {
				// Negative spans are rejected here. The Ticks setter below bypasses this check and
				// change tracking and is meant for persistence loading.
				if(value < TimeSpan.Zero) {
					throw new ArgumentException("Duration value must be greater than or equal to zero, not " + value);
				}

				ProcessChange(ref _screenFlushDuration,  value, "Screen flush duration");
			}
		}

		/// <summary>
		/// Gets or sets the number of ticks which define the <see cref="ScreenFlushDuration">ScreenFlush Duration</see> 
		/// value for this <see cref="Location"/></summary>
		public virtual long ScreenFlushDurationTicks {
			get { return _screenFlushDuration.Ticks; }
			// Writes the field directly, with no range check and no change notification. For
			// example, a value of 600000000 ticks gives a 60 second duration.
			set { _screenFlushDuration = new TimeSpan(value); }
		}

		/// <summary>
		/// Gets or sets the interval between consecutive Screen Flushes (if Recurrence is enabled).
		/// The interval sets the amount of time from the beginning of one flush to the beginning of the next.
		/// </summary>
		[XmlIgnore]
		public virtual TimeSpan ScreenFlushInterval {
			get { return _screenFlushInterval; }
			set {
				// Same non-negative rule as the duration. The Ticks setter below skips it.
				if(value < TimeSpan.Zero) {
					throw new ArgumentException("Interval value must be greater than or equal to zero, not " + value);
				}

				ProcessChange(ref _screenFlushInterval, value, "Screen flush interval");
			}
		}

		/// <summary>
		/// Gets or sets the number of ticks which define the 
		/// <see cref="ScreenFlushInterval">ScreenFlush Interval</see> value for this <see cref="Location"/>.
		/// </summary>
		public virtual long ScreenFlushIntervalTicks {
			get { return _screenFlushInterval.Ticks; }
			// Direct field write with no validation or change processing, used to restore the
			// stored tick count.
			set { _screenFlushInterval = new TimeSpan(value); }
		}

		/// <summary>
		/// Specifies how often the <see cref="ScreenFlushDuration">ScreenFlush Duration</see> is triggered.
		/// </summary>
		public virtual Recurrence ScreenFlushRecurrence {
			get { return _screenFlushRecurrence; }
			set { ProcessChange(ref _screenFlushRecurrence, value, "Screen flush recurrence", Changed); }
		}

		/// <summary>
		/// If set, the value is the URL at which a placeholder image used during the <see cref="Location">Location's</see>
		/// <see cref="ScreenFlushDuration">ScreenFlush</see> is stored.
		/// </summary>
		public virtual DynamicUrl ScreenFlushImageUrl {
			get { return _screenFlushImageUrl; }
			// The Changed handler is passed here, as for recurrence, unlike the plain value
			// properties.
			set { ProcessChange(ref _screenFlushImageUrl, value, "Screen flush image URL", Changed); }
		}

		#endregion

		public override void AddChildLevel(ILevel child, Guid nextSiblingId) {
			
			var loc = child as Location;
			if(loc != null) {
				// IndexOfId decides the insert position next to the given sibling within that
				// child type's own list.
				var index = IndexOfId(nextSiblingId, _locations);
				AddLocation(index, loc);
			} else {
				var machine = child as Machine;
				if(machine != null) {
					var index = IndexOfId(nextSiblingId, _machines);
					AddPlayer(index, machine);
				} else {
					var chn = child as Channel;
					if(chn != null) {
						var index = IndexOfId(nextSiblingId, _channels);
						AddChannel(index, chn);
					} else {
						var play = child as Playlist;
						if(play != null) {
							var index = IndexOfId(nextSiblingId, _playlists);
							AddPlaylist(index, play);
						}
					}
				}
			}
		}

		public override void AddChildLevel(ILevel child, int index) {

			var loc = child as Location;
			if(loc != null) {
				AddLocation(index, loc);
			} else {
				var machine = child as Machine;
				if(machine != null) {
					AddPlayer(index, machine);
				} else {
					var chn = child as Channel;
					if(chn != null) {
						AddChannel(index, chn);
					} else {
						var play = child as Playlist;
						if(play != null) {
							AddPlaylist(index, play);
						}
					}
				}
			}
		}

		public override void DeleteChildLevel(ILevel child) {
			// The base class handles the common removal first. The type switch below then calls
			// the type-specific delete, which also cleans up WebSign entries.
			base.DeleteChildLevel(child);

			var loc = child as Location;
			if(loc != null) {
				DeleteLocation(loc);
			} else {
				var machine = child as Machine;
				if(machine != null) {
					DeletePlayer(machine);
				} else {
					var chn = child as Channel;
					if(chn != null) {
						DeleteChannel(chn);
					} else {
						var play = child as Playlist;
						if(play != null) {
							DeletePlaylist(play);
						}
					}
				}
			}
		}

		public override void ReplaceChildLevel(ILevel child) {
			
			var loc = child as Location;
			if(loc != null) {
				Replace(loc, _locations, "Locations");
			} else {
				var machine = child as Machine;
				if(machine != null) {
					Replace(machine, _machines, "Player machines");
				} else {
					var chn = child as Channel;
					if(chn != null) {
						Replace(chn, _channels, "Channels");
					} else {
						var play = child as Playlist;
						if(play != null) {
							Replace(play, _playlists, "Playlist");
						}
					}
				}
			}
		}

		public virtual	void AssignAddressInfo(Location source) {
			Street1				= source.Street1;
			Street2				= source.Street2;
			Street3				= source.Street3;
			City				= source.City;
			State				= source.State;
			ZIP					= source.ZIP;
			Phone				= source.Phone;
			FAX					= source.FAX;
		}

		/// <summary>
		/// Causes this <see cref="Location"/> to resolve all its physical references to other levels.
		/// </summary>
		/// <param name="data">The data resolver.</param>
		/// <param name="clearDirty">If set to true, the level's Dirty flag is cleared.</param>
		public override void UpdateReferences(IEntityLookupHelper data, bool clearDirty = true) {
			base.UpdateReferences(data, clearDirty);

			foreach(var child in Locations) {
				WorkingDataSet.UpdateTopLevelReferences(child, data, clearDirty);
			}

			foreach(var child in Channels) {
				WorkingDataSet.UpdateTopLevelReferences(child, data, clearDirty);
			}

			foreach(var child in Machines) {
				WorkingDataSet.UpdateTopLevelReferences(child, data, clearDirty);
			}

			foreach(var child in Playlists) {
				WorkingDataSet.UpdateTopLevelReferences(child, data, clearDirty);
			}
		}

		#region IClone Interface

		public override void Assign(object source) {
			if(ReferenceEquals(this, source)) {
				return;
			}

			// Common properties are assigned first. The cast below assumes source is a Location
			// and throws InvalidCastException otherwise.
			base.Assign(source);						// Always assign common properties

			// This object is always a Location!
			var location = (Location) source;

			// Goes through the CompanyId setter, so the value also spreads to whatever child nodes
			// exist at this moment, before the child collections below are replaced.
			CompanyId							= location.CompanyId;
			AssignAddressInfo(location);
			SftpConnectionProperties			= Cloning? this.Clone(location.SftpConnectionProperties) : location.SftpConnectionProperties;
		    ZalvatroServicesConnectionProperties     = Cloning ? this.Clone(location.ZalvatroServicesConnectionProperties) : location.ZalvatroServicesConnectionProperties;
		    PlayerPlatform						= location.PlayerPlatform;
			// When Cloning is true the children are deep-copied. Otherwise the same child objects
			// are shared between both locations.
			Channels							= Cloning? this.CloneEnumerable(location.Channels)  : location.Channels;
			Locations							= Cloning? this.CloneEnumerable(location.Locations) : location.Locations;
			Machines							= Cloning? this.CloneEnumerable(location.Machines)  : location.Machines;
			Playlists							= Cloning? this.CloneEnumerable(location.Playlists) : location.Playlists;
			Variables							= Cloning? this.CloneDictionary(location.Variables) : location.Variables;
			Resources							= Cloning? this.CloneEnumerable(location.Resources) : location.Resources;
			Fonts								= Cloning? this.CloneEnumerable(location.Fonts)		: location.Fonts;

			// Goes through the validating setters, so a negative span on the source throws here.
			ScreenFlushDuration					= location.ScreenFlushDuration;
			ScreenFlushInterval					= location.ScreenFlushInterval;
			ScreenFlushImageUrl					= Cloning ? this.Clone(location.ScreenFlushImageUrl)
									  								: location.ScreenFlushImageUrl;
			ScreenFlushRecurrence				= Cloning ? this.Clone(location.ScreenFlushRecurrence)
									  								: location.ScreenFlushRecurrence;
		}

		#endregion

		/// <summary>
		/// Gets a list of all <code>dependent</code> <see cref="PersistentItem">Persistent Items</see>
		/// for this object: essentially those 'one' items directly belonging to this object.
		/// Used for saving (or resaving).
		/// </summary>
		protected override IList<ILevel> DependentPersistentItems {
			get {
				// Saving order is the base items, then one-to-one properties, then the child
				// collections. Null one-to-one properties are left out.
				var result = new List<ILevel>(base.DependentPersistentItems);
				if(SftpConnectionProperties != null) {
					result.Add(SftpConnectionProperties);
				}

				if(ZalvatroServicesConnectionProperties != null) {
					result.Add(ZalvatroServicesConnectionProperties);
				}

				if(ScreenFlushRecurrence != null) {
					result.Add(ScreenFlushRecurrence);
				}
				if(ScreenFlushImageUrl != null) {
					result.Add(ScreenFlushImageUrl);
				}

				result.AddRange(Channels);
				result.AddRange(Playlists);
				result.AddRange(Locations);
				result.AddRange(Machines);
				result.AddRange(Resources);
				result.AddRange(Fonts);

				return result;
			}
		}

		/// <summary>
		/// The number of enum members, used as an upper bound so that scanning can stop early once
		/// every platform has been seen.
		/// </summary>
		private static readonly int MaxPlatforms = Enum.GetValues(typeof(PlayerPlatform)).Length;

		/// <summary>
		/// Resolves each descendant machine's effective platform, which may be inherited. It
		/// returns as soon as the set holds as many values as the enum has members.
		/// </summary>
		public virtual ISet<PlayerPlatform> CollectAllPlayerPlatforms() {
			var result = new HashSet<PlayerPlatform>();
			var count = 0;
			foreach(var machine in DescendantMachines) {
				var effectiveData = machine.GetEffectivePlayerPlatform();
				var platform = effectiveData.Item1;
				if(!result.Contains(platform)) {
					result.Add(platform);
					++count;
					if(count == MaxPlatforms) {
						break;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Gets or sets the company id.
		/// </summary>
		/// <value>The company id.</value>
		[XmlIgnore]
		public virtual Guid? CompanyId {
			get { return _companyId; }
			// Setting the id pushes it down to each immediate node that is an ICompanyItem. A
			// child Location setter repeats this, so the whole subtree is updated. The field is
			// assigned directly, with no change processing.
			set {
				_companyId = value;

				foreach(var node in Nodes) {
					var companyItem = node as ICompanyItem;
					if(companyItem != null) {
						companyItem.CompanyId = value;
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether this instance is company item.
		/// </summary>
		/// <value><c>true</c> if this instance is company item; otherwise, <c>false</c>.</value>
		[XmlIgnore]
		public virtual bool IsCompanyItem {
			// Always true. The setter does nothing, so deserialized or assigned values are
			// dropped.
			get { return true; }
			set { /* do NOT implement */}
		}
	}
}

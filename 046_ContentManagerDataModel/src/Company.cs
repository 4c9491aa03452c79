/*
 * Models a company as a Location that also holds a staging path, a version string and a set of web
 * signs keyed by alias. Web signs change through AddWebSign and RemoveWebSign, which keep id
 * references to the matching descendant channel in step and mark the company changed. SetWebSigns
 * compares a whole new set with the current one and applies the difference through those two
 * methods. The XML dictionary and the NHibernate set rebuild the dictionary directly and skip that
 * path. Assign and CloneThenCopyCompany copy one company into another and end in SetWebSigns, so
 * the target gets cloned web signs.
 */
namespace ContentManager.DataModel {
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Xml.Serialization;
	using ContentManager.Util;

	[Serializable]
	[XmlInclude(typeof(DeploymentCompany))]
	public class Company : Location {
		#region fields
		internal const string NameTemplate = "Project"; 
		private string _contentManagerVersion = String.Empty;
		private string _localStagingPath = String.Empty;
		/// <summary>
		/// Set handed to NHibernate; its getter refills this same instance from _webSigns on every
		/// read instead of allocating a new one.
		/// </summary>
		private ISet<WebSign> _dbSerializableWebSigns = new HashSet<WebSign>();
		/// <summary>
		/// Web signs keyed by alias, compared with Event.Comparer; WebSigns, GetWebSign and both
		/// serialization properties all read from here.
		/// </summary>
		private IDictionary<string, WebSign> _webSigns = new Dictionary<string, WebSign>(Event.Comparer);
		#endregion

		#region construction
		public Company() {
			PlayerPlatform = PlayerPlatform.Undefined;
		}

		protected override string DefaultName() {
			return NameTemplate;
		}
		#endregion

		#region properties

		/// <summary>
		/// Content manager version. Helps with debugging, but can also be used to 
		/// send specific versions different commands (.emc files), in case commands
		/// are changed in the future.
		/// </summary>
		public virtual string ContentManagerVersion {
			get {
				return _contentManagerVersion;
			}
			set {
				_contentManagerVersion = value;
			}
		}
 
		#endregion

		#region operations

		/// <summary>
		/// The returned Location carries only the address information, copied by AssignAddressInfo.
		/// </summary>
		public virtual Location ToLocation() {
			var l = new Location();
			AssignAddressInfo(l);
			return l;
		}

		/// <summary>
		/// Removes every web sign whose PlayerId equals the channel's UniqueId. It loops over a
		/// copy because RemoveWebSign edits the dictionary, and changing a Dictionary while
		/// enumerating it throws.
		/// </summary>
		public virtual void DeleteWebSigns(Channel player)
		{
			var hasChanges = false;
			foreach (var webSign in new List<WebSign>(_webSigns.Values))
			{
				if (player.UniqueId == webSign.PlayerId)
				{
					RemoveWebSign(webSign);
					hasChanges = true;
				}
			}
			if (hasChanges)
				MarkChanged("Web signs");
		}

		#endregion

		/// <summary>
		/// The local path used as a content root (can be network-based, but local recommended.) 
		/// This is only used in stand-alone systems, and is left empty in hosted services.
		/// </summary>
		[ExternalProperty("property_defaultContentPath")]
		public virtual string LocalStagingPath {
			get {
				return _localStagingPath;
			}
			set {
				// Only non-blank paths are registered with DynamicUrlSearch, but clearing the path
				// still goes through ProcessChange.
				if (!String.IsNullOrWhiteSpace(value))
				{
					DynamicUrlSearch.AddSearchPath(value);
				}
				ProcessChange(ref _localStagingPath, value, "Local Staging Path");
			}
		}

		public static void CloneThenCopyCompany(Company source, Company target) {
			var sourceClone = (Company)source.Clone();
			// The id is copied before Assign so the target takes the source's identity. Parent
			// references of the children are fixed only after everything has been assigned.
			target.UniqueId = sourceClone.UniqueId;
			target.Assign(sourceClone);
			target.IsNew = true; // Assignment clears this, so need to set it up.
			ExternallyReferencedLevel.FixParentRefsOfKids(target);
		}

		#region serialization

		#region non-persistable web signs

		[XmlIgnore]
		public virtual IEnumerable<WebSign> WebSigns { get { return _webSigns.Values; } }

		/// <summary>
		/// Null counts as empty, so every current sign is removed. Example: current {A, B} and new
		/// {B', C}, where B' is not equal to B. A clone of C is added, A is removed, then B is
		/// removed and a clone of B' is added.
		/// </summary>
		public virtual void SetWebSigns(IDictionary<string, WebSign> newWebSigns)
		{
		    newWebSigns = newWebSigns ?? new Dictionary<string, WebSign>();
			var addedWebSigns = from x in newWebSigns where !_webSigns.ContainsKey(x.Key) select x.Value;
			// Materialized with ToList because RemoveWebSign edits _webSigns while this query
			// would still be enumerating it. The other two queries enumerate newWebSigns and stay
			// lazy, so the modified check runs after the adds and removes.
			var removedWebSigns = (from x in _webSigns where !newWebSigns.ContainsKey(x.Key) select x.Value).ToList();
			var modifiedWebSigns = from x in newWebSigns where _webSigns.ContainsKey(x.Key) && !_webSigns[x.Key].Equals(x.Value) select x.Value;
			foreach (var webSign in addedWebSigns) {
				AddWebSign((WebSign)webSign.Clone());
			}
			foreach (var webSign in removedWebSigns) {
				RemoveWebSign(webSign);
			}
			foreach (var webSign in modifiedWebSigns) {
				// Looks the old sign up by Alias, so each key in newWebSigns must equal its sign's
				// alias.
				RemoveWebSign(_webSigns[webSign.Alias]);
				AddWebSign((WebSign)webSign.Clone());
			}
		}

		/// <summary>
		/// A sign whose alias already exists is ignored. If a descendant channel has the sign's
		/// PlayerId, it gets a "Company" id reference, which RemoveWebSign later deletes.
		/// </summary>
		public virtual void AddWebSign(WebSign webSign)
		{
			if (!_webSigns.ContainsKey(webSign.Alias))
			{
				var channel = FindDescendentItem(webSign.PlayerId) as BaseLevel;
				if (channel != null)
				{
					AddIdReference(channel, "Company", Name);
				}
				_webSigns.Add(webSign.Alias, webSign);
				MarkChanged("Web signs");
			}
		}

		public virtual void RemoveWebSign(WebSign webSign)
		{
			if (_webSigns.ContainsKey(webSign.Alias))
			{
				var channel = FindDescendentItem(webSign.PlayerId) as BaseLevel;
				if (channel != null)
				{
					DeleteIdReference(channel, "Company", Name);
				}
				_webSigns.Remove(webSign.Alias);
				MarkChanged("Web signs");
			}
		}

		/// <summary>
		/// Returns null for an unknown alias; a null alias makes the dictionary throw
		/// ArgumentNullException.
		/// </summary>
		public virtual WebSign GetWebSign(string alias)
		{
			WebSign webSign = null;
			_webSigns.TryGetValue(alias, out webSign);
			return webSign;
		}
		#endregion

		public virtual SerializableDictionary<string, WebSign> SerializableWebSigns
		{
			get { return new SerializableDictionary<string, WebSign>(_webSigns); }
			// Rebuilds the dictionary without calling AddWebSign, so no id references or change
			// marks are made. A null value leaves the collection empty.
			set {
				_webSigns.Clear();
				if (value != null)
					foreach (var item in (Dictionary<string, WebSign>)value)
						_webSigns.Add(item.Key, item.Value);
			}
		}

		/// <summary>
		/// This property is used by NHibernate to serialize Web Signs
		/// </summary>
		[XmlIgnore]
		public virtual ISet<WebSign> DbSerializableWebSigns
		{
			get
			{
				_dbSerializableWebSigns.Clear();
				foreach (var webSign in _webSigns.Values)
				{
					_dbSerializableWebSigns.Add(webSign);
				}
				return _dbSerializableWebSigns;
			}
			// Keeps the given set and re-keys its signs by Alias; a repeated alias makes
			// Dictionary.Add throw.
			set
			{
				_dbSerializableWebSigns = value;
				_webSigns.Clear();
				if (value != null)
					foreach (var item in value)
						_webSigns.Add(item.Alias, item);
			}
		}
		#endregion

		protected override IList<ILevel> DependentPersistentItems {
			get {
				var dependence = new List<ILevel>(base.DependentPersistentItems);
				// Web signs are saved as items that depend on the company, after the base
				// dependents.
				dependence.AddRange(WebSigns);
				return dependence;
			}
		}

		/// <summary>
		/// Copies the base state, then the staging path through its setter so the search path gets
		/// registered. Web signs come last, keyed by alias and passed to SetWebSigns, which clones
		/// them.
		/// </summary>
		public override void Assign(object source) {
			if (this == source)
				return;
			base.Assign(source);
			var src = (Company)source;

			SerializationFlags = src.SerializationFlags;
			LocalStagingPath = src.LocalStagingPath;
		    ContentManagerVersion = src.ContentManagerVersion;
			var webSigns = new Dictionary<string, WebSign>();
			foreach (var channel in src.WebSigns)
			{
				webSigns.Add(channel.Alias, channel);
			}
			SetWebSigns(webSigns);
		}

	}
}

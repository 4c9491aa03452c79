/*
 * Resolves named variables for a player channel by searching a fixed chain of sources, and stores
 * the runtime variables, resources, cloud labels and culture that feed that chain. Runtime
 * variables live in three scopes: a per-context table, plus global and per-domain (Guid) tables
 * kept on RootContext, which is this instance unless a subclass overrides it. Resources arrive
 * lazily: the first lookup that reaches them raises ResourcesNeeded, and each returned sequence is
 * stored as a numbered layer where lower numbers win. Variable, resource and label writers take
 * _lock, change state, then raise their change event after releasing it. Setting the language
 * variable rebuilds FormatProvider.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using ContentManager.DataModel;
using ContentManager.DataModel.Apps;
using ContentManager.Util;
using Event = ContentManager.DataModel.Event;

namespace ZalvaTro.Download.Context
{
	public class PlayerContext
		: BasicContext
	{
		private readonly Dictionary<string, string> _globalRuntimeVariables = new Dictionary<string, string>(Event.Comparer);
		/// <summary>
		/// Per-domain runtime variables, mapping a domain Guid to a name table that
		/// SetDomainRuntimeVariableValue creates on first write. A channel's domain is its
		/// UniqueId, and a scheduled sign app uses its manifest id.
		/// </summary>
		private readonly Dictionary<Guid, IDictionary<string, string>> _domainRuntimeVariables = new Dictionary<Guid, IDictionary<string, string>>();
		private readonly Dictionary<string, string> _runtimeVariables = new Dictionary<string, string>(Event.Comparer);
		/// <summary>
		/// Resource layers keyed by sequence number, each mapping a row's Key field to the whole
		/// row. SortedDictionary enumerates keys in ascending order, so when a key is in several
		/// layers the lowest sequence number wins.
		/// </summary>
		private readonly SortedDictionary<int, Dictionary<string, Event>> _resources =
		new SortedDictionary<int, Dictionary<string, Event>>();
		private readonly DeploymentAttributes _deploymentAttributes;
		private readonly Dictionary<string, string> _cloudLabels = new Dictionary<string, string>(Event.Comparer);
		private IDictionary<string, string> _overridingVariables;
		private readonly string _sourceChannelId;
		private bool _resourcesFetched;
		/// <summary>
		/// True while ResourcesNeeded handlers run, so any resource lookups they trigger return
		/// not-found instead of raising the event again.
		/// </summary>
		private bool _resourcesRetrievalIsBusy;
		private const string ResourceKey = "Key";
		private const string ResourceValue = "Value";
		protected readonly object _lock = new object();
		private IFormatProvider _formatProvider;

		/// <summary>
		/// Copies only the channel and data helper, plus the deployment attributes and source
		/// channel id when the source is a PlayerContext. This instance's variable tables,
		/// resources and labels start empty.
		/// </summary>
		public PlayerContext(IPlayerContext context)
		: this(context.Channel,
		context.DataHelper,
		(context as PlayerContext)?.DeploymentAttributes,
		(context as PlayerContext)?.SourceChannelId)
		{ }

		public PlayerContext(
		Channel channel,
		IDataLookupHelper dataHelper,
		DeploymentAttributes deploymentAttributes = null,
		string sourceChannelId = null)
		: base(channel, dataHelper)
		{
			_sourceChannelId = ContentManager.Util.Paths.MassageChannelId(sourceChannelId);
			_deploymentAttributes = deploymentAttributes;

		UpdateFormatProvider();
		}

		/// <summary>
		/// A Channel gets a plain PlayerContext and a ScheduledContent goes through
		/// FromScheduledContent. Any other entity gets a BasicContext over a preview machine.
		/// </summary>
		public static IPlayerContext FromEntity(ILevel entity, IDataLookupHelper dataHelper)
		{
			var channel = entity as Channel;
			if (channel != null) return new PlayerContext(channel, dataHelper);

			var scheduledContent = entity as ScheduledContent;
			if (scheduledContent != null) return FromScheduledContent(scheduledContent, dataHelper);

			return new BasicContext(Machine.CreatePreviewMachine(dataHelper), dataHelper);
		}

		/// <summary>
		/// Uses the content's parent channel, or a preview machine placed at its first Location
		/// ancestor when there is no parent channel. The result is wrapped in a
		/// ScheduledContentContext so the content's own variables join lookups, and a null sc
		/// returns the bare PlayerContext.
		/// </summary>
		public static IPlayerContext FromScheduledContent(ScheduledContent sc, IDataLookupHelper dataHelper)
		{
			Channel channel = null;
			if (sc != null)
				channel = sc.FindParentChannel();
			if (channel == null)
			{
				channel = Machine.CreatePreviewMachine(dataHelper);
				if (sc != null)
					channel.Location = sc.FindFirstAncestor<Location>();
			}
			var playerContext = new PlayerContext(channel, dataHelper);
			if (sc == null)
				return playerContext;


			return new ScheduledContentContext(playerContext, sc);
		}

		public virtual PlayerContext RootContext
		{
			get { return this; }
		}

		public override DeploymentAttributes DeploymentAttributes
		{
			get { return _deploymentAttributes; }
		}

		public string SourceChannelId
		{
			get { return _sourceChannelId; }
		}

		/// <summary>
		/// The setter stores a copy using Event.Comparer, so later edits to the caller's dictionary
		/// have no effect. Null turns this source off.
		/// </summary>
		public IDictionary<string, string> OverridingVariables
		{
			get { lock (_lock) return _overridingVariables; }
			set
			{
				lock (_lock)
					_overridingVariables = value == null ? null : new Dictionary<string, string>(value, Event.Comparer);
			}
		}
		public bool TryGetDomainRuntimeVariable(Guid domain, string name, out string value)
		{
			IDictionary<string, string> runtimeVariables;
			if (_domainRuntimeVariables.TryGetValue(domain, out runtimeVariables))
			{
				return runtimeVariables.TryGetValue(name, out value);
			}
			value = null;
			return false;
		}

		private bool TryGetGlobalRuntimeVariable(string name, out string value)
		{
			return _globalRuntimeVariables.TryGetValue(name, out value);
		}

		private void SetGlobalRuntimeVariableValue(string name, string value)
		{
			_globalRuntimeVariables[name] = value;
		}

		public void SetDomainRuntimeVariableValue(Guid domain, string name, string value)
		{
			IDictionary<string, string> runtimeVariables;
			if (!_domainRuntimeVariables.TryGetValue(domain, out runtimeVariables))
				_domainRuntimeVariables[domain] = runtimeVariables = new Dictionary<string, string>(Event.Comparer);
			runtimeVariables[name] = value;
		}

		public void UnsetDomainRuntimeVariableValue(Guid domain, string name)
		{
			IDictionary<string, string> runtimeVariables;
			if (_domainRuntimeVariables.TryGetValue(domain, out runtimeVariables))
			{
				runtimeVariables.Remove(name);
			}
		}

		private void UnsetGlobalRuntimeVariableValue(string name)
		{
			_globalRuntimeVariables.Remove(name);
		}

		public override bool TryGetVariableValue(string name, out string value)
		{
			return TryGetVariableValue(name, null, false, out value);
		}

		/// <summary>
		/// Sources are searched in a fixed priority and the first hit wins: pseudo variables,
		/// runtime variables (local, domain, global), overriding variables, cloud labels, the
		/// tryGetAfterDynamic callback, MainMachine, the base context, deployment attributes and
		/// finally resources. For example, a runtime variable with the same name as a cloud label
		/// hides the label. skipGlobals limits the runtime step to the local table.
		/// </summary>
		public virtual bool TryGetVariableValue(string name, Func<string, string> tryGetAfterDynamic, Boolean skipGlobals,out string value)
		{
			var found = TryGetPseudoVariableValue(name, out value);
			if (found)
				return found;
			found = TryGetAnyRuntimeVariableValue(name, skipGlobals, out value);
			if (found)
				return found;

			found = TryGetOverridingVariableValue(name, out value);
			if (found)
				return found;

			found = TryGetCloudLabelValue(name, out value);
			if (found)
				return found;

			// The callback signals a miss with null, and an empty string counts as found.
			string dynamicCheckValue = tryGetAfterDynamic?.Invoke(name);

			if (dynamicCheckValue != null)
			{
				value = dynamicCheckValue;
				return true;
			}

			if (MainMachine != null)
			{
				found = MainMachine.TryGetVariableValue(name, DataHelper, out value);
				if (found)
					return found;
			}

			found = base.TryGetVariableValue(name, out value);
			if (found)
				return found;

			found = TryGetDeploymentAttributeValue(name, out value);
			if (found)
				return found;

			found = TryGetResourceValue(name, out value);
			return found;
		}

		public override bool TryGetRuntimeVariableValue(string name, out string value)
		{
			lock (_lock)
				return _runtimeVariables.TryGetValue(name, out value);
		}

		/// <summary>
		/// Same as TryGetRuntimeVariableValue only it also checks global and
		/// (if set) domain runtime variables.
		/// </summary>
		public virtual bool TryGetAnyRuntimeVariableValue(string name, Boolean skipGlobals , out string value)
		{
			// A local value shadows a domain value of the same name, and a domain value shadows a
			// global one. With skipGlobals, a local miss returns false at once.
			var found = TryGetRuntimeVariableValue(name, out value);
			if (found || skipGlobals)
				return found;
			if (RootContext != null)
			{
				found = TryGetDomainRuntimeVariableValue(name, out value);
				if (found)
					return found;
					found = RootContext.TryGetGlobalRuntimeVariableValue(name, out value);
			}
			return found;
		}

		public override bool TryGetDomainRuntimeVariableValue(string name, out string value)
		{
			lock (_lock)
			{
				return RootContext.TryGetDomainRuntimeVariable(GetDomain(), name, out value);
			}
		}

		public override bool TryGetGlobalRuntimeVariableValue(string name, out string value)
		{
			lock (_lock)
			{
				if (RootContext == null)
				{
					value = null;
					return false;
				}
				return RootContext.TryGetGlobalRuntimeVariable(name, out value);
			}
		}

		public override void SetRuntimeVariable(string name, string value)
		{
			
				bool previousValueFound;
				string previousValue;
			lock (_lock)
			{
				// The previous value is read across all runtime scopes under the same lock as the
				// write. The event therefore reports what a reader saw just before, and that value
				// may have come from the domain or global scope.
				previousValueFound = TryGetAnyRuntimeVariableValue(name ,false , out previousValue);
				_runtimeVariables[name] = value;
			}
				OnRuntimeVariableSet(new VariableSetEventArgs(name, previousValueFound, previousValue, true, value));
		}

		public sealed override void SetGlobalRuntimeVariable(string name, string value)
		{
			
				bool previousValueFound;
				string previousValue;
			lock (_lock)
			{
				previousValueFound = TryGetAnyRuntimeVariableValue(name, false, out previousValue);
				RootContext.SetGlobalRuntimeVariableValue(name, value);
			}
				OnRuntimeVariableSet(new VariableSetEventArgs(name, previousValueFound, previousValue, true, value));
		}

		public sealed override void SetDomainRuntimeVariable(string name, string value)
		{
			
			bool previousValueFound;
			string previousValue;
			lock (_lock)
			{
			var domain = GetDomain();
			 previousValueFound = TryGetAnyRuntimeVariableValue(name, false, out previousValue);
			 RootContext.SetDomainRuntimeVariableValue(domain, name, value);
			}
			OnRuntimeVariableSet(new VariableSetEventArgs(name, previousValueFound, previousValue, true, value));
		}

		public override void UnsetRuntimeVariable(string name)
		{
				bool previousValueFound;
				string previousValue;

			lock (_lock)
			{
				previousValueFound = TryGetAnyRuntimeVariableValue(name, false, out previousValue);
				_runtimeVariables.Remove(name);
			}
			OnRuntimeVariableSet(new VariableSetEventArgs(name, previousValueFound, previousValue, false, null));
			
		}

		public override Guid GetDomain()
		{
			return Channel.UniqueId;
		}

		public sealed override void UnsetDomainRuntimeVariable(string name)
		{
			bool previousValueFound;
				string previousValue;
			lock (_lock)
			{
				var domain = GetDomain();
				previousValueFound = TryGetAnyRuntimeVariableValue(name,false, out previousValue);
				RootContext.UnsetDomainRuntimeVariableValue(domain, name);
			}
			OnRuntimeVariableSet(new VariableSetEventArgs(name, previousValueFound, previousValue, true, null));
			}

		public override void UnsetGlobalRuntimeVariable(string name)
		{
			bool previousValueFound;
				string previousValue;
			lock (_lock)
			{
				previousValueFound = TryGetAnyRuntimeVariableValue(name, false, out previousValue);
				RootContext.UnsetGlobalRuntimeVariableValue(name);
			}
			OnRuntimeVariableSet(new VariableSetEventArgs(name, previousValueFound, previousValue, false, null));
			}

		public override bool TryGetCloudLabelValue(string name, out string value)
		{
			lock (_lock)
			{
				bool found = _cloudLabels.TryGetValue(name, out value);
				if (!found)
					value = null;
					return found;
			}
		}

		/// <summary>
		/// Software version and platform names are compared case-insensitively under the current
		/// culture and are answered first by TryGetVariableValue. No runtime, overriding or other
		/// source can replace them.
		/// </summary>
		private bool TryGetPseudoVariableValue(string name, out string value)
		{
			bool found;
			if (string.Equals(name, Channel.SystemVariableNameSoftwareVersion, StringComparison.CurrentCultureIgnoreCase))
			{
				found = true;
				value = ContentManager.Util.Forms.ApplicationVersion;
			}
			else if (string.Equals(name, Channel.SystemVariableNamePlatform, StringComparison.CurrentCultureIgnoreCase))
			{
				found = true;
				value = "Windows";
			}
			else
			{
				found = false;
				value = null;
			}
			return found;
		}

		public virtual bool TryGetDeploymentAttributeValue(string name, out string value)
		{
			if (_deploymentAttributes == null)
			{
				value = null;
				return false;
			}
			return _deploymentAttributes.TryGetVariableValue(name, out value);
		}

		public virtual bool TryGetOverridingVariableValue(string name, out string value)
		{
			lock (_lock)
			{
				if (_overridingVariables == null)
				{
					value = null;
					return false;
				}
				return _overridingVariables.TryGetValue(name, out value);
			}
		}

		public override bool TryGetResourceValue(string key, out string value)
		{
			bool resourcesRetrievalIsBusy;
			lock (_lock) resourcesRetrievalIsBusy = _resourcesRetrievalIsBusy;
			// During a ResourcesNeeded callback this returns not-found at once, which prevents
			// recursive fetching.
			if (resourcesRetrievalIsBusy)
			{
				value = null;
				return false;
			}

			SortedDictionary<int, Dictionary<string, Event>> resources;
			lock (_lock)
				resources = _resources;
			// On the first fetch, handlers fill ev.Resources and each inner sequence becomes layer
			// 0, 1, 2 and so on, in the order they are returned. If ev.Resources stays null,
			// nothing is stored and the next lookup asks again.
			if (!_resourcesFetched)
			{
				var ev = new ResourcesNeededEventArgs(this);
				try
				{
					lock (_lock) _resourcesRetrievalIsBusy = true;
					OnResourcesNeeded(ev);
				}
				finally
				{
					lock (_lock) _resourcesRetrievalIsBusy = false;
				}
				if (ev.Resources == null)
				{
					value = null;
					return false;
				}
				var i = 0;
				foreach (var r in ev.Resources)
				{
					UpdateResources(r, i++);
				}
			}
			lock (_lock)
			{
				string language;
				if (!TryGetRuntimeVariableValue(Channel.SystemVariableNameLanguage, out language))
					language = null;
				// With a language set, the plain Value field is never read. For key Title and
				// language fr, the row keyed Title_fr supplies its Value field. If no Title_fr row
				// exists, the row keyed Title supplies its Value_fr field; otherwise the lookup is
				// not found.
				if (!string.IsNullOrEmpty(language))
				{
					var lKey = key + "_" + language;
					Event ev;
					if (TryGetResourceValueInternal(lKey, out ev))
					{
						return ev.TryGetValue(ResourceValue, out value);
					}
					if (TryGetResourceValueInternal(key, out ev))
					{
						return ev.TryGetValue("Value_" + language, out value);
					}
					value = null;
					return false;
				}
				else
				{
					Event ev;
					if (TryGetResourceValueInternal(key, out ev))
					{
						return ev.TryGetValue(ResourceValue, out value);
					}
					value = null;
					return false;
				}
			}
		}
		public Machine MainMachine { get; set; }

		public override IEnumerable<ResourceDataSource> Resources
		{
			get
			{
				var resources = MainMachine?.Resources;
				if (resources == null || !resources.Any())
					resources = base.Resources;
				return resources;
			}
		}

		/// <summary>
		/// Replaces the whole layer for sequenceNumber and marks resources as fetched, even when
		/// the layer is empty. Rows without a Key field are skipped with a warning, and among rows
		/// sharing a key the last one stays.
		/// </summary>
		public override void UpdateResources(IEnumerable<Event> resources, int sequenceNumber)
		{
			lock (_lock)
			{
				if (Logging.IsDebugEnabled)
				{
					Logging.Logger.DebugFormat("UpdateResources for sequence {0}", sequenceNumber);
				}
				_resourcesFetched = true;
				var dictionary = new Dictionary<string, Event>(resources.Count(), Event.Comparer);
				foreach (var resource in resources)
				{
					if (!resource.HasFieldName(PlayerContext.ResourceKey))
					{
						Logging.Logger.Warn("Resource entry doesn't have Key field. Ignoring row.");
						continue;
					}
					dictionary[resource.Value(PlayerContext.ResourceKey)] = resource;
					if (Logging.IsDebugEnabled)
						Logging.Logger.DebugFormat("UpdateResources value={0}", resource.ToString());

				}
				_resources[sequenceNumber] = dictionary;
			}
			OnResourcesChanged(EventArgs.Empty);
		}

		/// <summary>
		/// The caller holds _lock. Layers are scanned in ascending sequence order, and the scan
		/// stops at the first layer that holds the key.
		/// </summary>
		private bool TryGetResourceValueInternal(string key, out Event ev)
		{
			var found = false;
			ev = null;
			foreach (var dictionary in _resources)
			{
				found = dictionary.Value.TryGetValue(key, out ev);
				if (found)
					break;
			}
			return found;
		}

		/// <summary>
		/// Because of the &amp;&amp;, the provider is rebuilt only when the language variable
		/// changes. FormatProviderChanged is raised after the base handling, and only if the
		/// provider object changed.
		/// </summary>
		protected override void OnRuntimeVariableSet(VariableSetEventArgs e)
		{
			var sendFormatProviderChanged = e.IsName(Channel.SystemVariableNameLanguage) && UpdateFormatProvider();
			base.OnRuntimeVariableSet(e);
			if (sendFormatProviderChanged)
				OnFormatProviderChanged(EventArgs.Empty);
		}

		/// <summary>
		/// An empty or whitespace language gives a null provider. A name that CreateSpecificCulture
		/// rejects is logged and also gives null. Returns whether the stored provider changed.
		/// </summary>
		private bool UpdateFormatProvider()
		{
			string language;
			TryGetVariableValue(Channel.SystemVariableNameLanguage, out language);
			IFormatProvider value;

			if (string.IsNullOrWhiteSpace(language))
				value = null;
			else
			{
				try
				{
					value = CultureInfo.CreateSpecificCulture(language);
				}
				catch (Exception ex)
				{
					Logging.Logger.Warn("PlayerContext: Unable to create culture for \"" + language + "\". Ignoring.", ex);
					value = null;
				}
			}

			return SetFormatProvider(value);
		}

		/// <summary>
		/// Compares by reference under the lock, so a null/non-null switch or a different object
		/// returns true and callers raise FormatProviderChanged only then.
		/// </summary>
		private bool SetFormatProvider(IFormatProvider value)
		{
			lock (_lock)
			{
				var result = _formatProvider != value;
				_formatProvider = value;
				return result;
			}
		}

		public override IFormatProvider FormatProvider
		{
			get
			{
				lock (_lock) return _formatProvider;
			}
			set
			{
				if (SetFormatProvider(value))
					OnFormatProviderChanged(EventArgs.Empty);
			}
		}
		
		public FormatTemplate FindTemplateForApp(Guid appId)
		{
			var di = DataHelper as DeploymentData;
			if (di == null || !di.TryGetAppInfo(appId, out var appInfo) || !Guid.TryParse(appInfo.FirstTemplateId, out var id))
				return null;

			return di.FindTemplate(id);
		}

		/// <summary>
		/// Returns the requestedIndex-th (zero-based) scheduled app whose Name or DisplayName
		/// matches appName case-insensitively. With fewer matches it returns the last match, and
		/// actualIndex equals the match count: index 2 with matches A and B gives B and actualIndex
		/// 2. No match gives Guid.Empty and 0.
		/// </summary>
		public Guid FindScheduledApp(string appName, int requestedIndex, out int actualIndex)
		{
			var result = Guid.Empty;
			var currentIndex = 0;
			var di = DataHelper as DeploymentData;
			if (di != null && di.SerializableScheduledAppInfos != null)
			{
				foreach (var info in di.SerializableScheduledAppInfos)
				{
					if (!string.Equals(info.Name, appName, StringComparison.CurrentCultureIgnoreCase) &&
					!string.Equals(info.DisplayName, appName, StringComparison.CurrentCultureIgnoreCase))
						continue;
					result = new Guid(info.Id);
					if (currentIndex >= requestedIndex)
						break;
					currentIndex++;
				}
			}
			actualIndex = currentIndex;
			return result;
		}

		/// <summary>
		/// The template comes from the given playlist, not the data helper. The result is null when
		/// the app or its template id is missing, or when the found item is not a
		/// ScheduledFormatTemplate.
		/// </summary>
		public ScheduledFormatTemplate FindScheduledTemplateForScheduledApp(Guid schAppId, Playlist playlist)
		{
			var di = DataHelper as DeploymentData;
			if (di == null || !di.TryGetScheduledAppInfo(schAppId, out var appInfo) || !Guid.TryParse(appInfo.FirstTemplateId, out var id))
				return null;
			return playlist.FindScheduledContent(id) as ScheduledFormatTemplate;

		}

		/// <summary>
		/// Takes the first app with bar codes that Playlist.IsReaderIdMatch accepts, passing along
		/// the app's IsBarCodeRegularExpression flag.
		/// </summary>
		public FormatTemplate FindTemplateForAppReaderId(string readerId)
		{
			var di = DataHelper as DeploymentData;
			if (di != null && di.SerializableAppInfos != null)
			{
				var appInfo = di.SerializableAppInfos
				.Where(info => info.BarCodes != null)
				.FirstOrDefault(info => Playlist.IsReaderIdMatch(readerId, info.BarCodes, info.IsBarCodeRegularExpression));
				if (appInfo == null || !Guid.TryParse(appInfo.FirstTemplateId, out var id))
					return null;
				return di.FindTemplate(id);
			}
			return null;
		}

		/// <summary>
		/// Replaces the whole label set, and null clears it. CloudLabelsChanged fires after the
		/// lock is released.
		/// </summary>
		public override void UpdateCloudLabels(IDictionary<string, string> cloudLabels)
		{
			lock (_lock)
			{
				IDictionary<string, string> labels = cloudLabels ?? new Dictionary<string, string>();
				if (Logging.IsDebugEnabled)
				{
					Logging.Logger.Debug($"UpdateCloudLabels count={labels.Count}");
				}
				_cloudLabels.Clear();
				foreach (var label in labels)
				{
					_cloudLabels[label.Key] = label.Value;
					if (Logging.IsDebugEnabled)
					{
						Logging.Logger.DebugFormat("UpdateCloudLabels key={0}, value={1}", label.Key, label.Value);
					}
				}
			}
			OnCloudLabelsChanged(EventArgs.Empty);
		}

		/// <summary>
		/// Returns a snapshot copy, so callers cannot change the stored labels.
		/// </summary>
		public override IDictionary<string, string> CloudLabels
		{
			get
			{
				lock (_lock)
				{
					return new Dictionary<string, string>(_cloudLabels);
				}
			}
		}
	}

	/// <summary>
	/// Carries the requesting context to ResourcesNeeded handlers. A handler sets Resources, and
	/// each inner sequence becomes one layer numbered by its position.
	/// </summary>
	public class ResourcesNeededEventArgs : EventArgs
	{
		public ResourcesNeededEventArgs(
			IPlayerContext context)
		{
			Context = context;
		}

		public IPlayerContext Context { get; }

		public IEnumerable<IEnumerable<Event>> Resources { get; set; }
	}
}

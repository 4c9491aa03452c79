/*
 * Wraps another player context so that a scheduled item's own variables, and for a sign app a
 * per-app variable domain, join lookups; other members are forwarded to the wrapped context.
 * Wrappers can nest, and lookups walk inward through ScheduledContentContext links to reach the
 * first PlayerContext. Variable lookups run through that PlayerContext's chain, with the scheduled
 * items' variables inserted just before MainMachine through a callback. Event add and remove
 * accessors register handlers on the wrapped context.
 */
using System;
using System.Collections.Generic;
using ContentManager.DataModel;
using ContentManager.DataModel.Apps;
using ContentManager.Util;

namespace ZalvaTro.Download.Context
{
	public class ScheduledContentContext : IPlayerContext
	{
		private readonly IPlayerContext _innerContext;
		private PlayerContext _innerPlayerContext;

		public ScheduledContentContext(IPlayerContext innerContext, IScheduled scheduledContent)
		{
			_innerContext = innerContext ?? throw new ArgumentNullException("innerContext");
			ScheduledItem = scheduledContent;
		}

		public IScheduled ScheduledItem { get; }

		public TimeSource TimeSource
		{
			get { return _innerContext.TimeSource; }
		}

		public bool TryGetVariableValue(string name, out string value)
		{
			var playerContext = InnerPlayerContext;
			if (playerContext == null)
				return TryGetScheduledContentVariableValue(name, out value);
			// Scheduled items are consulted after the player's runtime, overriding and cloud-label
			// sources but before MainMachine. Without a PlayerContext in the chain, only the
			// scheduled items are searched.
			return playerContext.TryGetVariableValue(name, PlayerContextTryGetAfterDynamic,false, out value);
		}

		public PlayerContext InnerPlayerContext
		{
			get
			{
				// Walks inward through nested wrappers until a PlayerContext is found, then caches
				// it. If the chain ends without one, the cache stays null and the walk repeats on
				// every call.
				if (_innerPlayerContext == null)
				{
					PlayerContext result = null;
					IPlayerContext innerContext = _innerContext;
					do
					{
						var playerContext = innerContext as PlayerContext;
						if (playerContext != null)
						{
							result = playerContext;
						}
						else
						{
							var scContext = innerContext as ScheduledContentContext;
							innerContext = scContext != null ? scContext._innerContext : null;
						}
					} while (innerContext != null && result == null);
					_innerPlayerContext = result;
				}
				return _innerPlayerContext;
			}
		}

		/// <summary>
		/// Adapts to the callback contract: null means a miss, and a found null becomes an empty
		/// string so the PlayerContext still treats it as found.
		/// </summary>
		private string PlayerContextTryGetAfterDynamic(string name)
		{
			string value;
			if (!TryGetScheduledContentVariableValue(name, out value))
				return null;
			return value ?? String.Empty;
		}

		private bool TryGetScheduledContentVariableValue(string name, out string value)
		{
			value = null;
			bool found;
			var playerContext = this;
			// Starts at this wrapper's item and moves inward, so an outer wrapper's item hides an
			// inner item's variable of the same name.
			do
			{
				var scheduler = playerContext.ScheduledItem;
				found = scheduler != null && scheduler.TryGetVariableValue(name,true, out value);
				if (!found)
					playerContext = playerContext._innerContext as ScheduledContentContext;
			} while (playerContext != null && !found);
			return found;
		}

		public bool TryGetRuntimeVariableValue(string name, out string value)
		{
			return _innerContext.TryGetRuntimeVariableValue(name, out value);
		}

		public virtual bool TryGetDomainRuntimeVariableValue(string name, out string value)
		{
			var context = this;
			bool found = false;
			value = null;
			var scheduledSignApp = context.ScheduledItem as ScheduledSignApp;
			// A sign app's own domain, its manifest id, is checked first on the PlayerContext. On
			// a miss, or for other items, the wrapped context's domain lookup applies, so
			// channel-level domain values stay visible.
			if (scheduledSignApp != null)
			{
				var domain = scheduledSignApp.App.Manifest.Id;
				// InnerPlayerContext may be null when the chain holds no PlayerContext.
				var playerContext = InnerPlayerContext;
				found = playerContext != null && playerContext.TryGetDomainRuntimeVariable(domain, name, out value);
			}

			if (!found)
				found = _innerContext.TryGetDomainRuntimeVariableValue(name, out value);
			return found;
		}

		/// <summary>
		/// Sign apps use their manifest id as the domain, and other items use the wrapped context's
		/// domain.
		/// </summary>
		public virtual Guid GetDomain()
		{
			var context = this;
			var scheduledSignApp = context.ScheduledItem as ScheduledSignApp;
			if (scheduledSignApp != null)
				return scheduledSignApp.App.Manifest.Id;
			return _innerContext.GetDomain();
		}
			
		public bool TryGetGlobalRuntimeVariableValue(string name, out string value)
		{
			return _innerContext.TryGetGlobalRuntimeVariableValue(name, out value);
		}

		public bool TryGetResourceValue(string name, out string value)
		{
			return _innerContext.TryGetResourceValue(name, out value);
		}

		public bool TryGetCloudLabelValue(string name, out string value)
		{
			return _innerContext.TryGetCloudLabelValue(name, out value);
		}

		public IEnumerable<ResourceDataSource> Resources
		{
			get { return _innerContext.Resources; }
		}

		public ResourceDataSource FindResourceByName(string name)
		{
			return _innerContext.FindResourceByName(name);
		}

		public Content FindContentByName(string name)
		{
			// DataHelper belongs to the wrapped context, so its lookup is tried before the wrapped
			// context's own FindContentByName.
			return DataHelper?.FindContentByName(name) ?? _innerContext.FindContentByName(name);
		}

		public void UpdateResources(IEnumerable<ContentManager.DataModel.Event> resources, int sequenceNumber)
		{
			_innerContext.UpdateResources(resources, sequenceNumber);
		}

		public void UpdateCloudLabels(IDictionary<string, string> cloudLabels)
		{
			_innerContext.UpdateCloudLabels(cloudLabels);
		}

		public IDictionary<string, string> CloudLabels
		{
			get { return _innerContext.CloudLabels; }
		}

		public IDictionary<string, object> Objects
		{
			get { return _innerContext.Objects; }
		}

		public ContextStorage Storage
		{
			get { return _innerContext.Storage; }
		}

		public Channel Channel
		{
			get { return _innerContext.Channel; }
		}

		public IDataLookupHelper DataHelper
		{
			get { return _innerContext.DataHelper; }
		}

		public DeploymentAttributes DeploymentAttributes
		{
			get { return _innerContext.DeploymentAttributes; }
		}

		public event EventHandler<ResourcesNeededEventArgs> ResourcesNeeded
		{
			add { _innerContext.ResourcesNeeded += value; }
			remove { _innerContext.ResourcesNeeded -= value; }
		}


		public void SetRuntimeVariable(string name, string value)
		{
			_innerContext.SetRuntimeVariable(name, value);
		}

		public virtual void SetGlobalRuntimeVariable(string name, string value)
		{
			_innerContext.SetGlobalRuntimeVariable(name, value);
		}

		public virtual void SetDomainRuntimeVariable(string name, string value)
		{
			// A sign app's domain variables go to its own table on the root (see GetDomain), which
			// its reads check first.
			var playerContext = ScheduledItem is ScheduledSignApp ? InnerPlayerContext : null;
			if (playerContext == null)
			{
				_innerContext.SetDomainRuntimeVariable(name, value);
				return;
			}
			// The previous value comes from this wrapper's domain lookup, which may fall back to
			// the wrapped context's domain. The change is announced through the PlayerContext's
			// related-context notification, not through the wrapped context's setter.
			var previousValueFound = TryGetDomainRuntimeVariableValue(name, out var previousValue);
			playerContext.RootContext.SetDomainRuntimeVariableValue(GetDomain(), name, value);
			playerContext.OnRelatedContextRuntimeVariableSet(this, new VariableSetEventArgs(name, previousValueFound, previousValue, true, value));
		}

		public bool ToggleRuntimeVariable(string name)
		{
			return _innerContext.ToggleRuntimeVariable(name);
		}

		/// <summary>
		/// Forwarded as is, without the sign-app domain handling that SetDomainRuntimeVariable and
		/// UnsetDomainRuntimeVariable apply.
		/// </summary>
		public bool ToggleDomainRuntimeVariable(string name)
		{
			return _innerContext.ToggleDomainRuntimeVariable(name);
		}

		public bool ToggleGlobalRuntimeVariable(string name)
		{
			return _innerContext.ToggleGlobalRuntimeVariable(name);
		}

		public void UnsetRuntimeVariable(string name)
		{
			_innerContext.UnsetRuntimeVariable(name);
		}

		public void UnsetGlobalRuntimeVariable(string name)
		{
			_innerContext.UnsetGlobalRuntimeVariable(name);
		}

		public void UnsetDomainRuntimeVariable(string name)
		{
			// As in SetDomainRuntimeVariable, a sign app's value is removed from its own table.
			var playerContext = ScheduledItem is ScheduledSignApp ? InnerPlayerContext : null;
			if (playerContext == null)
			{
				_innerContext.UnsetDomainRuntimeVariable(name);
				return;
			}
			var previousValueFound = TryGetDomainRuntimeVariableValue(name, out var previousValue);
			playerContext.RootContext.UnsetDomainRuntimeVariableValue(GetDomain(), name);
			playerContext.OnRelatedContextRuntimeVariableSet(this, new VariableSetEventArgs(name, previousValueFound, previousValue, true, null));
		}

		/// <summary>
		/// Handlers are attached to the wrapped context's event, and this wrapper keeps no handler
		/// list of its own.
		/// </summary>
		public event EventHandler<VariableSetEventArgs> RuntimeVariableSet
		{
			add { _innerContext.RuntimeVariableSet += value; }
			remove { _innerContext.RuntimeVariableSet -= value; }
		}

		public event EventHandler ResourcesChanged
		{
			add { _innerContext.ResourcesChanged += value; }
			remove { _innerContext.ResourcesChanged -= value; }
		}

		public event EventHandler CloudLabelsChanged
		{
			add { _innerContext.CloudLabelsChanged += value; }
			remove { _innerContext.CloudLabelsChanged -= value; }
		}

		public virtual IFormatProvider FormatProvider
		{
			get { return _innerContext.FormatProvider; }
			set { _innerContext.FormatProvider = value; }
		}

		public event EventHandler FormatProviderChanged
		{
			add { _innerContext.FormatProviderChanged += value; }
			remove { _innerContext.FormatProviderChanged -= value; }
		}

		public IEnumerable<CustomFont> GetCustomFonts()
		{
			return _innerContext.GetCustomFonts();
		}
	}
}

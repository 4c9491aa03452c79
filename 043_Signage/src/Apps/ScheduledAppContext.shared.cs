/*
 * A player context for a scheduled app that layers the app's channel, deployment data and child
 * storage over the context the app was scheduled from. Lookups for variables, resources, content,
 * fonts and cloud labels try this app's own sources first and then fall back to the parent
 * context. Nested apps form a chain: each app context's parent is a ScheduledContentContext whose
 * InnerPlayerContext may itself be another app context. The runtime-variable and domain lookups
 * walk that chain outward until they reach a non-app context. Runtime variable changes pass in
 * both directions between this context and the enclosing app context, through a subscription that
 * Dispose removes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ContentManager.DataModel;
using ContentManager.DataModel.Apps;
using ZalvaTro.Download.Context;

namespace Signage.Apps {
	public class ScheduledAppContext : PlayerContext, IDisposable {
		private PlayerContext _rootContext;

		public ScheduledAppContext(IPlayerContext parentContext, ScheduledSignApp schApp, Channel appPlayer, DeploymentData appDeploymentData)
			: base(new ScheduledContentContext(parentContext, schApp)) {
			Player = appPlayer;
			ScheduledApp = schApp;
			DeploymentData = appDeploymentData;
			ParentContext = parentContext;
			// Storage is a child of the parent's storage, keyed by the app's SerializableUniqueId,
			// so Objects is scoped to this app. ParentAppContext is set only when the parent is a
			// ScheduledContentContext, and only in that case is the change handler attached.
			Storage = parentContext.Storage.GetChildStorage(schApp.SerializableUniqueId);

			if (ParentContext is ScheduledContentContext scc) {
				ParentAppContext = scc.InnerPlayerContext;
			}

			if (ParentAppContext != null) {
				ParentAppContext.RuntimeVariableSet += ParentAppContext_RuntimeVariableSet;
			}
		}

		private PlayerContext ParentAppContext { get; set; }

		/// <summary>
		/// Passes a change made in the enclosing app context down to this one.
		/// </summary>
		private void ParentAppContext_RuntimeVariableSet(object sender, VariableSetEventArgs e) {
			base.OnRelatedContextRuntimeVariableSet(sender, e);
		}

		public override IDataLookupHelper DataHelper {
			get {
				return DeploymentData;
			}
		}

		public DeploymentData DeploymentData { get; }

		/// <summary>
		/// Lookup order is runtime values (the app chain, then domain and global values),
		/// overriding values, the parent's cloud labels, the channel's variables, the parent's
		/// variables, and last the base lookup. The base lookup is given true for skipGlobals
		/// because the first step already covered globals whenever they were wanted.
		/// </summary>
		public override bool TryGetVariableValue(string name, Func<string, string> tryGetAfterDynamic, bool skipGlobals, out string value) {
			if (TryGetAnyRuntimeVariableValue(name, skipGlobals, out value)){
				return true;
			}

			if (TryGetOverridingVariableValue(name, out value)) {
				return true;
			}

			if (ParentContext != null && ParentContext.TryGetCloudLabelValue(name, out value)) {
				return true;
			}

			if (Player != null && Player.TryGetVariableValue(name, null, out value)) {
				return true;
			}

			if (ParentContext != null) {
				// Format Vars can require evaluation at each node
				if (ParentContext.TryGetVariableValue(name, out value)) {
					return true;
				}
			}

			return base.TryGetVariableValue(name, tryGetAfterDynamic, true, out value);
		}

		public override IDictionary<string, object> Objects {
			get {
				return Storage.Objects;
			}
		}

		/// <summary>
		/// Handles a change from a related context and forwards it outward to the enclosing app
		/// context as well.
		/// </summary>
		public override void OnRelatedContextRuntimeVariableSet(object sender, VariableSetEventArgs e) {
			base.OnRelatedContextRuntimeVariableSet(sender, e);
			ParentAppContext?.OnRelatedContextRuntimeVariableSet(sender, e);
		}

		/// <summary>
		/// Walks inward through app contexts until it reaches a context that is not a
		/// ScheduledAppContext. For app A nested in app B inside channel context C, the walk is A,
		/// B, C, and C is cached. If any parent is not a ScheduledContentContext, the walk ends at
		/// null, which is not cached, so the walk repeats on every read.
		/// </summary>
		public override PlayerContext RootContext {
			get {
				if (_rootContext == null) {
					PlayerContext bottom = this;

					while (bottom is ScheduledAppContext sac) {
						bottom = (sac.ParentContext as ScheduledContentContext)?.InnerPlayerContext;
					}

					_rootContext = bottom;
				}

				return _rootContext;
			}
		}

		private IPlayerContext ParentContext { get; }
		public Channel Player { get; }
		private ScheduledSignApp ScheduledApp { get; }

		/// <summary>
		/// Builds a new list on each read, with the channel's resources ahead of the base
		/// resources.
		/// </summary>
		public override IEnumerable<ResourceDataSource> Resources {
			get {
				List<ResourceDataSource> collection = new List<ResourceDataSource>();

				if (Player?.Resources != null) {
					collection.AddRange(Player.Resources);
				}

				if (base.Resources != null) {
					collection.AddRange(base.Resources);
				}

				return collection;
			}
		}

		/// <summary>
		/// Notifies the enclosing app context before raising this context's own event.
		/// </summary>
		protected override void OnRuntimeVariableSet(VariableSetEventArgs e) {
			ParentAppContext?.OnRelatedContextRuntimeVariableSet(this, e);

			base.OnRuntimeVariableSet(e);
		}

		/// <summary>
		/// Order: each app context's own runtime values, innermost first, then the first non-app
		/// context, then domain values, then globals. skipGlobals leaves out the domain and global values.
		/// </summary>
		public override bool TryGetAnyRuntimeVariableValue(string name, bool skipGlobals, out string value) {
			var result = false;
			value = null;

			IPlayerContext context = this;

			while (context is ScheduledAppContext sac) {
				result = context.TryGetRuntimeVariableValue(name, out value);
				if (result) return true;

				context = (sac.ParentContext as ScheduledContentContext)?.InnerPlayerContext;
			} // while

			// At this point context is the first non-app context in the chain, or null if the
			// chain broke.
			if (context != null) {
				result = context.TryGetRuntimeVariableValue(name, out value);
				if (result) return true;
			}

			// Domain and global values are skipped entirely when there is no root context.
			if (RootContext != null && !skipGlobals) {
				result = TryGetDomainRuntimeVariableValue(name, out value);
				if (result) return result;

				result = RootContext.TryGetGlobalRuntimeVariableValue(name, out value);
				return result;
			}

			return result;
		}

		/// <summary>
		/// Uses each context's GetDomain as the key into the root's domain store, starting with
		/// this app and moving outward. The first domain that holds the name wins. The final
		/// non-app context is also checked, and after it the loop stops because the cast to
		/// ScheduledAppContext yields null.
		/// </summary>
		public override bool TryGetDomainRuntimeVariableValue(string name, out string value) {
			var result = false;
			value = null;

			PlayerContext context = this;
			if (RootContext != null) {
				while (!result && context != null) {
					Guid domain = context.GetDomain();
					result = RootContext.TryGetDomainRuntimeVariable(domain, name, out value);

					if (!result) {
						context = (context as ScheduledAppContext)?.ParentContext is ScheduledContentContext scc
							? scc.InnerPlayerContext
							: null;
					}
				}
			}

			return result;
		}

		/// <summary>
		/// The app manifest's Id, or Guid.Empty when the manifest is null.
		/// </summary>
		public override Guid GetDomain() {
			return ScheduledApp.App.Manifest?.Id ?? Guid.Empty;
		}

		public override IDictionary<string, string> CloudLabels {
			get {
				return ParentContext != null
					? ParentContext.CloudLabels
					: base.CloudLabels;
			}
		}

		/// <summary>
		/// The label match ignores case, and the first match wins, so a channel resource hides a
		/// base resource that has the same label. Only when no match is found is the parent asked.
		/// </summary>
		public override ResourceDataSource FindResourceByName(string name) {
			ResourceDataSource result = Resources?.FirstOrDefault(x =>
				string.Equals(name, x.Label, StringComparison.InvariantCultureIgnoreCase)
			);

			if (result == null) {
				result = ParentContext.FindResourceByName(name);
			}

			return result;
		}

		public override Content FindContentByName(string name) {
			return base.FindContentByName(name) ?? ParentContext.FindContentByName(name);
		}

		/// <summary>
		/// Channel fonts come first, followed by the parent's fonts, or the base fonts when there
		/// is no parent.
		/// </summary>
		public override IEnumerable<CustomFont> GetCustomFonts() {
			var collection = new List<CustomFont>();

			Player?.CollectAllFonts(collection);

			collection.AddRange(ParentContext?.GetCustomFonts() ?? base.GetCustomFonts());

			return collection;
		}

		#region IDisposable Support
		public bool IsDisposed { get; private set; }

		public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		~ScheduledAppContext() {
			Dispose(false);
		}

		/// <summary>
		/// The IsDisposed guard makes repeated calls do nothing. The finalizer path passes false
		/// and so leaves the parent subscription in place.
		/// </summary>
		private void Dispose(bool disposing) {
			if (IsDisposed) {
				return;
			}

			IsDisposed = true;

			if (disposing && ParentAppContext != null) {
				ParentAppContext.RuntimeVariableSet -= ParentAppContext_RuntimeVariableSet;
			}
		}
		#endregion IDisposable Support
	}
}

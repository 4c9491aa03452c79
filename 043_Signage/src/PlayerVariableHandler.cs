/*
 * Routes variable writes, unsets and toggles to the shared IPlayerContext at three scopes: plain
 * runtime, domain and global. The persistent variants first change the context through the
 * matching plain method and then raise SetPersistentVariableReceived or
 * UnsetPersistentVariableReceived. Their Domain label picks the scope:
 * PlaylistPlayer.RuntimeVariablesKey, the context's current GetDomain() value, or
 * PlaylistPlayer.GlobalVariablesKey. The persistent toggles chain three steps (toggle, read back,
 * persistent set), so the event carries the value read from the context after the toggle.
 * SetVariableProperties layers a JSON property merge on top of the runtime setter.
 */
using System;
using System.Collections.Generic;
using ContentManager.Util;
using ZalvaTro.Download.Context;
using static Logging;
using Signage.PersistentVariables;
using Signage.Playlists;

namespace Signage {
	public class PlayerVariableHandler {
		/// <summary>
		/// Every operation goes through this context; the handler keeps no variable values of its
		/// own.
		/// </summary>
		IPlayerContext _context;
		public PlayerVariableHandler(IPlayerContext context) {
			_context = context;
		}

		/// <summary>
		/// Raised only after the value has been written to the context; args carry Key, Value and
		/// the scope's Domain label.
		/// </summary>
		public event EventHandler<PersistentVariableEventArgs> SetPersistentVariableReceived;
		protected virtual void OnSetPersistentVariableReceived(PersistentVariableEventArgs e) {
			SetPersistentVariableReceived?.Invoke(this, e);
		}

		/// <summary>
		/// Unset events carry only Key and Domain; Value is left at its default.
		/// </summary>
		public event EventHandler<PersistentVariableEventArgs> UnsetPersistentVariableReceived;
		protected virtual void OnUnsetPersistentVariableReceived(PersistentVariableEventArgs e) {
			UnsetPersistentVariableReceived?.Invoke(this, e);
		}

		/// <summary>
		/// Setters and unsetters here return true unconditionally, whatever the context did; only
		/// the Toggle methods pass on a result from the context.
		/// </summary>
		public bool SetVariable(string name, string value) {
			_context.SetRuntimeVariable(name, value);
			return true;
		}

		public bool SetGlobalVariable(string name, string value) {
			_context.SetGlobalRuntimeVariable(name, value);
			return true;
		}

		public bool SetDomainVariable(string name, string value) {
			_context.SetDomainRuntimeVariable(name, value);
			return true;
		}

		/// <summary>
		/// Starts from the variable's current text, or from "{}" when TryGetVariableValue fails or
		/// yields only whitespace. It hands that text with keyValues to JsonUtil.UpdateProperties
		/// and writes the returned string back at runtime scope. For example, a never-set variable
		/// merged with one key starts from "{}". An empty keyValues still rewrites the variable.
		/// </summary>
		public bool SetVariableProperties(string name, Dictionary<string, string> keyValues) {
			string propertiesJson;
			if(
				!_context.TryGetVariableValue(name, out propertiesJson) ||
				string.IsNullOrWhiteSpace(propertiesJson)
			) {
				propertiesJson = "{}";
			}

			propertiesJson = ContentManager.Util.JsonUtil.UpdateProperties(propertiesJson, keyValues);
			// Note: return value of SetVariable is constant, so we don't need a var for checking it:
			return SetVariable(name, propertiesJson);
		}

		#region Persistent Variables
		/// <summary>
		/// The context is written before the event is raised; plain runtime variables are labelled
		/// with PlaylistPlayer.RuntimeVariablesKey.
		/// </summary>
		public bool SetPersistentVariable(string name, string value) {
			SetVariable(name, value);

			var args = new PersistentVariableEventArgs {
				Key = name,
				Value = value,
				Domain = PlaylistPlayer.RuntimeVariablesKey,
			};
			OnSetPersistentVariableReceived(args);

			return true;
		}

		/// <summary>
		/// The domain label is read from the context at call time, so the event names whichever
		/// domain is current then.
		/// </summary>
		public bool SetPersistentDomainVariable(string name, string value) {
			SetDomainVariable(name, value);

			var args = new PersistentVariableEventArgs {
				Key = name,
				Value = value,
				Domain = _context.GetDomain(),
			};
			OnSetPersistentVariableReceived(args);

			return true;
		}

		public bool SetPersistentGlobalVariable(string name, string value) {
			SetGlobalVariable(name, value);

			var args = new PersistentVariableEventArgs {
				Key = name,
				Value = value,
				Domain = PlaylistPlayer.GlobalVariablesKey,
			};
			OnSetPersistentVariableReceived(args);

			return true;
		}

		/// <summary>
		/// Uses the same Domain label as the matching persistent setter, so subscribers can pair
		/// set and unset events by key and domain.
		/// </summary>
		public bool UnsetPersistentVariable(string name) {
			UnsetVariable(name);

			var args = new PersistentVariableEventArgs {
				Key = name,
				Domain = PlaylistPlayer.RuntimeVariablesKey,
			};
			OnUnsetPersistentVariableReceived(args);

			return true;
		}

		public bool UnsetPersistentDomainVariable(string name) {
			UnsetDomainVariable(name);

			var args = new PersistentVariableEventArgs {
				Key = name,
				Domain = _context.GetDomain(),
			};
			OnUnsetPersistentVariableReceived(args);

			return true;
		}

		public bool UnsetPersistentGlobalVariable(string name) {
			UnsetGlobalVariable(name);

			var args = new PersistentVariableEventArgs {
				Key = name,
				Domain = PlaylistPlayer.GlobalVariablesKey,
			};
			OnUnsetPersistentVariableReceived(args);

			return true;
		}

		/// <summary>
		/// Succeeds only if the toggle succeeds, the toggled value can be read back, and the
		/// persistent set returns true. &amp;&amp; stops at the first failure, so no event is
		/// raised then. The read-back value is written again by SetPersistentVariable, which is the
		/// step that publishes it. Any of the three failures logs the error below and returns
		/// false.
		/// </summary>
		public bool TogglePersistentVariable(string name) {
			bool success = false;

			string value;
			if(
				ToggleVariable(name) &&
				_context.TryGetRuntimeVariableValue(name, out value) &&
				SetPersistentVariable(name, value)
			) {
				success = true;
			}

			if(!success) {
				Logger.Error("Failed to toggle persisted variable " + name + " because its runtime variable analog couldn't be toggled.");
			}

			return success;
		}

		/// <summary>
		/// Same three-step chain as TogglePersistentVariable, using the domain-scope toggle,
		/// read-back and setter.
		/// </summary>
		public bool TogglePersistentDomainVariable(string name) {
			bool success = false;

			string value;
			if(
				ToggleDomainVariable(name) &&
				_context.TryGetDomainRuntimeVariableValue(name, out value) &&
				SetPersistentDomainVariable(name, value)
			) {
				success = true;
			}

			if(!success) {
				Logger.ErrorFormat("Failed to toggle persisted domain variable {0}, because its runtime variable analog couldn't be toggled.", name);
			}

			return success;
		}

		/// <summary>
		/// Same chain again at global scope.
		/// </summary>
		public bool TogglePersistentGlobalVariable(string name) {
			bool success = false;

			string value;
			if(
				ToggleGlobalVariable(name) &&
				_context.TryGetGlobalRuntimeVariableValue(name, out value) &&
				SetPersistentGlobalVariable(name, value)
			) {
				success = true;
			}

			if(!success) {
				Logger.ErrorFormat("Failed to toggle persisted global variable {0}, because its runtime variable analog couldn't be toggled.", name);
			}

			return success;
		}
		#endregion

		/// <summary>
		/// Unlike the setters, the toggles return the context's own result, which the persistent
		/// toggles use to decide whether to continue.
		/// </summary>
		public bool ToggleVariable(string name) {
			return _context.ToggleRuntimeVariable(name);
		}

		public bool ToggleDomainVariable(string name) {
			return _context.ToggleDomainRuntimeVariable(name);
		}

		public bool ToggleGlobalVariable(string name) {
			return _context.ToggleGlobalRuntimeVariable(name);
		}

		public bool UnsetVariable(string name) {
			_context.UnsetRuntimeVariable(name);
			return true;
		}

		public bool UnsetGlobalVariable(string name) {
			_context.UnsetGlobalRuntimeVariable(name);
			return true;
		}

		public bool UnsetDomainVariable(string name) {
			_context.UnsetDomainRuntimeVariable(name);
			return true;
		}
	}
}

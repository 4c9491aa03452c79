/*
 * Defines a click behavior that stores a script, a flag for sending it over multicast, and
 * optional remote properties holding a condition expression. Each setter goes through
 * ProcessChange with a display label. Assign copies all three values and clones the remote
 * properties, so the copy does not share the source's instance. Equals adds these fields to the
 * base comparison, and remote properties compare by their condition text.
 */
using System;

using ZalvaTro.Base;

namespace ContentManager.DataModel
{
	[Serializable()]
	public class ExecuteScriptBehavior : InteractiveClickBehavior
	{
		private string _script = String.Empty;
		private bool _isRemote;
		private InteractiveBehaviorRemoteProperties _remoteProperties;

		public ExecuteScriptBehavior()
			: base()
		{
		}

		/// <summary>
		/// None of this class's own fields point at a playlist or content item, so the method
		/// reports success without changing anything; DeleteContent below does the same.
		/// </summary>
		public override bool AdjustReferences(IDataLookupHelper dataHelper, ScheduledContent sourceNode, Playlist sourcePlaylist, Playlist targetPlaylist)
		{
			return true;
		}

		[ExternalProperty("property_script")]
		public virtual string Script
		{
			get { return _script; }
			set { ProcessChange(ref _script, value, "Script"); }
		}

		public virtual bool IsRemote
		{
			get { return _isRemote; }
			set { ProcessChange(ref _isRemote, value, "Is sent over multicast"); }
		}

		public virtual InteractiveBehaviorRemoteProperties RemoteProperties
		{
			get { return _remoteProperties; }
			set { ProcessChange(ref _remoteProperties, value, "Remote properties"); }
		}

		public override string ToString()
		{
			return "Execute script";
		}

		public override string ToString(IDataLookupHelper dataHelper)
		{
			return ToString();
		}

		public override string ToString(ScheduledContent sourceScheduledItem, ScheduledContent targetScheduledItem)
		{
			return ToString();
		}

		/// <summary>
		/// Runs the base copy first and casts afterwards, so a source of another type throws
		/// InvalidCastException after the base part is already copied. A null RemoteProperties
		/// stays null through the conditional Clone call.
		/// </summary>
		public override void Assign(object source)
		{
			if (this == source)
				return;

			base.Assign(source);
			var other = (ExecuteScriptBehavior)source;
			this.Script = other.Script;
			this.IsRemote = other.IsRemote;
			this.RemoteProperties = (InteractiveBehaviorRemoteProperties)other.RemoteProperties?.Clone();
		}

		public override bool DeleteContent(string contentId)
		{
			return true;
		}

		public override bool Equals(object obj)
		{
			if (!base.Equals(obj))
				return false;
			var other = obj as ExecuteScriptBehavior;
			if (other == null)
				return false;

			return Script == other.Script &&
					IsRemote == other.IsRemote &&
					EqualsHelpers.ObjectEquals(RemoteProperties, other.RemoteProperties);
		}

		/// <summary>
		/// Every instance of this type hashes alike whatever its fields hold, so equal objects
		/// always get equal hashes.
		/// </summary>
		public override int GetHashCode()
		{
			return this.GetType().GetHashCode();
		}
	}

	[Serializable()]
	public class InteractiveBehaviorRemoteProperties : ICloneable
	{
		private string _conditionExpr;

		public InteractiveBehaviorRemoteProperties()
		{
		}

		public virtual string ConditionExpr
		{
			get { return _conditionExpr; }
			set { _conditionExpr = value; }
		}

		public override bool Equals(object obj)
		{
			var other = obj as InteractiveBehaviorRemoteProperties;
			if (other == null)
				return false;
			return Text.StringsMatch(ConditionExpr, other.ConditionExpr, StringComparison.CurrentCulture);
		}

		public override int GetHashCode()
		{
			// Null and empty expressions both hash to 0.
			if (!String.IsNullOrEmpty(_conditionExpr))
				return _conditionExpr.GetHashCode();
			return 0;
		}

		public object Clone()
		{
			return new InteractiveBehaviorRemoteProperties
				{
					ConditionExpr = ConditionExpr,
				};
		}
	}
}

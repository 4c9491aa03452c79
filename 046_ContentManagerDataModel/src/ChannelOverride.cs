/*
 * Holds one channel's override: a channel id, an optional end time and a case-insensitive variable
 * map. It supports value equality and copying through Assign. Clone builds a new instance and runs
 * Assign on it. XML reads and writes the variables through SerializableVariables, while JSON uses
 * Variables.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using System.Xml.Serialization;
using ContentManager.Util;
using ZalvaTro.Base;

namespace ContentManager.DataModel {
	[Serializable]
	public class ChannelOverride : ICloneable {
		#region Properties

		public string ChannelId { get; set; }

		private DateTime? _endDateTime;
		public DateTime? EndDateTime {
			get => _endDateTime;
			set {
				// DateTime.MinValue is stored as null, so a MinValue input and a missing end time
				// compare equal in Equals.
				_endDateTime = value == DateTime.MinValue ? null : value;
			}
		}

		[XmlIgnore]
		public virtual IDictionary<string, string> Variables { get; set; }

		[XmlElement("Variables")]
		[JsonIgnore]
		public virtual SerializableDictionary<string, string> SerializableVariables {
			get {
				// Builds a fresh copy on each read, so edits to the returned dictionary don't
				// reach Variables.
				return Variables == null ? null : new SerializableDictionary<string, string>(Variables);
			}
			set {
				// Rebuilt with CurrentCultureIgnoreCase, so keys that differ only in case collide
				// on load.
				Variables = value == null ? null : new Dictionary<string, string>(value, StringComparer.CurrentCultureIgnoreCase);
			}
		}
		#endregion

	  #region Logic

    public virtual void Assign(ChannelOverride source) {
      ChannelId    = source.ChannelId;
      _endDateTime = source.EndDateTime;
      Variables    = source.Variables == null ? null : new Dictionary<string, string>(source.Variables, StringComparer.CurrentCultureIgnoreCase);
    }

		#endregion

		public override int GetHashCode()
		{
			// Empty and null ids give the same hash, and Variables take no part in the hash.
			var channelId = string.IsNullOrEmpty(ChannelId) ? null : ChannelId;
			return _endDateTime.HasValue ?
				HashHelper.GetHashCode(channelId, _endDateTime.Value) :
				(channelId?.GetHashCode() ?? 0);
		}

		public override bool Equals(object obj)
		{
			return Equals(this, obj as ChannelOverride);
		}

		public static bool Equals(ChannelOverride over1, ChannelOverride over2)
		{
			// Two nulls are equal, and one null against a non-null is not.
			return (over1 == null && over2 == null) ||
				(over1 != null && over2 != null &&
					Paths.AreChannelIdsEqual(over1.ChannelId, over2.ChannelId) &&
					over1.EndDateTime == over2.EndDateTime &&
					CollectionsUtil.DictsMatch(over1.Variables, over2.Variables)
				);
		}

		#region ICloneable Members

		public object Clone() {
			var clone = new ChannelOverride();
			clone.Assign(this);
			return clone;
		}

		#endregion ICloneable Members
	}
}

/*
 * Defines the abstract Rule base, which holds a QueryContainer of arguments, and SlotTopperRule,
 * which adds a triggering event, a level filter, a minimum amount and the Guid targets of a
 * navigation. Each typed property setter goes through ProcessChange, while the Serializable*
 * string twins are the members XmlSerializer reads and writes; their setters assign the fields
 * directly. AdjustReferences rewrites the Guid targets through an id map, Assign copies one rule
 * onto another, and Equals and GetHashCode cover the base arguments plus every SlotTopperRule
 * field. ToString(ScheduledFormatTemplate) turns the rule into a readable sentence by looking up
 * target names in the template's tree.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using ContentManager.DataModel;
using ContentManager.Util;
using ZalvaTro.Base;

namespace ContentManager.DataModel
{
	[Serializable()]
	public class SlotTopperRule : Rule
	{
		private SlotTopperRuleEvent _ruleEvent;
		/// <summary>
		/// Free-text level filter; the description skips it when it is null, empty or exactly
		/// "Any".
		/// </summary>
		private string _levels;
		/// <summary>
		/// Treated as hundredths by the description, which divides by 100 before currency
		/// formatting, so 150000 reads as 1,500.00 in the current culture's currency.
		/// </summary>
		private long _minimumValue;
		private SlotTopperNavigationType _navigationType;
		/// <summary>
		/// Guid.Empty in these five target fields means no target; it serializes as an empty string
		/// and reads back from null or empty text.
		/// </summary>
		private Guid _templateId;
		private Guid _contentUniqueTemplateId;
		private Guid _regionId;
		private Guid _contentId;
		private Guid _channelId;

		#region Public Properties

		[XmlIgnore()]
		public virtual SlotTopperRuleEvent RuleEvent
		{
			get
			{
				return _ruleEvent;
			}
			set
			{
				ProcessChange(ref _ruleEvent, value, "Slot topper rule event");
			}
		}

		[XmlElement("RuleEvent")]
		public virtual string SerializableRuleEvent
		{
			get
			{
				return RuleEvent.ToString();
			}
			set
			{
				// Assigns the field directly rather than through RuleEvent, so reading XML does
				// not call ProcessChange; JackpotHit is the third argument handed to
				// EnumUtils.Convert.
				_ruleEvent = EnumUtils.Convert(this, value, SlotTopperRuleEvent.JackpotHit);
			}
		}

		public virtual string Levels
		{
			get
			{
				return _levels;
			}
			set
			{
				ProcessChange(ref _levels, value, "Slot topper rule levels");
			}
		}

		public virtual long MinimumValue
		{
			get
			{
				return _minimumValue;
			}
			set
			{
				ProcessChange(ref _minimumValue, value, "Slot topper rule minimum value");
			}
		}

		[XmlIgnore()]
		public virtual SlotTopperNavigationType NavigationType
		{
			get
			{
				return _navigationType;
			}
			set
			{
				ProcessChange(ref _navigationType, value, "Slot topper rule navigation type");
			}
		}

		[XmlElement("NavigationType")]
		public virtual string SerializableNavigationType
		{
			get
			{
				return NavigationType.ToString();
			}
			set
			{
				_navigationType = EnumUtils.Convert(this, value, SlotTopperNavigationType.PlayContent);
			}
		}

		[XmlIgnore()]
		public virtual Guid TemplateId
		{
			get
			{
				return _templateId;
			}
			set
			{
				ProcessChange(ref _templateId, value, "Slot topper rule template");
			}
		}

		[XmlElement("TemplateId")]
		public virtual string SerializableTemplateId
		{
			get
			{
				// Guid.Empty is written as an empty string rather than as all zeros, and the
				// setter below maps null or empty text back to Guid.Empty.
				if (_templateId != Guid.Empty)
				{
					return _templateId.ToString();
				}
				return string.Empty;
			}
			set
			{
				// Non-empty text that is not a valid Guid makes the Guid constructor throw
				// FormatException, so a bad TemplateId element fails deserialization.
				_templateId = (!string.IsNullOrEmpty(value)) ? new Guid(value) : Guid.Empty;
			}
		}

		[XmlIgnore()]
		public virtual Guid ContentUniqueTemplateId
		{
			get
			{
				return _contentUniqueTemplateId;
			}
			set
			{
				ProcessChange(ref _contentUniqueTemplateId, value, "Slot topper rule unique template ID");
			}
		}

		[XmlElement("ContentUniqueTemplateId")]
		public virtual string SerializableContentUniqueTemplateId
		{
			get
			{
				if (_contentUniqueTemplateId != Guid.Empty)
				{
					return _contentUniqueTemplateId.ToString();
				}
				return string.Empty;
			}
			set
			{
				_contentUniqueTemplateId = (!string.IsNullOrEmpty(value)) ? new Guid(value) : Guid.Empty;
			}
		}

		[XmlIgnore()]
		public virtual Guid RegionId
		{
			get
			{
				return _regionId;
			}
			set
			{
				ProcessChange(ref _regionId, value, "Slot topper rule region");
			}
		}

		[XmlElement("RegionId")]
		public virtual string SerializableRegionId
		{
			get
			{
				if (_regionId != Guid.Empty)
				{
					return _regionId.ToString();
				}
				return string.Empty;
			}
			set
			{
				_regionId = (!string.IsNullOrEmpty(value)) ? new Guid(value) : Guid.Empty;
			}
		}

		[XmlIgnore()]
		public virtual Guid ContentId
		{
			get
			{
				return _contentId;
			}
			set
			{
				ProcessChange(ref _contentId, value, "Slot topper rule content");
			}
		}

		[XmlElement("ContentId")]
		public virtual string SerializableContentId
		{
			get
			{
				if (_contentId != Guid.Empty)
				{
					return _contentId.ToString();
				}
				return string.Empty;
			}
			set
			{
				_contentId = (!string.IsNullOrEmpty(value)) ? new Guid(value) : Guid.Empty;
			}
		}

		[XmlIgnore()]
		public virtual Guid ChannelId
		{
			get
			{
				return _channelId;
			}
			set
			{
				ProcessChange(ref _channelId, value, "Slot topper rule channel");
			}
		}

		[XmlElement("ChannelId")]
		public virtual string SerializableChannelId
		{
			get
			{
				if (_channelId != Guid.Empty)
				{
					return _channelId.ToString();
				}
				return string.Empty;
			}
			set
			{
				_channelId = (!string.IsNullOrEmpty(value)) ? new Guid(value) : Guid.Empty;
			}
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Each of the five targets is looked up independently and replaced through its property
		/// when the map holds it. Unset targets are looked up as Guid.Empty too, so a map with a
		/// Guid.Empty key would fill them in.
		/// </summary>
		public override void AdjustReferences(IDictionary<Guid, Guid> idMap)
		{
			Guid newId;

			if (idMap.TryGetValue(TemplateId, out newId))
			{
				TemplateId = newId;
			}

			if (idMap.TryGetValue(ContentUniqueTemplateId, out newId))
			{
				ContentUniqueTemplateId = newId;
			}

			if (idMap.TryGetValue(RegionId, out newId))
			{
				RegionId = newId;
			}

			if (idMap.TryGetValue(ContentId, out newId))
			{
				ContentId = newId;
			}

			if (idMap.TryGetValue(ChannelId, out newId))
			{
				ChannelId = newId;
			}
		}

		/// <summary>
		/// Item to assign within the SlotTopperRule
		/// </summary>
		/// <param name="source">SlotTopperRule that will have it's properties copied to the destination SlotTopperRule</param>
		public override void Assign(object source)
		{
			//Make sure the object being assigned to isn't the object being assigned from
			if (this != source)
			{
				//Make sure The Underlying Type was copied.
				base.Assign(source);

				//cast source as an SlotTopper.SlotTopperRule
				SlotTopperRule slotTopperRuleSource = (SlotTopperRule)source;

				// Copies go through the public setters, so each one is routed through
				// ProcessChange like an edit would be.
				RuleEvent = slotTopperRuleSource.RuleEvent;
				Levels = slotTopperRuleSource.Levels;
				MinimumValue = slotTopperRuleSource.MinimumValue;
				NavigationType = slotTopperRuleSource.NavigationType;
				TemplateId = slotTopperRuleSource.TemplateId;
				ContentUniqueTemplateId = slotTopperRuleSource.ContentUniqueTemplateId;
				RegionId = slotTopperRuleSource.RegionId;
				ContentId = slotTopperRuleSource.ContentId;
				ChannelId = slotTopperRuleSource.ChannelId;
			}
		}

		public override bool Equals(object obj)
		{
			var other = obj as SlotTopperRule;
			if (other == null)
			{
				return false;
			}

			// Rule.Equals requires the exact same runtime type and equal Arguments before any
			// field here is compared.
			if (!(base.Equals(obj)))
			{
				return false;
			}

			return (RuleEvent == other.RuleEvent &&
				NavigationType == other.NavigationType &&
				MinimumValue == other.MinimumValue &&
				EqualsHelpers.ObjectEquals(Levels, other.Levels) &&
				ContentUniqueTemplateId == other.ContentUniqueTemplateId &&
				TemplateId == other.TemplateId &&
				RegionId == other.RegionId &&
				ContentId == other.ContentId &&
				ChannelId == other.ChannelId);
		}

		public override int GetHashCode()
		{
			// XORs the same fields Equals compares, so equal rules always produce equal hashes.
			return (base.GetHashCode() ^
				RuleEvent.GetHashCode() ^
				NavigationType.GetHashCode() ^
				MinimumValue.GetHashCode() ^
				EqualsHelpers.ObjectGetHashCode(Levels) ^
				ContentUniqueTemplateId.GetHashCode() ^
				TemplateId.GetHashCode() ^
				RegionId.GetHashCode() ^
				ContentId.GetHashCode() ^
				ChannelId.GetHashCode());
		}

		/// <summary>
		/// Builds an event prefix, then a navigation suffix. For a JackpotHit rule with Levels
		/// "1,2", MinimumValue 150000 and PlayTemplate, the result is "Jackpot Hit: Levels '1,2'
		/// over &lt;1,500.00 as currency&gt; Play Template '&lt;name&gt;'". An event or navigation
		/// type matching none of these branches adds nothing.
		/// </summary>
		public virtual string ToString(ScheduledFormatTemplate sourceScheduledTemplate)
		{
			StringBuilder description = new StringBuilder();
			if (RuleEvent == SlotTopperRuleEvent.JackpotHit)
			{
				description.Append("Jackpot Hit:");
				AppendLevelsAndJackpotAmount(description);
			}
			else if (RuleEvent == SlotTopperRuleEvent.MeterThresholdHit)
			{
				description.Append("High Meter:");
				AppendLevelsAndJackpotAmount(description);
			}
			else if (RuleEvent == SlotTopperRuleEvent.LostContact)
			{
				description.Append("Lost Contact:");
				AppendLevelsAndJackpotAmount(description);
			}

			if (NavigationType == SlotTopperNavigationType.PlayContent)
			{
				string regionName;
				string contentName;
				// Names come back as empty strings when the template is null, RegionId is unset or
				// no id matches.
				GetScheduledContentAndRegionNames(sourceScheduledTemplate, out regionName, out contentName);
				description.Append(string.Format(" Play Content '{0}' in Region '{1}'", contentName, regionName));
			}
			else if (NavigationType == SlotTopperNavigationType.PlayTemplate)
			{
				string templateName = GetTargetTemplateName(sourceScheduledTemplate);
				description.Append(string.Format(" Play Template '{0}'", templateName));
			}
			else if (NavigationType == SlotTopperNavigationType.SwitchToChannel)
			{
				string channelName = GetTargetChannelName(sourceScheduledTemplate);
				description.Append(string.Format(" Play Takeover '{0}'", channelName));
			}
			return description.ToString();
		}

		#endregion

		#region Private Helper Methods

		private void AppendLevelsAndJackpotAmount(StringBuilder sb)
		{
			// The "Any" comparison is ordinal and case-sensitive, so "any" is still printed as a
			// level.
			if (!string.IsNullOrEmpty(Levels) && !Levels.Equals("Any"))
			{
				sb.Append(string.Format(" Levels '{0}'", Levels));
			}
			if (MinimumValue > 0L)
			{
				// Decimal division keeps the cents exactly: 150001 becomes 1500.01 rather than a
				// rounded value.
				decimal jackpotAmount = Convert.ToDecimal(MinimumValue);
				sb.Append(string.Format(" over {0:C}", jackpotAmount / 100));
			}
		}

		private void GetScheduledContentAndRegionNames(ScheduledFormatTemplate sourceScheduledTemplate, out string regionName, out string contentName)
		{
			string foundRegionName = string.Empty;
			string foundContentName = string.Empty;

			if (sourceScheduledTemplate != null)
			{
				if (this.RegionId != Guid.Empty)
				{
					// Only top-level scheduled contents are searched for the region, and only that
					// region's direct children for the content. If several entries match, the last
					// one wins.
					foreach (ScheduledContent scheduledContent in sourceScheduledTemplate.ScheduledContents)
					{
						if (scheduledContent.UniqueId.Equals(this.RegionId))
						{
							foundRegionName = scheduledContent.Name;

							foreach (ScheduledContent foundScheduledContent in scheduledContent.ScheduledContents)
							{
								if (foundScheduledContent.UniqueId.Equals(this.ContentId))
								{
									foundContentName = foundScheduledContent.Name;
								}
							}
						}
					}
				}
			}

			regionName = foundRegionName;
			contentName = foundContentName;
		}

		private string GetTargetTemplateName(ScheduledFormatTemplate sourceScheduledTemplate)
		{
			string foundTemplateName = string.Empty;

			// Null-conditional access turns a null template into a null playlist. A parent that is
			// not a Playlist also yields an empty name.
			var playlist = sourceScheduledTemplate?.Parent as Playlist;
			if (playlist != null)
			{
				foreach (ScheduledContent scheduledTemplate in playlist.ScheduledFormatTemplates)
				{
					// The loop does not stop at the first match, so with duplicate ids the last
					// matching template's name is returned.
					if (scheduledTemplate.UniqueId.Equals(this.TemplateId))
					{
						foundTemplateName = scheduledTemplate.Name;
					}
				}
			}

			return foundTemplateName;
		}

		private string GetTargetChannelName(ScheduledFormatTemplate sourceScheduledTemplate)
		{
			string foundChannelName = string.Empty;
			return foundChannelName;
		}

		#endregion
	}

	[Serializable()]
	[XmlInclude(typeof(SlotTopperRule))]
	public abstract class Rule : BaseLevel
	{
		/// <summary>
		/// Starts as an empty container, and the setter replaces null with a new one, so Arguments
		/// is never null.
		/// </summary>
		private QueryContainer _arguments = new QueryContainer();

		#region Public Properties

		/// <summary>
		/// Subclasses rewrite their own Guid references through idMap, a map from old ids to new
		/// ids.
		/// </summary>
		public abstract void AdjustReferences(IDictionary<Guid, Guid> idMap);

		public virtual QueryContainer Arguments
		{
			get
			{
				return _arguments;
			}
			set
			{
				var arguments = (value != null) ? value : new QueryContainer();
				ProcessChange(ref _arguments, arguments, "Parameters");
			}
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Item to assign within the Rule
		/// </summary>
		/// <param name="source">Rule that will have it's properties copied to the destination Rule</param>
		public override void Assign(object source)
		{
			//Make sure the object being assigned to isn't the object being assigned from
			if (this != source)
			{
				//Make sure The Underlying Type was copied.
				base.Assign(source);

				//cast source as an ContentManager.DataModel.Rule
				Rule rule = (Rule)source;

				// When cloning, the arguments are deep-copied so the two rules do not share one
				// container. Otherwise the source's instance is shared.
				Arguments = Cloning ? this.Clone(rule.Arguments) : rule.Arguments;
			}
		}

		public override bool Equals(object obj)
		{
			var other = obj as BaseLevel;
			// An exact GetType comparison rather than "is", so rules of different subclasses are
			// never equal even when their arguments match.
			if (other == null || other.GetType() != GetType())
			{
				return false;
			}

			// Compares with Arguments.Equals, or when Arguments is null, requires the other rule's
			// Arguments to be null too.
			return Arguments?.Equals(((Rule)obj).Arguments) ?? ((Rule)obj).Arguments == null;
		}

		public override int GetHashCode()
		{
			return 1973 + (Arguments == null ? 4 : Arguments.GetHashCode());
		}


		protected override IList<ILevel> DependentPersistentItems
		{
			get
			{
				List<ILevel> deps = new List<ILevel>(base.DependentPersistentItems);
				if (Arguments != null)
				{
					// Lists the arguments container as a dependent item so it is handled together
					// with the rule.
					deps.Add(Arguments);
				}
				return deps;
			}
		}

		#endregion
	}
}

/*
 * Defines an event-list content variant that adds an optional Join reference to the inherited
 * event-list settings. Most inherited properties are re-declared only to pass through to the base,
 * so that [XmlIgnore] can be placed on them and drop them from XML output. The Join is tracked for
 * persistence through DependentPersistentItems and copied in Assign, deep-cloned when Cloning is
 * set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using ContentManager.Util;

namespace ContentManager.DataModel
{
	public class DetailEventListContent : EventListContent, ISubContent, ILevel, IAssignable
	{
		private Join _join = null;

		/// <summary>
		/// Passes straight through to the base; the override exists so the attribute applies here
		/// without changing the base behaviour.
		/// </summary>
		[XmlIgnore]
		public override String BarCodesText { get => base.BarCodesText; set => base.BarCodesText = value; }

		public override bool IsBarCodeRegularExpression { get => base.IsBarCodeRegularExpression; set => base.IsBarCodeRegularExpression = value; }

		[ExternalProperty("property_join")]
		public virtual Join Join
		{
			get { return _join; }
			set { ProcessChange(ref _join, value, nameof(Join), Changed); }
		}

		public override string Name { get => base.Name; set => base.Name = value; }
		public override string Description { get => base.Description; set => base.Description = value; }
		[XmlIgnore]
		public override IEnumerable<DynamicUrl> AdditionalResources { get => base.AdditionalResources; set => base.AdditionalResources = value; }
		[XmlIgnore]
		public override TimeSpan Duration { get => base.Duration; set => base.Duration = value; }
		[XmlIgnore]
		public override bool UseExactDuration { get => base.UseExactDuration; set => base.UseExactDuration = value; }
		[XmlIgnore]
		public override string DurationVariableName { get => base.DurationVariableName; set => base.DurationVariableName = value; }
		[XmlIgnore]
		public override bool UsePageDuration { get => base.UsePageDuration; set => base.UsePageDuration = value; }
		[XmlIgnore]
		public override TimeSpan PageDuration { get => base.PageDuration; set => base.PageDuration = value; }
		[XmlIgnore]
		public override bool IsLogged { get => base.IsLogged; set => base.IsLogged = value; }
		/// <summary>
		/// Under XmlSerializer's "...Specified" pattern, WorkflowStatus is never written for this
		/// type, while the three properties after it always are.
		/// </summary>
		public override bool WorkflowStatusSpecified => false;
		public override bool IsOriginalItemSpecified => true;
		public override bool RelatedItemIdSpecified => true;

		public override bool WorkflowInfoSpecified => true;

		protected override IList<ILevel> DependentPersistentItems
		{
			get
			{
				// Copies the base list rather than changing it, then appends Join only when one is
				// set, so a null Join is never handed on as a dependent item.
				var items = new List<ILevel>(base.DependentPersistentItems);
				if (Join != null)
				{
					items.Add(Join);
				}
				return items;
			}
		}

		public override void Assign(object source)
		{
			if (this != source)
			{
				// The base state is assigned before the cast, so source must be a
				// DetailEventListContent or the cast throws after the base copy has run.
				base.Assign(source);
				var src = (DetailEventListContent)source;
				Join = Cloning ? Clone(src.Join) : src.Join;
			}
		}
	}
}

namespace ContentManager.DataModel
{
	using System;
	using System.Collections.Generic;
	using ContentManager.Util;
	using ZalvaTro.Base;

	/// <summary>
	/// Represents a rule for sorting events of a list in sequential order.
	/// </summary>
	///<remarks>
	///    <para>
	///        Controls the order in which events in a list are sequenced. Sorting is
	///        accomplished using one of more rules. Rules are applied in sequence. The
	///        result that a sort rule produces is used by the next sort rule if it
	///        cannot fully sort the event list, etc., until all the events have been
	///        sequenced, or all the rules have been exhausted.
	///    </para>
	/// </remarks>
	[Serializable]
	public class EventListSortRule : BaseLevel
	{
		#region Constructors (3)

		/// <summary>
		/// Creates a default instance.
		/// </summary>
		public EventListSortRule() : this(EventListSortOrder.Ascending, string.Empty) {}

		/// <summary>
		/// Creates a new instance specified order column and order.
		/// </summary>
		/// <param name="order">Order in which to sort.</param>
		/// <param name="fieldName">Name of the column to sort by.</param>
		public EventListSortRule(EventListSortOrder order,
		                         string fieldName)
		{
			// ReSharper disable DoNotCallOverridableMethodsInConstructor
			this.Order = order;
			// Field name and markup are alternatives: each constructor sets only one, leaving the
			// other at its default.
			this.FieldName = fieldName;
			// ReSharper restore DoNotCallOverridableMethodsInConstructor
		}

		/// <summary>
		/// Creates a new instance specified order and markup.
		/// </summary>
		/// <param name="order">Order in which to sort.</param>
		/// <param name="markupData">Markup evaluated to obtain the sort value.</param>
		public EventListSortRule(EventListSortOrder order,
		                         FreeFormMarkupData markupData)
		{
			// ReSharper disable DoNotCallOverridableMethodsInConstructor
			this.Order = order;
			this.MarkupData = markupData;
			// ReSharper restore DoNotCallOverridableMethodsInConstructor
		}

		#endregion Constructors

		#region Properties (7)

		/// <summary>
		/// Gets/sets a value indicating whether the user can change the Name.
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		public override bool NameSpecified { get { return false; } }

		/// <summary>
		/// Gets/sets the order to which to sort the column.
		/// </summary>
		[ExternalProperty("property_sortOrder")]
		[System.Xml.Serialization.XmlIgnore]
		public virtual EventListSortOrder Order {
			get { return this._order; }
			set { this._order = value; }
		}

		/// <summary>
		/// Serialization hint.
		/// </summary>
		[System.Xml.Serialization.XmlElement("Order")]
		public virtual string SerializableOrder {
			get { return this.Order.ToString(); }
			// Unrecognized text falls back to Ascending instead of failing deserialization.
			set { this.Order = EnumUtils.Convert(this, value, EventListSortOrder.Ascending); }
		}

		/// <summary>
		/// Gets/sets the name of the column in the event list to which to sort.
		/// </summary>
		[ExternalProperty("property_fieldName")]
		public virtual string FieldName {
			get { return this._fieldName; }
			set {
				// Null is ignored, so FieldName keeps its previous value and is never null; it
				// starts as empty.
				if (value != null)
					this._fieldName = value;
			}
		}

		/// <summary>
		/// Gets/sets a value that specifies the markup to execute when evaluating the value.
		/// </summary>
		[ExternalProperty("property_markupData")]
		public virtual FreeFormMarkupData MarkupData
		{
			get { return this._markupData; }
			set { this.ProcessChange(ref this._markupData, value); }
		}

		#endregion Properties

		#region Methods (6)

		// Public Methods (5) 

		/// <summary>
		/// Sets own values as specified in source.
		/// </summary>
		/// <param name="source">Source to assign data from.</param>
		public override void Assign(object source)
		{
			if (ReferenceEquals(this, source))
				return;

			base.Assign(source);

			EventListSortRule model = (EventListSortRule) source;
			this.Order = model.Order;
			this.FieldName = model.FieldName;
			this.MarkupData = this.Cloning ? this.Clone(model.MarkupData) : model.MarkupData;
		}

		/// <summary>
		/// Compares two instances for equality.
		/// </summary>
		/// <param name="obj">The object/instance to compare against.</param>
		/// <returns>A value indicating whether the passed in object/instance is equal to this one.</returns>
		public override bool Equals(object obj)
		{
			EventListSortRule model = obj as EventListSortRule;
			if (model == null)
				return false;

			// The type check comes first, so null and foreign types return false before the
			// reference test.
			if (ReferenceEquals(this, obj))
				return true;

			return this.Order == model.Order && EqualsHelpers.ObjectEquals(this.FieldName, model.FieldName)
				&& EqualsHelpers.ObjectEquals(this.MarkupData, model.MarkupData);
		}

		/// <summary>
		/// Gets a hash value based on unique characteristics of the instance.
		/// </summary>
		/// <returns>The object/instance's hash code.</returns>
		public override int GetHashCode()
		{
			// XOR combination uses the same three members as Equals, keeping equal rules hashing
			// alike.
			return this.Order.GetHashCode() ^ EqualsHelpers.ObjectGetHashCode(this.FieldName)
			       ^ EqualsHelpers.ObjectGetHashCode(this.MarkupData);
		}

		/// <summary>
		/// Gets an enumeration of all dependent, persistent objects.
		/// </summary>
		/// <value>Read-only, defaults to minimum implementation, may return empty enumerable but not null.</value>
		protected override IList<ILevel> DependentPersistentItems
		{
			get
			{
				List<ILevel> result = new List<ILevel>(base.DependentPersistentItems);

				if (this.MarkupData != null)
					result.Add(this.MarkupData);

				return result;
			}
		}

		/// <summary>
		/// Returns a language specific string that has the same meaning as the value for this instance.
		/// </summary>
		/// <returns>String representation of record.</returns>
		public override string ToString()
		{
			// Markup takes priority over the field name when both are present.
			return this.MarkupData == null ? this.FieldName : this.MarkupData.ToString();
		}

		#endregion Methods

		#region Fields (3)

		private EventListSortOrder _order;
		private string _fieldName = string.Empty;
		private FreeFormMarkupData _markupData;

		#endregion Fields
	}
}

/*
 * Models a link between a master field and a detail field, each optionally qualified by a filter
 * rule value, together with the concrete rule value kinds: a built-in datum, a time offset from
 * now, a day offset from today, a field reference, a literal and a machine variable. Every type
 * defines value equality, a display string and an Assign method that copies state from another
 * instance of the same type, using Clone for child objects when the inherited Cloning flag is set.
 * The mapping reports its non-null rules as dependent persistent items so they are stored with it.
 * The XmlInclude list on the abstract rule base lets XML serialization recreate the concrete rule
 * subtype.
 */
using System;
using System.Collections.Generic;

using System.Xml.Serialization;
using ContentManager.Util;

namespace ContentManager.DataModel
{
	#region Legacy support - serialized

	/// <summary>
	/// Pairs a master field name and rule with a detail field name and rule; the names are checked
	/// against a 100-character limit, while the rules are stored as given.
	/// </summary>
	[Serializable]
	public class FieldMapping: BaseLevel
	{		
		/// <summary>
		/// Returning false from a NameSpecified property tells XmlSerializer to leave out the
		/// inherited Name element when writing this type.
		/// </summary>
		[XmlIgnore]
		public override bool NameSpecified
		{
			get
			{
				return false;
			}
		}

		#region Properties

		[ExternalProperty( ExternalProperties.MasterFieldName )]
		public virtual string MasterFieldName 
		{
			get
			{
				return _masterFieldName;
			}
			set
			{
				// Null passes the check and is stored; a 100-character name is accepted, and a
				// 101-character one throws before the field changes.
				if (value != null && value.Length > 100)
				{
					throw new ArgumentException("MasterFieldName", "Value is too long for the database.");
				}
				_masterFieldName = value;
			}
		}

		[ExternalProperty( ExternalProperties.MasterRule )]
		public virtual FilterRuleValue MasterRule
		{
			get
			{
				return _masterRule;
			}
			set
			{
				// Rules go through the inherited ProcessChange helper with the field passed by
				// reference, whereas the names are assigned directly after the length check.
				ProcessChange(ref _masterRule, value);
			}
		}

		[ExternalProperty( ExternalProperties.DetailFieldName )]
		public virtual string DetailFieldName 
		{
			get
			{
				return _detailFieldName;
			}
			set
			{
				if (value != null && value.Length > 100)
				{
					throw new ArgumentException("DetailFieldName", "Value is too long for the database.");
				}
				_detailFieldName = value;
			}
		}

		[ExternalProperty( ExternalProperties.DetailRule )]
		public virtual FilterRuleValue DetailRule
		{
			get
			{
				return _detailRule;
			}
			set
			{
				ProcessChange(ref _detailRule, value);
			}
		}
		#endregion

		public override string ToString()
		{
			return MasterFieldName + " -> " + DetailFieldName;
		}

		/// <summary>
		/// The reference check skips self-assignment, and the inherited state is copied before the
		/// cast, which throws InvalidCastException when source is not a FieldMapping. With Cloning
		/// set, each rule is replaced by a copy made through Clone; otherwise the source's rule
		/// objects are passed to the setters as they are.
		/// </summary>
		public override void Assign( object source )
		{
			if (this != source)
			{
				base.Assign (source);
				FieldMapping srcMapping = (FieldMapping)source;
				MasterRule = Cloning ? this.Clone<FilterRuleValue>( srcMapping.MasterRule ) : srcMapping.MasterRule;
				MasterFieldName = srcMapping.MasterFieldName;
				DetailRule = Cloning ? this.Clone<FilterRuleValue>( srcMapping.DetailRule ) : srcMapping.DetailRule;
				DetailFieldName = srcMapping.DetailFieldName;
			}
		}

		/// <summary>
		/// Two mappings are equal only when both names match by ordinal string equality and both
		/// rules compare equal through the helper; a null or non-mapping argument yields false.
		/// </summary>
		public override bool Equals( object obj )
		{
			// check the important values
			bool equals = false;
			FieldMapping srcMapping = obj as FieldMapping;
			if (srcMapping != null)
			{
				equals = (ZalvaTro.Base.EqualsHelpers.ObjectEquals( MasterRule, srcMapping.MasterRule ) &&
					MasterFieldName == srcMapping.MasterFieldName &&
					ZalvaTro.Base.EqualsHelpers.ObjectEquals( DetailRule, srcMapping.DetailRule ) &&
					DetailFieldName == srcMapping.DetailFieldName );
								  }
			return equals;
		}

		/// <summary>
		/// Hashes only the two names, which stays consistent with Equals because equal mappings
		/// have equal names. Swapping the names gives the same sum, so A -&gt; B and B -&gt; A
		/// collide, though Equals still tells them apart.
		/// </summary>
		public override int GetHashCode()
		{
			// get hash code of struct values
			return (MasterFieldName == null ? 0 : MasterFieldName.GetHashCode()) + (DetailFieldName == null ? 0 : DetailFieldName.GetHashCode());
		}

		#region Persistence support

		/// <summary>
		/// Starts from a copy of the inherited list so the base collection is not modified, then
		/// appends each rule that is set; a mapping with neither rule returns just the inherited
		/// items.
		/// </summary>
		protected override IList<ILevel> DependentPersistentItems
		{
			get
			{
				List<ILevel> dependentItems = new List<ILevel>( base.DependentPersistentItems );
				if (MasterRule != null)
				{
					dependentItems.Add( MasterRule );
				}
				if (DetailRule != null)
				{
					dependentItems.Add( DetailRule );
				}
				return dependentItems;
			}
		}
		#endregion

		private string _masterFieldName;
		private FilterRuleValue _masterRule;
		private string _detailFieldName;
		private FilterRuleValue _detailRule;
	}

	/// <summary>
	/// Abstract base for rule values; XmlSerializer can deserialize only the subtypes listed in
	/// XmlInclude, so a new rule kind must be added there to round-trip through XML.
	/// </summary>
	[Serializable]
	[XmlInclude(typeof(FilterRuleLiteralValue))]
	[XmlInclude(typeof(FilterRuleFieldValue))]
	[XmlInclude(typeof(FilterRuleDateValue))]
	[XmlInclude(typeof(FilterRuleDayValue))]
	[XmlInclude(typeof( FilterRuleMachineVariableValue ) )]
	[XmlInclude(typeof( FilterRuleBuiltinValue ) )]
	public abstract class FilterRuleValue : BaseLevel
	{
		[XmlIgnore]
		public override bool NameSpecified
		{
			get
			{
				return false;
			}
		}

		protected FilterRuleValue()
		{}
	}

	/// <summary>
	/// Rule value wrapping a FieldDataBuiltin; equality and hashing go by the wrapped object, and
	/// the display text is its Description, so Builtin must be set before ToString is called.
	/// </summary>
	public class FilterRuleBuiltinValue : FilterRuleValue
	{
		#region Xml properties

		[ExternalProperty( ExternalProperties.BuiltInData )]
		public virtual FieldDataBuiltin Builtin 
		{
			get 
			{
				return _builtin;
			}
			set 
			{
				_builtin = value;
			}
		}
		#endregion Xml properties

		public FilterRuleBuiltinValue()
			: base()
		{}

		public FilterRuleBuiltinValue( FieldDataBuiltin builtin )
			: base()
		{
			Builtin = builtin;
		}

		/// <summary>
		/// The type test comes first, so a null or foreign object is unequal; the same-instance
		/// check then short-circuits before the wrapped built-in values are compared.
		/// </summary>
		public override bool Equals(object obj)
		{
			FilterRuleBuiltinValue aValue = obj as FilterRuleBuiltinValue;
			if (aValue == null)
				return false;
			if (this == obj)
				return true;
		
			return ZalvaTro.Base.EqualsHelpers.ObjectEquals( Builtin, aValue.Builtin );
		}
      
		public override int GetHashCode()
		{
			return ZalvaTro.Base.EqualsHelpers.ObjectGetHashCode( Builtin );
		}

		public override string ToString()
		{
			return Builtin.Description;
		}

		/// <summary>
		/// After the inherited state is assigned, the source's Builtin is shared or, when Cloning
		/// is set, copied; a source of another rule type makes the cast throw.
		/// </summary>
		public override void Assign( object source )
		{
			if (this != source)
			{
				base.Assign (source);
				FilterRuleBuiltinValue srcRule = (FilterRuleBuiltinValue)source;
				Builtin = Cloning ? this.Clone<FieldDataBuiltin>( srcRule.Builtin ) : srcRule.Builtin;
			}
		}

		private FieldDataBuiltin _builtin;
	}

	/// <summary>
	/// Rule value for a moment relative to the current time, held as a TimeSpan; positive offsets
	/// lie in the future and negative ones in the past.
	/// </summary>
	public class FilterRuleDateValue: FilterRuleValue
	{
        private TimeSpan _offset = TimeSpan.Zero;

		/// <summary>
		/// Offset from current time.
		/// </summary>
		[XmlIgnore]
		public virtual System.TimeSpan Offset
		{
			get
			{
				return _offset;
			}
			set
			{
				_offset = value;
			}
		}

		/// <summary>
		/// XML form of Offset: the TimeSpan is written as its tick count under the element name
		/// Offset, so one hour is stored as 36000000000 (3600 seconds times 10,000,000 ticks per
		/// second).
		/// </summary>
		[XmlElement( "Offset" )]
		[ExternalProperty( ExternalProperties.TimeOffset )]
		public virtual long OffsetTicks
		{
			get
			{
				return _offset.Ticks;
			}
			set
			{
				_offset = System.TimeSpan.FromTicks(value);
			}
		}

		/// <summary>
		/// Text form of the tick count; a value that does not parse as a long is ignored and the
		/// previous offset is kept, so setting abc leaves a one-hour offset unchanged.
		/// </summary>
		[XmlIgnore]
		public virtual string OffsetTicksString
		{
			get
			{
				return OffsetTicks.ToString();
			}
			set
			{
				long temp = 0;
				if (long.TryParse(value, out temp))
				{
					OffsetTicks = temp;
				}
			}
		}

		public override bool Equals(object obj)
		{
			FilterRuleDateValue aValue = obj as FilterRuleDateValue;
			if (aValue == null)
				return false;
			if (this == obj)
				return true;
		
			return Offset == aValue.Offset;
		}
      
		public override int GetHashCode()
		{
			return Offset.GetHashCode();
		}

		/// <summary>
		/// Zero reads as Now; otherwise the friendly text of the offset is followed by from now or
		/// before now, according to its sign.
		/// </summary>
		public override string ToString()
		{
			string result;
			if (Offset == TimeSpan.Zero)
			{
				result = "Now";
			}		
			else if (Offset > TimeSpan.Zero)
			{	
				result = Util.TimeUtil.FriendlyTimeSpan( Offset ) + " from now";
			}
			else 
			{
				result = Util.TimeUtil.FriendlyTimeSpan( Offset ) + " before now";
			}

			return result;
		}

		public override void Assign( object source )
		{
			if (this != source)
			{
				base.Assign (source);
				FilterRuleDateValue srcRule = (FilterRuleDateValue)source;
				// Copies the backing field directly instead of going through the Offset setter.
				this._offset = srcRule._offset;
			}
		}
	}

	/// <summary>
	/// Rule value for a whole-day offset relative to today, where 1 means tomorrow and -1
	/// yesterday.
	/// </summary>
	public class FilterRuleDayValue: FilterRuleValue
	{
		/// <summary>
		/// Offset from today.
		/// </summary>
		[ExternalProperty( ExternalProperties.DayOffset )]
		public virtual int Offset
		{
			get
			{
				return _offset;
			}
			set
			{
				_offset = value;
			}
		}
		int _offset = 0;

		[XmlIgnore]
		public virtual string OffsetString
		{
			get
			{
				return _offset.ToString();
			}
			set
			{
				// Unlike the date rule, an unparsable string resets the offset to 0, because
				// Int32.TryParse writes 0 to its out argument on failure.
				Int32.TryParse(value, out _offset);
			}
		}

		public override bool Equals(object obj)
		{
			FilterRuleDayValue aValue = obj as FilterRuleDayValue;
			if (aValue == null)
				return false;
			if (this == obj)
				return true;
		
			return Offset == aValue.Offset;
		}
      
		public override int GetHashCode()
		{
			return Offset.GetHashCode();
		}

		/// <summary>
		/// Offsets 0, 1 and -1 get names; any other offset uses its absolute count and a direction,
		/// so -3 gives 3 days before today and 5 gives 5 days from today.
		/// </summary>
		public override string ToString()
		{
			string result;
			if (Offset == 0)
			{
				result = "Today";
			}		
			else if (Offset == 1)
			{	
				result = "Tomorrow";
			}
			else if (Offset == -1)
			{
				result = "Yesterday";
			}
			else
			{
				int offsetVal = Math.Abs( Offset );
				string scale = offsetVal == 1 ? "day" : "days";
				string direction = Offset > 0 ? "from" : "before";
				result = String.Format("{0} {1} {2} today", offsetVal, scale, direction);
			}
		
			return result;
		}

		public override void Assign( object source )
		{
			if (this != source)
			{
				base.Assign (source);
				FilterRuleDayValue srcRule = (FilterRuleDayValue)source;
				this._offset = srcRule._offset;
			}
		}
	}

	/// <summary>
	/// Rule value that refers to another field by name; the setter ignores null, so FieldName
	/// starts empty and stays non-null. It is displayed in brackets, such as [Price].
	/// </summary>
	public class FilterRuleFieldValue: FilterRuleValue
	{
		#region Xml properties

		/// <summary>
		/// Name is the external column name.
		/// </summary>
		[ExternalProperty( ExternalProperties.FieldName )]
		public virtual string FieldName
		{
			get 
			{
				return _fieldName;
			}
			set 
			{
				if (value != null)
				{
					_fieldName = value;
				}
			}
		}
		string _fieldName = String.Empty;

		#endregion

		public FilterRuleFieldValue()
			: base()
		{}

		public FilterRuleFieldValue( string fieldName )
			: base()
		{
			FieldName = fieldName;
		}

		public override bool Equals(object obj)
		{
			FilterRuleFieldValue aValue = obj as FilterRuleFieldValue;
			if (aValue == null)
				return false;
			if (this == obj)
				return true;
		
			// Exact, case-sensitive comparison of the two names.
			return (FieldName == null ? aValue.FieldName == null : FieldName.Equals(aValue.FieldName));
		}
      
		public override int GetHashCode()
		{
			return FieldName != null ? FieldName.GetHashCode() : String.Empty.GetHashCode();
		}

		public override string ToString()
		{
			return "[" + FieldName + "]";
		}

		public override void Assign( object source )
		{
			if (this != source)
			{
				base.Assign (source);
				FilterRuleFieldValue srcRule = (FilterRuleFieldValue)source;
				FieldName = srcRule.FieldName;
			}
		}
	}

	/// <summary>
	/// Rule value holding an arbitrary literal object, which is an empty string by default.
	/// </summary>
	public class FilterRuleLiteralValue: FilterRuleValue
	{
		#region Xml properties

		[ExternalProperty( ExternalProperties.LiteralValue )]
		public virtual object LiteralValue
		{
			get 
			{
				return _literalValue;
			}
			set 
			{
				_literalValue = value;
			}
		}
		object _literalValue = String.Empty;

		/// <summary>
		/// Doubles and ints are formatted with the invariant culture, so 1.5 is written as 1.5 even
		/// under a culture that uses a decimal comma; any other value uses its own ToString. The
		/// setter stores the incoming string itself, so a value read back this way is a string, not
		/// the original number.
		/// </summary>
		[XmlIgnore]
		public virtual string SerializableLiteralValue
		{
			get
			{
                //To preserve the format carried from the designer application
                if (_literalValue is double)
                    return ((double)_literalValue).ToString((System.IFormatProvider)I18n.InvariantCulture);
                else if (_literalValue is int)
                    return ((int)_literalValue).ToString((System.IFormatProvider) I18n.InvariantCulture);
                return _literalValue.ToString();
            }
			set
			{
				_literalValue = value;
			}
		}
		#endregion

		public FilterRuleLiteralValue()
			: base()
		{}

		public FilterRuleLiteralValue( object val )
			: base()
		{
			LiteralValue = val;
		}

		public override bool Equals(object obj)
		{
			FilterRuleLiteralValue aValue = obj as FilterRuleLiteralValue;
			if (aValue == null)
				return false;
			if (this == obj)
				return true;
		
			// Literals compare by their text form, so the int 5 equals the string 5; GetHashCode
			// hashes the same text to stay consistent with this.
			return (LiteralValue == null ? aValue.LiteralValue == null : aValue.LiteralValue != null && LiteralValue.ToString().Equals(aValue.LiteralValue.ToString()));
		}
      
		public override int GetHashCode()
		{
			return LiteralValue != null ? LiteralValue.ToString().GetHashCode() : String.Empty.GetHashCode();
		}

		public override string ToString()
		{
			return "'" + LiteralValue.ToString() + "'";
		}

		public override void Assign( object source )
		{
			if (this != source)
			{
				base.Assign (source);
				FilterRuleLiteralValue srcRule = (FilterRuleLiteralValue)source;
				LiteralValue = srcRule.LiteralValue;
			}
		}
	}

	/// <summary>
	/// Rule value naming a machine variable; the setter ignores null names, and the display form is
	/// Machine[name].
	/// </summary>
	public class FilterRuleMachineVariableValue: FilterRuleValue
	{
		#region Xml properties

		[ExternalProperty( ExternalProperties.Variable )]
		public virtual string VariableName 
		{
			get 
			{
				return _variableName;
			}
			set 
			{
				if ( value != null )
				{
					_variableName = value;
				}
			}
		}
		string _variableName = String.Empty;

		#endregion

		public FilterRuleMachineVariableValue()
			: base()
		{}

		public FilterRuleMachineVariableValue( string variableName )
			: base()
		{
			VariableName = variableName;
		}

		public override bool Equals(object obj)
		{
			FilterRuleMachineVariableValue aValue = obj as FilterRuleMachineVariableValue;
			if (aValue == null)
				return false;
			if (this == obj)
				return true;
		
			return ZalvaTro.Base.EqualsHelpers.ObjectEquals( VariableName, aValue.VariableName );
		}
      
		public override int GetHashCode()
		{
			return ZalvaTro.Base.EqualsHelpers.ObjectGetHashCode( VariableName );
		}

		public override string ToString()
		{
			return String.Format( "Machine[{0}]", VariableName );
		}

		public override void Assign( object source )
		{
			if (this != source)
			{
				base.Assign (source);
				FilterRuleMachineVariableValue srcRule = (FilterRuleMachineVariableValue)source;
				VariableName = srcRule.VariableName;
			}
		}
	}
	#endregion Legacy support - serialized
}

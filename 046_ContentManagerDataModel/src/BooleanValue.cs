using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;


namespace ContentManager.DataModel
{
	[Serializable]
	[XmlInclude(typeof(BinaryOperation))]
	[XmlInclude(typeof(EventListFilterRule))]
	public abstract class BooleanValue : BaseLevel
	{
		[XmlIgnore]
		// ReSharper disable once InconsistentNaming
		public override string Name
		{
			get { return base.Name; }
			set { base.Name = value; }
		}
		
		/// <summary>
		/// Breaks a filter rule tree out as a list of filter rules. I'm
		/// not sure this is really a good idea, and use of this method 
		/// may wind up being limited to serialization.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public static List<EventListFilterRule> FiltersAsRules( BooleanValue value )
		{
			var retVal = new List<EventListFilterRule>();
			if (value is EventListFilterRule rule)
				retVal.Add( rule );
			else if (value is BinaryOperation operation)
			{
				// guaranteed to be binary operations so long as migration was successful.
				retVal.AddRange( FiltersAsRules( operation.Left ) );
				retVal.AddRange( FiltersAsRules( operation.Right ) );
			}
			return retVal;
		}

		/// <summary>
		/// Migrate a List of filter rules. This means that the old
		/// filter rules were evaluated in the order they were added to the list,
		/// but their conjunction was indeterminate. The over-riding thought behind
		/// this migration is to join the filters by conjunction, reflecting
		/// the expected behavior.
		/// </summary>
		/// <param name="filterRules"></param>
		/// <returns></returns>
		public static BooleanValue MigrateFilterRules( IEnumerable<EventListFilterRule> filterRules )
		{
			BooleanValue value = null;
			if (filterRules != null && filterRules.Any())
			{
				value = filterRules.First();
				var tail = filterRules.Skip( 1 );
				if( tail.Any() )
					value = new BinaryOperation()
					        {
						        Operator = BinaryOperator.And,
								Left = value,
						        Right = MigrateFilterRules( tail )
					        };
			}
			return value;
		}
	}
}

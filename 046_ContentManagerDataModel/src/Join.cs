using System;
using System.Collections.Generic;
using ZalvaTro.Base;
using System.Xml.Serialization;

namespace ContentManager.DataModel
{
	/// <summary>
	/// Defines how source data sets should be combined to produce the joined data set.
	/// </summary>
	[XmlInclude(typeof(LookupJoin))]
	[XmlInclude(typeof(OuterJoin))]
	[XmlInclude(typeof(UnionJoin))]
	[Serializable]
	public class Join : BaseLevel
    {
        #region Implementation

		#region Variables

		/// <summary>
		/// The list is created up front and its contents are replaced through ProcessListChange.
		/// The reference itself is not swapped.
		/// </summary>
		[XmlIgnore]
		private IList<FieldMapping> _fieldMappings = new List<FieldMapping>();

		#endregion

		#region Properties

		/// <summary>
		/// The mappings that exist from fields in each source to fields in the resulting joined data set.
		/// </summary>
		[XmlIgnore]
		[ExternalProperty("property_fieldMappings")]
		public virtual IEnumerable<FieldMapping> FieldMappings
		{
			get { return _fieldMappings; }
			// The setter replaces the contents of the existing list rather than storing the
			// caller's sequence.
			set { ProcessListChange(_fieldMappings, value); }
		}

		[XmlArray( "FieldMappings" )]
		public virtual FieldMapping[] SerializableFieldMappings
		{
			// Returns a fresh array each time, so changing it does not alter the mappings.
			get { return new List<FieldMapping>( FieldMappings ).ToArray(); }
			// A null array throws here when the List constructor runs.
			set { FieldMappings = new List<FieldMapping>(value); }
		}

		#endregion
		#region Implementation of virtual methods

		/// <summary>
		/// Returns a description of how the data sets should be combined.
		/// </summary>
		public override string ToString()
		{
			// Mappings are joined with " ; ". An empty list gives just "Inner join: ".
			return "Inner join: " + String.Join( " ; ", FieldMappings );

		}
		#endregion
		#endregion

        #region ILevel Members
		public override void Assign(Object source)
		{
			if (!ReferenceEquals(this, source))
			{
				base.Assign(source);
				var otherObj = (Join)source;
				// When cloning, the mappings are deep-copied so the two joins do not share
				// FieldMapping objects.
				FieldMappings =  (Cloning ? CloneEnumerable(otherObj.FieldMappings) : otherObj.FieldMappings);
			}
		}

		public override bool Equals(object obj)
		{
			// If the other object is null, or not a Join, they're not equal, return false.
			if (obj is not Join other)
				return false;

			// If these are different types of joins, they're not equal, return false.
			if (other.GetType() != typeof(Join))
				return false;

			return EqualsJoin((Join) obj);
		}

		/// <summary>
		/// Mappings are compared as sets in both directions, so order does not matter. Duplicates
		/// are not counted, so [a, a, b] equals [a, b].
		/// </summary>
		protected bool EqualsJoin(Join join)
		{
			var retVal = false;

			if (_fieldMappings is null)
			{
				retVal = join._fieldMappings is null;
			}
			else
			{
				if (join._fieldMappings is not null)
				{
					retVal = true;
					foreach (var map in _fieldMappings)
						retVal &= join._fieldMappings.Contains(map);
					if (retVal)
					{
						// In cases where one list was one element shorter than the other they were still evaluating as true, so we need to loop the stronger list.
						foreach (var otherMap in join._fieldMappings)
							retVal &= _fieldMappings.Contains(otherMap);
					}
				}
			}
			return retVal;
		}

		public override int GetHashCode()
		{
			// XOR is order-independent, which matches the order-blind EqualsJoin. Duplicate
			// mappings cancel each other out in the hash.
			var hash = 4242;
			var fieldMappings = FieldMappings;

			if (fieldMappings is not null)
			{
				foreach (var map in fieldMappings)
					hash ^= map.GetHashCode();
			}

			return hash;
		}

		/// <summary>
		/// A list of the fundamental persistable items that compose the current object.
		/// </summary>
		protected override IList<ILevel> DependentPersistentItems
		{
			get
			{
				var components = new List<ILevel>(base.DependentPersistentItems);
				// Every field mapping is persisted together with the join.
				components.AddRange(FieldMappings);
				return components;
			}
		}
		#endregion
	}
}

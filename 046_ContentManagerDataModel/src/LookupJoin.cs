using System;

namespace ContentManager.DataModel
{
	/// <summary>
	/// Represents a lookup join type.
	/// </summary>
	public class LookupJoin : Join
    {
		#region Implementation
		
		#region Implementation of virtual methods

		/// <summary>
		/// Returns a description of how the data sets should be combined.
		/// </summary>
		public override string ToString()
		{
			return "Lookup join: "
				+ String.Join(" ; ", FieldMappings);

		}
		#endregion
		#endregion

		#region ILevel Members

		public override bool Equals(object obj)
		{
			bool retVal = false;
			var other = obj as LookupJoin;
			// Any LookupJoin, subclasses included, is compared on its mappings alone. A plain Join
			// never matches because of the cast.
			if (other != null)
				retVal = EqualsJoin(other);
			return retVal;
		}

		public override int GetHashCode()
		{
			// Uses the mapping-only hash from Join, so it agrees with EqualsJoin.
			return base.GetHashCode();
		}
		#endregion

	}
}

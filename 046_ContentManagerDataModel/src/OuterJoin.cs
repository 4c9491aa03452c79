using System;
using ZalvaTro.Base;

namespace ContentManager.DataModel
{
	/// <summary>
	/// Represents an OUTER join type.
	/// </summary>
	public class OuterJoin : Join
    {
        public OuterJoin() : base() { }
        /// <summary>
        /// Copies the mappings and ids of any join, which turns an existing join into an outer one.
        /// </summary>
        public OuterJoin(Join join) : this()
        {
            Assign(join);
            // Ids are copied after Assign, so the new object keeps the identity of the source
            // join.
            AssignIds(join);
        }

        #region Implementation
		#region Implementation of virtual methods

		/// <summary>
		/// Returns a description of how the data sets should be combined.
		/// </summary>
		public override string ToString()
		{
			return "Outer join: "
				+ String.Join(" ; ", FieldMappings);

		}
		#endregion
		#endregion

        #region ILevel Members

        public override bool Equals(object obj)
		{
			bool retVal = false;
			// Only OuterJoins match. Equal mappings in a Join or LookupJoin do not make them
			// equal.
			var other = obj as OuterJoin;
			if (other != null)
				retVal = EqualsJoin(other);
			return retVal;
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}
		#endregion

	}
}

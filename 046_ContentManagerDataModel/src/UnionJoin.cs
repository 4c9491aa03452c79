/*
 * A join of the union kind, built either empty as a prototype or as a copy of another join. It
 * displays as "Union" and equals only another UnionJoin that passes EqualsJoin.
 */
using System;

namespace ContentManager.DataModel
{
    public class UnionJoin : Join
    {
        /// <summary>
        /// Constructor for prototypes
        /// </summary>
        public UnionJoin()
        {
        }

        /// <summary>
        /// Copies from the given join through both base methods, calling Assign first and then
        /// AssignIds.
        /// </summary>
        public UnionJoin(Join join)
        {
            Assign(join);
            AssignIds(join);
        }

        public override string ToString()
        {
            return "Union";
        }

        #region Overrides of Object

        public override bool Equals(object obj)
        {
            bool equals = false;

            if (obj is UnionJoin join)
                equals = EqualsJoin(join);

            return equals;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        #endregion
    }
}

/*
 * NHibernate type for a column that holds a whole array of cloneable items, stored through
 * BaseLevelXmlType with T[] as the mapped type. Arrays meet its class and ICloneable constraints.
 * Copies clone each element, and equality and hashing go through the shared list helpers.
 * TriggeredBehaviorArrayType fixes T to one element type.
 */
using ContentManager.DataModel;
using ZalvaTro.Base;
using System;
using System.Linq;

namespace ContentManager.Services.DataAccess
{
    public class EntityArrayType<T> : BaseLevelXmlType<T[]> where T : ICloneable
    {
        public override object DeepCopy(object value)
        {
            T[] retVal = null;
            T[] array = value as T[];
            if (array != null)
            {
                // Keeps length and order, and null elements stay default. For example, [a, null]
                // becomes [Clone of a, null].
                retVal = array.Select(x => x != null ? (T)x.Clone() : default(T)).ToArray();
            }
            return retVal;
        }

        public override bool Equals(object x, object y)
        {
            return EqualsHelpers.ListEquals(x as T[], y as T[]);
        }

        public override int GetHashCode(object x)
        {
            return HashHelper.GetHashCode<T>(x as T[]);
        }
    }

    public class TriggeredBehaviorArrayType : EntityArrayType<TriggeredBehavior> { }
}

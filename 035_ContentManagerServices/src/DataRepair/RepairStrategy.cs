/*
 * Base for the repair steps of each level type. It holds the shared session and provides a helper
 * that filters nulls out of a sequence.
 */
using ContentManager.DataModel;
using System.Collections.Generic;

namespace ContentManager.Services.DataRepair
{
    public abstract class RepairStrategy
    {
        public RepairStrategy(RepairStrategySession session)
        {
            Session = session;
        }

        /// <summary>
        /// Does nothing by default.
        /// </summary>
        public virtual void Execute()
        {
        }

        protected RepairStrategySession Session { get; private set; }

        /// <summary>
        /// Always builds a new list in the original order; items itself must not be null. For [a,
        /// null, b] it returns [a, b] and sets the flag.
        /// </summary>
        protected IEnumerable<T> FindNullChildren<T>(IEnumerable<T> items, out bool nullChildrenFound)
        {
            nullChildrenFound = false;
            var result = new List<T>();
            foreach(var item in items)
            {
                if (item != null)
                {
                    result.Add(item);
                }
                else
                {
                    nullChildrenFound = true;
                }
            }
            return result;
        }
    }
}

/*
 * Shared state of one repair run: the identity map of all loaded entities and the growing list of
 * repairs that the strategies append to.
 */
using ContentManager.DataModel;
using System.Collections.Generic;

namespace ContentManager.Services.DataRepair
{
    public class RepairStrategySession
    {
        private List<RepairItem> _repairs = new List<RepairItem>();

        public RepairStrategySession(IdentityMap entityMap)
        {
            EntityMap = entityMap;
        }

        public IdentityMap EntityMap { get; private set; }

        public void AddRepair(RepairItem repairItem)
        {
            _repairs.Add(repairItem);
        }

        /// <summary>
        /// Returns the underlying list, so repairs added later also show through a reference taken
        /// earlier.
        /// </summary>
        public IEnumerable<RepairItem> Repairs
        {
            get
            {
                return _repairs;
            }
        }
    }
}

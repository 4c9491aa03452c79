/*
 * A FlyGrid whose row sorting uses FlyGridRowComparer, which falls back to the
 * DefaultSortColumnName column as the last tie-breaker.
 */
using NineRays.Windows.Forms.Data;
using NineRays.Windows.Forms.Grids;

using System.Collections;
using System.Collections.Generic;

namespace ContentManager.UI.TreeGrid
{
    public class TreeGrid : NineRays.Windows.Forms.FlyGrid
    {
        public const string DefaultSortColumnName = "Name";

        protected override IComparer GetComparer(object sender, Column[] sortColumns)
        {
            return new FlyGridRowComparer(sortColumns);
        }
    }
}

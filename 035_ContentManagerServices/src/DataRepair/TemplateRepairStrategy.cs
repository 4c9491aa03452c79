/*
 * Removes null regions from a format template, logging one repair per null entry. The regions
 * themselves are not examined further.
 */
using ContentManager.DataModel;
using System.Collections.Generic;

namespace ContentManager.Services.DataRepair
{
    public class TemplateRepairStrategy : RepairStrategy
    {
        private FormatTemplate _template;

        public TemplateRepairStrategy(FormatTemplate template, RepairStrategySession session) : base(session)
        {
            _template = template;
        }

        public override void Execute()
        {
            // Loops over a copy because DeleteRegion changes the template's list.
            foreach (var region in new List<FormatTemplateRegion>(_template.FormatTemplateRegions))
            {
                if (region == null)
                {
                    _template.DeleteRegion(region);
                    Session.AddRepair(new RemoveListGapsRepairItem(_template, "Regions"));
                }
            }
        }
    }
}

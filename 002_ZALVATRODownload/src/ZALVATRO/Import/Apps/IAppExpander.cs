/*
 * Expands a scheduled app for a machine into scheduled format templates. The templates and
 * contents it involves come back through out parameters. AppsPath is settable.
 */
using System.Collections.Generic;
using ContentManager.DataModel;
using ContentManager.DataModel.Apps;

namespace ZALVATRO.Import.Apps
{
    public interface IAppExpander
    {
        string AppsPath { get; set; }

        IEnumerable<ScheduledFormatTemplate> Expand(
			ScheduledSignApp scheduledApp,
			Machine machine,
			IDataLookupHelper dataHelper,
			out IEnumerable<FormatTemplate> templates,
			out IEnumerable<Content> contents);
    }
}

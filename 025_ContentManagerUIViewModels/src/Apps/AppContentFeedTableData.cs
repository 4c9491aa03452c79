/*
 * Pairs a content id with its own list of key-value table data, copied from the given pairs or
 * empty when none are given, so later changes to the caller's sequence do not show here.
 */
using System;
using System.Collections.Generic;

namespace ContentManager.UI.ViewModels.Apps;

public class AppContentFeedTableData
{
    public AppContentFeedTableData(Guid contentId, IEnumerable<KeyValuePair<string, string>> tableData = null)
    {
        ContentId = contentId;
        TableData = (tableData == null) ? new List<KeyValuePair<string, string>>() : new List<KeyValuePair<string, string>>(tableData);
    }

    public Guid ContentId { get; }

    public IEnumerable<KeyValuePair<string, string>> TableData { get; }
}

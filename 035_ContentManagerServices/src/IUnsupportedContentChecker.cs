/*
 * Returns a set of Content items for a machine, given a lookup helper and a flag for whether an
 * export is under way.
 */
using System.Collections.Generic;
using ContentManager.DataModel;

namespace ContentManager.Services
{
    public interface IUnsupportedContentChecker
    {
        ISet<Content> Check(Machine machine, IDataLookupHelper dataHelper, bool isExporting);
    }
}

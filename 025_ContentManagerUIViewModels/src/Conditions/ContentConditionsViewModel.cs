/*
 * Condition editor view model tied to one Content: it hands the content's Condition to the base
 * class and, when asked to find variables, passes the owning content and the optional variables
 * map to the collector.
 */
using ContentManager.DataModel;
using ZALVATRO.ContentManagerShared.Conditions;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ContentManager.UI.ViewModels.Conditions;

public class ContentConditionsViewModel : ConditionsViewModel
{
    /// <summary>
    /// Each shorter constructor chains to the five-argument one with null for the missing
    /// arguments, then assigns the same values again.
    /// </summary>
    public ContentConditionsViewModel(Content content, IDataLookupHelper dataHelper, CloudLabelRetrievalSettings cloudSettings)
        : this(content, dataHelper, cloudSettings, null)
    {
        OwnerContent = content;
    }

    public ContentConditionsViewModel(Content content, IDataLookupHelper dataHelper, CloudLabelRetrievalSettings cloudSettings, IDictionary<string, string> variables)
        : this(content, dataHelper, cloudSettings, variables, null)
    {
        OwnerContent = content;
        Variables = variables;
    }

    public ContentConditionsViewModel(Content content, IDataLookupHelper dataHelper, CloudLabelRetrievalSettings cloudSettings, IDictionary<string, string> variables, IVariablesCollector collector)
        : base(dataHelper, content.Condition, content, cloudSettings, collector)
    {
        OwnerContent = content;
        Variables = variables;
    }

    private IDictionary<string, string> Variables { get; }

    private Content OwnerContent { get; set; }

    protected override async Task<FindVariablesResult> FindVariablesUsingCollector()
    {
        var collector = Collector;
        var result = await collector.FindVariablesForContent(OwnerContent, Variables);
        // Value definitions are refreshed from the collector after the search so they reflect what
        // it found for this content.
        SetValueDefinitions(collector);
        return result;
    }
}

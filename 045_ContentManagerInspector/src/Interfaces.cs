/*
 * Declares the shared vocabulary of the inspector: the contexts a found reference can come from,
 * the kinds of report, a report contract that gives one category per report type and renders
 * itself as HTML, and an inspector contract that turns one node into a list of component
 * references.
 */
using ContentManager.DataModel;

namespace ContentManager.Inspector;

public enum ContextType
{
	Unknown,
	Variables,
	LiveData,
	LiveDataLayout,
	LiveDataMarkup,
	Script,
	Content,
	Interactivity,
	PlayTrigger,
	StopTrigger,
	RowInteractivity,
	Condition,
	Filter,
	Url,
	PlayContent,
	ShowList,
	Restart,
	Keyboard,
	Command,
	Layout,
	FieldData,
	Progressive,
	Wayfinding,
	ContentProperty,
	Chart
}

public delegate void DynamicUrlIteratorCallback(DynamicUrl location, ScheduledContent scheduledContent, ContextType primaryContext, string secondaryContext);

public interface IReport
{
	string Name { get; }
	List<ReportType> ReportTypes { get; }
	ReportCategory Data(ReportType type);
	string ToHtml();
	void Clear();
	bool IsFilterable { get; }
}

public enum ReportType
{
	Unknown,
	ResourceListing,
	VariableListing,
	ContentInspector,
	ComparisonReport
}

public interface IInspector
{
	List<ComponentReference> Inspect(ILevel node);
}

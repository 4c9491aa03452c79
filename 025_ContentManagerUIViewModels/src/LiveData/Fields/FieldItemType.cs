/*
 * Lists kinds of field items; all but Field and Expression carry a Description attribute holding
 * display text.
 */
using System.ComponentModel;

namespace ContentManager.UI.ViewModels.LiveData.Fields;

public enum FieldItemType
{
    Field,
    Expression,
    [Description("Built-in")]
    Builtin,
    [Description("Pagination")]
    Pagination,
    [Description("Quick Index")]
    QuickIndex,
    [Description("Date/Time")]
    Clock,
}

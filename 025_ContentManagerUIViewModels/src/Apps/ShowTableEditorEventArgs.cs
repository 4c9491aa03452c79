/*
 * Event arguments for showing a table editor. Rows are column-name-to-value dictionaries with
 * optional translations and column names, and the handler writes back TableData and
 * EditWasAccepted.
 */
using ContentManager.DataModel;

namespace ContentManager.UI.ViewModels.Apps;

public class ShowTableEditorEventArgs : EventArgs {
    public ShowTableEditorEventArgs(IEnumerable<IDictionary<string, string>> tableData, Translations? translations, IEnumerable<string> columnNames) {
        TableData = tableData;
        TableTranslations = translations;
        ColumnNames = columnNames;
    }

    public Translations? TableTranslations { get; }
    public IEnumerable<string> ColumnNames { get; }
    public bool EditWasAccepted { get; set; }
    public IEnumerable<IDictionary<string, string>>? TableData { get; set; }
}

using System.Collections.Generic;
using System.Windows.Forms;
using ContentManager.DataModel;
using ContentManager.DataModel.Apps;

namespace ContentManager.UI.Apps;

/// <summary>
/// Edits the default-culture translations of an app parameter's texts (its name, the label key, and its
/// description, the help text key); an empty translation removes the entry, so the key itself shows.
/// </summary>
public class TranslationForm : Form
{
    readonly DataGridView _grid = new DataGridView
    {
        Dock = DockStyle.Fill,
        AllowUserToAddRows = false,
        AllowUserToDeleteRows = false,
        RowHeadersVisible = false,
        AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
    };

    public TranslationForm(Translations translations, SignAppMetaParameter metaParameter)
    {
        Text = "Translations";
        StartPosition = FormStartPosition.CenterParent;
        ShowInTaskbar = false;
        ClientSize = new System.Drawing.Size(480, 200);
        _grid.Columns.Add("text", "Text");
        _grid.Columns.Add("translation", "Translation (" + translations.DefaultCulture.DisplayName + ")");
        _grid.Columns[0].ReadOnly = true;

        translations.TranslationTables.TryGetValue(translations.DefaultCulture, out var table);
        foreach (var key in new[] { metaParameter.Name, metaParameter.Description })
        {
            if (!string.IsNullOrEmpty(key))
            {
                string value = null;
                table?.Entries.TryGetValue(key, out value);
                _grid.Rows.Add(key, value);
            }
        }

        var okButton = new Button { Text = "OK", DialogResult = DialogResult.OK };
        var cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
        var buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, Dock = DockStyle.Bottom, AutoSize = true };
        buttons.Controls.AddRange(new Control[] { cancelButton, okButton });
        Controls.Add(_grid);
        Controls.Add(buttons);
        AcceptButton = okButton;
        CancelButton = cancelButton;
    }

    public bool HasItemsToTranslate => _grid.Rows.Count > 0;

    /// <summary>Stores the translations as edited in the default culture's table.</summary>
    public void Write(Translations translations)
    {
        _grid.EndEdit();
        IDictionary<string, string> entries = translations.GetDefaultTranslation().Entries;
        foreach (DataGridViewRow row in _grid.Rows)
        {
            var key = (string)row.Cells[0].Value;
            var value = row.Cells[1].Value as string;
            if (string.IsNullOrEmpty(value))
            {
                entries.Remove(key);
            }
            else
            {
                entries[key] = value;
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using ContentManager.DataModel;
using ContentManager.DataModel.Apps;
using ContentManager.UI.ViewModels.Apps;

namespace ContentManager.UI.Apps
{
    /// <summary>
    /// Edits the labels of one app parameter's translatable texts (its name, description, group, columns and values),
    /// a language at a time. The form works on copies of the translation tables; <see cref="Write"/> puts the
    /// languages whose labels were changed back into the app's translations.
    /// </summary>
    public class TranslationForm : Form
    {
        readonly Translations _translations;
        readonly SignAppMetaParameter _metaParameter;
        readonly Dictionary<CultureInfo, TranslationViewModel> _viewModels = new Dictionary<CultureInfo, TranslationViewModel>();
        readonly ComboBox _languageComboBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 260 };
        readonly DataGridView _entriesGrid = new DataGridView
        {
            Dock = DockStyle.Fill,
            AutoGenerateColumns = false,
            AllowUserToAddRows = false,
            AllowUserToDeleteRows = false,
            AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
        };
        readonly BindingSource _entriesSource = new BindingSource();

        public TranslationForm(Translations translations, SignAppMetaParameter metaParameter)
        {
            _translations = translations;
            _metaParameter = metaParameter;

            Text = "Translations - " + metaParameter.Name;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = ShowInTaskbar = false;

            _entriesGrid.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Text", DataPropertyName = nameof(TranslationEntryViewModel.Name), ReadOnly = true });
            _entriesGrid.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Translation", DataPropertyName = nameof(TranslationEntryViewModel.Label) });
            _entriesGrid.DataSource = _entriesSource;

            // The languages already translated come first, then every other language.
            var cultures = translations.TranslationTables.Keys.Concat(new[] { translations.DefaultCulture })
                .Concat(CultureInfo.GetCultures(CultureTypes.NeutralCultures).Where(c => c != CultureInfo.InvariantCulture).OrderBy(c => c.DisplayName))
                .Distinct().ToList();
            _languageComboBox.DisplayMember = nameof(CultureInfo.DisplayName);
            _languageComboBox.DataSource = cultures;
            _languageComboBox.SelectedIndexChanged += (s, e) => ShowLanguage((CultureInfo)_languageComboBox.SelectedItem);

            var languagePanel = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true, Padding = new Padding(4) };
            languagePanel.Controls.Add(new Label { Text = "Language:", AutoSize = true, Anchor = AnchorStyles.Left });
            languagePanel.Controls.Add(_languageComboBox);

            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            ok.Click += (s, e) => _entriesGrid.EndEdit();
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, AutoSize = true };
            buttons.Controls.Add(cancel);
            buttons.Controls.Add(ok);
            AcceptButton = ok;
            CancelButton = cancel;

            Controls.Add(_entriesGrid);
            Controls.Add(languagePanel);
            Controls.Add(buttons);
            ClientSize = new Size(480, 360);

            ShowLanguage(translations.DefaultCulture);
        }

        /// <summary>False when the parameter has no text to translate.</summary>
        public bool HasItemsToTranslate => ViewModelFor(_translations.DefaultCulture).TranslationEntries.Count > 0;

        /// <summary>Writes the edited languages into <paramref name="translations"/>; an emptied label removes its entry.</summary>
        public void Write(Translations translations)
        {
            foreach (var pair in _viewModels.Where(p => p.Value.IsDirty))
            {
                if (!translations.TranslationTables.TryGetValue(pair.Key, out Translation table))
                {
                    table = translations.TranslationTables[pair.Key] = new Translation(pair.Key);
                }
                pair.Value.Write(table);
            }
        }

        TranslationViewModel ViewModelFor(CultureInfo culture)
        {
            if (!_viewModels.TryGetValue(culture, out TranslationViewModel viewModel))
            {
                var table = _translations.TranslationTables.TryGetValue(culture, out Translation existing)
                    ? (Translation)existing.Clone()
                    : new Translation(culture);
                viewModel = new TranslationViewModel(table, _metaParameter);
                viewModel.SetTranslationEntries(_metaParameter);
                // Reading the labels marks the entries changed; only the user's edits count.
                viewModel.MarkClean();
                _viewModels[culture] = viewModel;
            }
            return viewModel;
        }

        void ShowLanguage(CultureInfo culture)
        {
            if (culture == null)
            {
                return;
            }
            _entriesGrid.EndEdit();
            _entriesSource.DataSource = ViewModelFor(culture).TranslationEntries;
            if (!Equals(_languageComboBox.SelectedItem, culture))
            {
                _languageComboBox.SelectedItem = culture;
            }
        }
    }
}

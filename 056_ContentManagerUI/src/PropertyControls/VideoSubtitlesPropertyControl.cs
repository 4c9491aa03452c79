using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using ContentManager.DataModel;
using ContentManager.Services;

namespace ContentManager.UI.PropertyControls
{
    /// <summary>
    /// A video's subtitle files, one row a language: the language and the file's location. A row needs both; a language
    /// may stand once.
    /// </summary>
    public class VideoSubtitlesPropertyControl : EntityPropertiesControl
    {
        readonly DataGridView _grid = new DataGridView
        {
            Location = new Point(0, 0),
            Size = new Size(382, 150),
            AllowUserToAddRows = true,
            AllowUserToDeleteRows = true,
            RowHeadersWidth = 24,
            AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
        };
        IDictionary<string, DynamicUrl> _originalFiles = new Dictionary<string, DynamicUrl>();

        public VideoSubtitlesPropertyControl()
        {
            Size = new Size(382, 150);
            _grid.Columns.Add("Language", "Language");
            _grid.Columns.Add("File", "Subtitle file");
            _grid.Columns[0].FillWeight = 30;
            Controls.Add(_grid);
            _grid.CellValueChanged += (s, e) => RaiseStateChanged();
            _grid.RowsRemoved += (s, e) => RaiseStateChanged();
        }

        public override string Caption => "Subtitles";

        public override bool IsReadOnly
        {
            get => base.IsReadOnly;
            set
            {
                base.IsReadOnly = value;
                _grid.ReadOnly = value;
                _grid.AllowUserToAddRows = _grid.AllowUserToDeleteRows = !value;
            }
        }

        public override bool IsValid
        {
            get
            {
                if (!IsValidityEnforced)
                    return true;
                var languages = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                foreach (var (language, file) in Rows())
                {
                    if (language.Length == 0 || file.Length == 0 || !languages.Add(language))
                        return false;
                }
                return true;
            }
        }

        IEnumerable<(string language, string file)> Rows()
        {
            foreach (DataGridViewRow row in _grid.Rows)
            {
                if (row.IsNewRow)
                    continue;
                yield return ((row.Cells[0].Value as string ?? string.Empty).Trim(), (row.Cells[1].Value as string ?? string.Empty).Trim());
            }
        }

        public override void Read(object value, IDataProviderHelper provider)
        {
            base.Read(value, provider);
            _originalFiles = ((VideoContent)value).SubtitleFiles ?? new Dictionary<string, DynamicUrl>();
            _grid.Rows.Clear();
            foreach (var pair in _originalFiles)
                _grid.Rows.Add(pair.Key, pair.Value?.Path);
        }

        public override void Write(object value)
        {
            base.Write(value);
            var files = new Dictionary<string, DynamicUrl>();
            foreach (var (language, file) in Rows())
            {
                // An unchanged file keeps its location object (and its settings).
                files[language] = _originalFiles.TryGetValue(language, out var url) && url?.Path == file ? url : new DynamicUrl(file);
            }
            ((VideoContent)value).SubtitleFiles = files;
        }
    }
}

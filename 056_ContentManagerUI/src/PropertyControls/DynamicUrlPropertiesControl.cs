using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using ContentManager.DataModel;
using ContentManager.Services;
using ZalvaTro.Download.Context;

namespace ContentManager.UI.PropertyControls
{
    /// <summary>
    /// Edits an item's address (the DynamicUrl property named <see cref="PropertyName"/>): a path box, a browse
    /// button choosing a file and a clear button. The address must not be empty (unless allowed) and must end in one
    /// of the valid extensions when they are given.
    /// </summary>
    public class DynamicUrlPropertiesControl : UserControl
    {
        readonly TextBox _pathTextBox = new TextBox { Dock = DockStyle.Fill };
        readonly Button _browseButton = new Button { Text = "...", Dock = DockStyle.Right, Width = 28 };
        readonly Button _clearButton = new Button { Text = "X", Dock = DockStyle.Right, Width = 28, Visible = false };
        DynamicUrl _dynamicUrl = new DynamicUrl();
        bool _isReadOnly;
        bool _canClear;
        bool _canBrowse = true;
        bool _canEditPath = true;
        bool _reading;

        public DynamicUrlPropertiesControl()
        {
            _pathTextBox.TextChanged += PathTextBox_TextChanged;
            _browseButton.Click += BrowseButton_Click;
            _clearButton.Click += (s, e) => DynamicUrl = null;
            Controls.Add(_pathTextBox);
            Controls.Add(_clearButton);
            Controls.Add(_browseButton);
            Height = 23;
        }

        public event EventHandler ValueChanged;

        /// <summary>Raised when the user chose an address with the browse button.</summary>
        public event EventHandler UrlSelected;

        /// <summary>The item property holding the address.</summary>
        [DefaultValue("DynamicUrl")]
        public string PropertyName { get; set; } = "DynamicUrl";

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IPlayerContext Context { get; set; }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public DynamicUrl DynamicUrl
        {
            get => DynamicUrl.IsNullOrEmpty(_dynamicUrl) ? null : _dynamicUrl;
            set
            {
                _dynamicUrl = value == null ? new DynamicUrl() : (DynamicUrl)value.Clone();
                _reading = true;
                _pathTextBox.Text = _dynamicUrl.Path;
                _reading = false;
                OnValueChanged();
            }
        }

        public bool IsReadOnly
        {
            get => _isReadOnly;
            set { _isReadOnly = value; UpdateButtons(); }
        }

        public bool UseValidation { get; set; } = true;
        public bool CanBeEmpty { get; set; }
        public bool CanChangeDeploymentBehavior { get; set; } = true;
        public bool CanBrowseContent { get; set; }
        public bool CanUseDynamicUrl { get; set; } = true;
        public bool CanUpload { get; set; }
        public string DynamicUrlDialogCaption { get; set; }
        public string FileDialogFilter { get; set; }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IEnumerable<string> ValidExtensions { get; set; }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IEnumerable<Type> BrowseContentTypes { get; set; }

        /// <summary>The local file chosen to be uploaded for this address (null when none).</summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string UploadedFilePath { get; set; }

        /// <summary>The name of the cloud item the address points at (null when it points at none).</summary>
        [Browsable(false)]
        public string CloudItemName { get; private set; }

        public bool CanClear
        {
            get => _canClear;
            set { _canClear = value; UpdateButtons(); }
        }

        public bool CanBrowse
        {
            get => _canBrowse;
            set { _canBrowse = value; UpdateButtons(); }
        }

        public bool CanEditPath
        {
            get => _canEditPath;
            set { _canEditPath = value; UpdateButtons(); }
        }

        /// <summary>Why the address cannot be kept (null when it can).</summary>
        [Browsable(false)]
        public string ErrorMessage
        {
            get
            {
                if (!UseValidation)
                    return null;
                if (DynamicUrl == null)
                    return CanBeEmpty ? null : "Please enter a URL.";
                var extensions = ValidExtensions?.ToList();
                if (extensions != null && extensions.Count > 0)
                {
                    string extension = System.IO.Path.GetExtension(_dynamicUrl.Path.Split('?')[0]);
                    if (!extensions.Any(x => string.Equals(x.TrimStart('*', '.'), extension.TrimStart('.'), StringComparison.OrdinalIgnoreCase)))
                        return $"The file type '{extension}' is not supported here.";
                }
                return null;
            }
        }

        [Browsable(false)]
        public bool IsValid => ErrorMessage == null;

        public void Read(object value, IDataProviderHelper provider)
        {
            DynamicUrl = value?.GetType().GetProperty(PropertyName)?.GetValue(value) as DynamicUrl;
        }

        public void Write(object value)
        {
            var property = value?.GetType().GetProperty(PropertyName);
            if (property != null && property.CanWrite && !IsReadOnly)
                property.SetValue(value, DynamicUrl);
        }

        void UpdateButtons()
        {
            _pathTextBox.ReadOnly = _isReadOnly || !_canEditPath;
            _browseButton.Visible = _canBrowse && !_isReadOnly;
            _clearButton.Visible = _canClear && !_isReadOnly;
        }

        void PathTextBox_TextChanged(object sender, EventArgs e)
        {
            if (_reading)
                return;
            _dynamicUrl.Path = _pathTextBox.Text.Trim();
            OnValueChanged();
        }

        void BrowseButton_Click(object sender, EventArgs e)
        {
            using (var dialog = new OpenFileDialog { Title = DynamicUrlDialogCaption ?? "Select File" })
            {
                if (!string.IsNullOrEmpty(FileDialogFilter))
                    dialog.Filter = FileDialogFilter;
                if (dialog.ShowDialog(this) != DialogResult.OK)
                    return;
                DynamicUrl = new DynamicUrl(dialog.FileName);
                UrlSelected?.Invoke(this, EventArgs.Empty);
            }
        }

        void OnValueChanged() => ValueChanged?.Invoke(this, EventArgs.Empty);
    }
}

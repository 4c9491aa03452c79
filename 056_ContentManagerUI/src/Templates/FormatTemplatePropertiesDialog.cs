using System;
using System.Drawing;
using System.Windows.Forms;
using ContentManager.UI.Controls;
using ContentManager.DataModel;
using ContentManager.UI.PropertyControls;
using ContentManager.UI.Settings;
using ZalvaTro.Download.Context;
using UiUtil = ContentManager.UI.Utilities.UiUtil;

namespace ContentManager.UI.Templates
{
    /// <summary>
    /// Edits a template's own properties: name, size, background color and background media.
    /// Read fills the controls, Write stores them; nothing reaches the template before Write. The
    /// data helper is not needed by these properties.
    /// </summary>
    public class FormatTemplatePropertiesDialog : Form
    {
        private readonly TextBox _nameTextBox = new TextBox { Width = 260 };
        private readonly TextBox _sizeTextBox = new TextBox { Width = 120 };
        private readonly TextBox _colorBox = new TextBox { Width = 60, ReadOnly = true };
        private readonly UrlBasedPropertiesControl _backgroundUrlControl = new UrlBasedPropertiesControl
        {
            CanBeEmpty = true,
            CanBrowseContent = true,
            CanClear = true,
            DynamicUrlDialogCaption = "Select Background Media",
            Width = 360,
        };
        private Color _backColor;

        public FormatTemplatePropertiesDialog(Services.IDataProviderHelper dataHelper, IPlayerContext context)
        {
            _backgroundUrlControl.Context = context;
            _backgroundUrlControl.FileDialogFilter = ContentDescriptor.FileDialogFilter(typeof(ImageContent));
            _backgroundUrlControl.BrowseContentTypes = new[] { typeof(ImageContent), typeof(VideoContent) };
            _backgroundUrlControl.ValidExtensions = ContentDescriptor.ValidFileExtensions(typeof(ImageContent));

            var browseColorButton = new Button { Text = "...", Width = 30 };
            browseColorButton.Click += BrowseColorButton_Click;
            var clearColorButton = new Button { Text = "Clear", Width = 60 };
            clearColorButton.Click += (s, e) => BackColorValue = Color.Transparent;
            var colorPanel = new FlowLayoutPanel { AutoSize = true, Margin = Padding.Empty };
            colorPanel.Controls.AddRange(new Control[] { _colorBox, browseColorButton, clearColorButton });

            var table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, Padding = new Padding(8) };
            table.Controls.Add(new Label { Text = "Name:", AutoSize = true }, 0, 0);
            table.Controls.Add(_nameTextBox, 1, 0);
            table.Controls.Add(new Label { Text = "Size:", AutoSize = true }, 0, 1);
            table.Controls.Add(_sizeTextBox, 1, 1);
            table.Controls.Add(new Label { Text = "Background color:", AutoSize = true }, 0, 2);
            table.Controls.Add(colorPanel, 1, 2);
            table.Controls.Add(new Label { Text = "Background:", AutoSize = true }, 0, 3);
            table.Controls.Add(_backgroundUrlControl, 1, 3);

            Controls.Add(table);
            DialogLayout.Initialize(this, "Template Properties", new Size(400, 240)).Click += OkButton_Click;
        }

        private Color BackColorValue
        {
            get => _backColor;
            set
            {
                _backColor = value;
                _colorBox.BackColor = Color.FromArgb(255, value);
            }
        }

        /// <summary>
        /// The values are read from template; originalTemplate is the stored template whose
        /// background URL is kept when the dialog leaves it unset.
        /// </summary>
        public void Read(FormatTemplate template, FormatTemplate originalTemplate)
        {
            _nameTextBox.Text = template.Name;
            _sizeTextBox.Text = Util.Forms.SizeToText(template.Size);
            BackColorValue = template.BackColor;
            _backgroundUrlControl.DynamicUrl = template.BackgroundUrl ?? originalTemplate.BackgroundUrl ?? new DynamicUrl(DeploymentBehavior.CopyFile);
        }

        public void Write(FormatTemplate template)
        {
            template.Name = _nameTextBox.Text;
            template.Size = Util.Forms.SizeFromText(_sizeTextBox.Text, null);
            template.BackColor = BackColorValue;
            template.BackgroundUrl = _backgroundUrlControl.DynamicUrl;
        }

        /// <summary>
        /// A size that does not parse keeps the dialog open.
        /// </summary>
        private void OkButton_Click(object sender, EventArgs e)
        {
            if (!Util.Forms.TrySizeFromText(_sizeTextBox.Text, null, out var size) || size.Width <= 0 || size.Height <= 0)
            {
                MessageBox.Show(this, "Please enter the size as width x height, e.g. 1920x1080.", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                DialogResult = DialogResult.None;
            }
        }

        private void BrowseColorButton_Click(object sender, EventArgs e)
        {
            var result = UiUtil.ShowColorDialog(this, BackColorValue, new UserSettings(), @"Background Color");
            if (result.HasValue)
            {
                BackColorValue = result.Value;
            }
        }
    }
}

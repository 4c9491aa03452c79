using System;
using System.Drawing;
using System.Windows.Forms;
using ContentManager.DataModel;
using ZalvaTro.Download.Context;

namespace ContentManager.UI.Templates
{
    /// <summary>
    /// Hosts a <see cref="FormatTemplateEditor"/> for one template, with commands to add a region,
    /// edit the template's properties, list the regions and zoom. The editor works on a copy: Write
    /// stores the edits after OK.
    /// </summary>
    public class FormatTemplateEditorDialog : Form
    {
        private static readonly decimal[] Scales = { 0.25M, 0.5M, 0.75M, 1M, 1.5M, 2M };

        private readonly FormatTemplateEditor _editor;
        private readonly IDataProviderServiceContainer _container;
        private readonly IPlayerContext _context;
        private readonly ToolStripComboBox _zoomComboBox = new ToolStripComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        private TemplateEditorRegionListForm _regionListForm;

        public FormatTemplateEditorDialog(IDataProviderServiceContainer container, IPlayerContext context, OperationChecker opChecker)
        {
            _container = container;
            _context = context;
            _editor = new FormatTemplateEditor(this, container, context, opChecker);

            Text = "Template Editor";
            ClientSize = new Size(1000, 700);
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;

            var toolStrip = new ToolStrip { Dock = DockStyle.Top };
            toolStrip.Items.Add(new ToolStripButton("&New Region", null, (s, e) => _editor.NewRegion(0)));
            toolStrip.Items.Add(new ToolStripButton("&Template Properties...", null, (s, e) => EditTemplateProperties()));
            toolStrip.Items.Add(new ToolStripButton("&Regions...", null, (s, e) => ShowRegionList()));
            toolStrip.Items.Add(new ToolStripSeparator());
            toolStrip.Items.Add(new ToolStripLabel("Zoom:"));
            foreach (var scale in Scales)
            {
                _zoomComboBox.Items.Add($"{scale * 100:0}%");
            }
            _zoomComboBox.SelectedIndexChanged += (s, e) => _editor.TemplateScale = Scales[_zoomComboBox.SelectedIndex];
            toolStrip.Items.Add(_zoomComboBox);

            var editorPanel = new Panel { Dock = DockStyle.Fill, AutoScroll = true, BackColor = SystemColors.AppWorkspace };
            editorPanel.Controls.Add(_editor);

            var okButton = new Button { Text = "OK", DialogResult = DialogResult.OK, Width = 80 };
            var cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Width = 80 };
            CancelButton = cancelButton;
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 36 };
            buttons.Controls.AddRange(new Control[] { cancelButton, okButton });

            Controls.Add(editorPanel);
            Controls.Add(toolStrip);
            Controls.Add(buttons);
        }

        /// <summary>
        /// When set, the template properties dialog opens as soon as the editor is shown (for a
        /// new template).
        /// </summary>
        public bool ShowPropertiesOnStartup { get; set; }

        public void Read(FormatTemplate template)
        {
            _editor.Read(template);
            Text = "Template Editor - " + template?.Name;
            _zoomComboBox.SelectedIndex = Array.IndexOf(Scales, FitScale(template));
        }

        public void Write(FormatTemplate template) => _editor.Write(template);

        /// <summary>
        /// The largest listed zoom that fits the template into the editor area, or the smallest one.
        /// </summary>
        private decimal FitScale(FormatTemplate template)
        {
            if (template == null || template.Size.Width <= 0 || template.Size.Height <= 0)
                return 1M;
            decimal fit = Math.Min(900M / template.Size.Width, 600M / template.Size.Height);
            decimal scale = Scales[0];
            foreach (var s in Scales)
            {
                if (s <= fit)
                    scale = s;
            }
            return scale;
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            if (ShowPropertiesOnStartup)
            {
                EditTemplateProperties();
            }
        }

        /// <summary>
        /// The properties are written into the editor's working copy, so Cancel on this dialog
        /// still drops them.
        /// </summary>
        private void EditTemplateProperties()
        {
            var template = _editor.FormatTemplate;
            if (template == null)
                return;
            using (var dialog = new FormatTemplatePropertiesDialog(_container.DataProviderService, _context))
            {
                dialog.Read(template, _editor.OriginalFormatTemplate);
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    dialog.Write(template);
                    Text = "Template Editor - " + template.Name;
                    _editor.OriginalTemplateSize = template.Size;
                    _editor.CheckBounds();
                    _editor.CheckBackgroundImage();
                }
            }
        }

        private void ShowRegionList()
        {
            if (_regionListForm == null || _regionListForm.IsDisposed)
            {
                _regionListForm = new TemplateEditorRegionListForm(_editor);
            }
            _regionListForm.Show();
            _regionListForm.Activate();
        }
    }
}

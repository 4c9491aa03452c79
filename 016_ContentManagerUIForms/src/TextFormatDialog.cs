/*
 * Hosts a FreeFormTextControl as an editable preview so the user can set a TextFormat, which the
 * dialog reads from and writes to that control. The constructor configures the control after
 * InitializeComponent creates it and limits size behaviors to shrink-to-fit and fixed. When the
 * control's editor is a TextBoxFieldEditor, it also makes the editor multiline. OK and Cancel
 * close the dialog with the matching DialogResult.
 */
using ContentManager.UI.ViewModels;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ContentManager.DataModel;

namespace ContentManager.UI.Forms
{
    public class TextFormatDialog : Form, ITextFormatDialog
    {
        private IContainer components;
        private Button cancelButton;
        private Button okButton;
        private LiveData.FreeFormTextControl previewTextControl;

        public TextFormatDialog(UISettings uiSettings, IDialogFactory dialogFactory)
        {
            InitializeComponent();

            // Must run after InitializeComponent, which creates previewTextControl.
            previewTextControl.DialogFactory = dialogFactory;
            previewTextControl.UISettings = uiSettings;
            previewTextControl.ShowOnlyTextFormatMenuItems();
            previewTextControl.CanSetSizeBehavior = true;
            previewTextControl.CanShowTextFormatMenuItems = true;

            AvailableSizeBehaviors = new[] { TextSizeBehavior.ShrinkToFit, TextSizeBehavior.Fixed };

            // Only a TextBoxFieldEditor gets multiline, wrapping settings and bounds covering the
            // whole control; other editors are left as they are.
            if (previewTextControl.Editor is Controls.TextBoxFieldEditor textBoxEditor)
            {
                textBoxEditor.TextBox.Multiline = true;
                textBoxEditor.TextBox.Bounds = new Rectangle(0, 0, previewTextControl.Width, previewTextControl.Height);
                textBoxEditor.TextBox.AcceptsReturn = true;
                textBoxEditor.TextBox.WordWrap = true;
            }

            previewTextControl.Text = "Preview text. Click to edit.\nClick upper-right button to change font, color, and alignment.";
        }

        /// <summary>
        /// Passes null for both settings and dialog factory.
        /// </summary>
        private TextFormatDialog()
            : this(null, null)
        { }

        public TextFormat TextFormat
        {
            // Each read builds a new TextFormat from the control's current state.
            get { return previewTextControl.CreateTextFormat(); }
            set
            {
                // A null value is ignored and leaves the current format in place.
                if (value != null)
                    previewTextControl.SetTextFormat(value);
            }
        }

        public IEnumerable<TextSizeBehavior> AvailableSizeBehaviors
        {
            get => previewTextControl.AvailableSizeBehaviors; 
            set => previewTextControl.AvailableSizeBehaviors = value;
        }

        /// <summary>
        /// The explicit interface member forwards to Form.ShowDialog so callers holding
        /// ITextFormatDialog can show the form modally.
        /// </summary>
        DialogResult ITextFormatDialog.ShowDialog(IWin32Window owner)
        {
            return base.ShowDialog(owner);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// The preview is anchored on all four sides so it grows with the dialog, while the buttons
        /// stay at the bottom right. AcceptButton and CancelButton map Enter and Escape to OK and
        /// Cancel.
        /// </summary>
        private void InitializeComponent()
        {
            this.cancelButton = new Button();
            this.okButton = new Button();
            this.previewTextControl = new LiveData.FreeFormTextControl();
            this.SuspendLayout();
            // 
            // cancelButton
            // 
            this.cancelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.cancelButton.DialogResult = DialogResult.Cancel;
            this.cancelButton.Location = new Point(358, 171);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new Size(75, 23);
            this.cancelButton.TabIndex = 4;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            // 
            // okButton
            // 
            this.okButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.okButton.DialogResult = DialogResult.OK;
            this.okButton.Location = new Point(277, 171);
            this.okButton.Name = "okButton";
            this.okButton.Size = new Size(75, 23);
            this.okButton.TabIndex = 3;
            this.okButton.Text = "OK";
            this.okButton.UseVisualStyleBackColor = true;
            // 
            // previewTextControl
            // 
            this.previewTextControl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.previewTextControl.BackgroundImageLayout = ImageLayout.None;
            this.previewTextControl.CanEdit = true;
            this.previewTextControl.CanResizeHorizontal = false;
            this.previewTextControl.CanResizeVertical = false;
            this.previewTextControl.EditOnClick = true;
            this.previewTextControl.HighlightedFilter = null;
            this.previewTextControl.Location = new Point(9, 6);
            this.previewTextControl.Margin = new Padding(0);
            this.previewTextControl.Name = "previewTextControl";
            this.previewTextControl.Size = new Size(424, 162);
            this.previewTextControl.TabIndex = 2;
            this.previewTextControl.Text = "Preview text";
            this.previewTextControl.TextFormatVariableName = null;
            this.previewTextControl.UseMnemonic = false;
            // 
            // TextFormatDialog
            // 
            this.AcceptButton = this.okButton;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new Size(445, 206);
            this.Controls.Add(this.previewTextControl);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.cancelButton);
            this.Icon = Properties.Resources.ContentManagerClient;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "TextFormatDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Text Format";
            this.ResumeLayout(false);
        }
    }
}

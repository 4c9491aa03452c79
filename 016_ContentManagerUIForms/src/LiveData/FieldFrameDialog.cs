/*
 * A modal Windows Forms dialog lets the user pick a frame shape (none, rectangle, circle or
 * square) with border and background colors, and shows a live preview of it. The Frame property is
 * how callers exchange data with it: the setter loads the style list and the two stored colors
 * from a given frame, and the getter builds a new frame from the current choices. A style change
 * rebuilds the cached preview frame, while a color change edits that frame in place; either way
 * only the preview area is invalidated, and OnPaint draws it through LabelFramePainter. The
 * _settingFrame flag holds off the rebuild while the setter is still changing the style list.
 */
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;

using ContentManager.DataModel;
using ContentManager.UI.Forms.Properties;
using ContentManager.UI.Shared.Settings;


namespace ContentManager.UI.Forms.LiveData
{
    public class FieldFrameDialog : Form
    {
        /// <summary>
        /// InitializeComponent must run first because it creates every control the later steps use.
        /// The style list is filled before its handler is attached, so selecting item 0 there does
        /// not fire the handler; the final UpdateFrameForDrawing call builds the initial preview.
        /// </summary>
        public FieldFrameDialog(IDialogFactory dialogFactory, IUserSettings userSettings)
        {
            this.InitializeComponent();

            this.DialogFactory = dialogFactory;
            this.UserSettings = userSettings;

            this.InitializeStyleComboBox();
            this.styleComboBox.SelectedIndexChanged += new EventHandler(this.styleComboBox_SelectedIndexChanged);

            this.backgroundColorButton.Click += new EventHandler(this.backgroundColorButton_Click);
            this.clearBackgroundColorButton.Click += new EventHandler(this.clearBackgroundColorButton_Click);
            this.borderColorButton.Click += new EventHandler(this.borderColorButton_Click);
            this.clearBorderColorButton.Click += new EventHandler(this.clearBorderColorButton_Click);

            // Painting the preview in OnPaint with double buffering stops invalidations from
            // flickering; UpdateStyles applies the changed style bits.
            SetStyle(ControlStyles.UserPaint, true);
            this.DoubleBuffered = true;

            this.CancelButton = this.cancelButton;
            this.AcceptButton = this.okButton;

            UpdateFrameForDrawing();
            UpdateStyles();
        }

        private IDialogFactory DialogFactory { get; }
        private IUserSettings UserSettings { get; }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            this.PaintPreview(e);
        }

        /// <summary>
        /// The preview spans groupBox1's width, from 4 pixels below the preview label to 20 pixels
        /// above the OK button. At the designer layout, the label's bottom is 89+13=102, so this
        /// gives left 12, top 106, right 286, bottom 190, which is 274 by 84.
        /// </summary>
        private Rectangle PreviewRectangle => Rectangle.FromLTRB(
            left: this.groupBox1.Left,
            top: this.previewLabel.Bottom + 4,
            right: this.groupBox1.Right,
            bottom: this.okButton.Top - 20);
        /// <summary>
        /// The invalidated region is 2 pixels larger than the preview area on every side.
        /// </summary>
        private void InvalidatePreviewRectangle()
        {
            Invalidate(Rectangle.Inflate(this.PreviewRectangle, 2, 2));
        }
        /// <summary>
        /// Nothing is drawn when no frame is cached, which is the case when the style is (None).
        /// </summary>
        private void PaintPreview(PaintEventArgs e)
        {
            if (this._frameForDrawing is not null)
            {
                var rect = this.PreviewRectangle;
                // The shorter side sets the size, and the square is centred along the longer side
                // using integer division. For 274 by 84, the square is 84 by 84 and X becomes 12 +
                // (274-84)/2 = 107.
                if (this._frameForDrawing is CircleLabelFrame || this._frameForDrawing is SquareLabelFrame)
                {
                    // Make sure the image destination shape is square, if the
                    // label frame type is a square or a circle
                    var l = rect.Location;
                    Size s;
                    if (rect.Width > rect.Height)
                    {
                        s = new(width: rect.Height, height: rect.Height);
                        l.X = rect.Left + (rect.Width - s.Width) / 2;
                    }
                    else
                    {
                        s = new(width: rect.Width, height: rect.Width);
                        l.Y = rect.Top + (rect.Height - s.Height) / 2;
                    }
                    rect = new Rectangle(location: l, size: s);
                }
                LabelFramePainter.Paint(this._frameForDrawing, e.Graphics, rect);
            }
        }

        /// <summary>
        /// These stored colors outlive style changes, because the Frame getter copies them into
        /// each new frame it builds.
        /// </summary>
        private Color _frameBackgroundColor = System.Drawing.Color.Transparent;
        private Color _frameBorderColor = System.Drawing.Color.Black;
        /// <summary>
        /// A null result means the user picked no color, and nothing changes. Otherwise the cached
        /// preview frame is changed directly instead of being rebuilt.
        /// </summary>
        private void borderColorButton_Click(object sender, EventArgs e)
        {
            // Border and background each pass their own dialog title.
            var result = this.DialogFactory.ShowColorDialog(
                owner: this, 
                selectedColor: this._frameBorderColor, 
                settings: this.UserSettings,
                title: "Border Color");
            if (result.HasValue)
            {
                this._frameBorderColor = result.Value;
                if (this._frameForDrawing is not null)
                {
                    this._frameForDrawing.BorderColor = this._frameBorderColor;
                    this.InvalidatePreviewRectangle();
                }
            }
        }
        /// <summary>
        /// The stored color is reset even when the style is (None), so it carries over to any style
        /// chosen later.
        /// </summary>
        private void clearBorderColorButton_Click(object sender, EventArgs e)
        {
            this._frameBorderColor = Color.Transparent;
            if (this._frameForDrawing is not null)
            {
                this._frameForDrawing.BorderColor = this._frameBorderColor;
                this.InvalidatePreviewRectangle();
            }
        }
        private void backgroundColorButton_Click(object sender, EventArgs e)
        {
            var result = this.DialogFactory.ShowColorDialog(
                owner: this,
                selectedColor: this._frameBackgroundColor,
                settings: this.UserSettings, 
                title: "Background Color");
            if (result.HasValue)
            {
                this._frameBackgroundColor = result.Value;
                if (this._frameForDrawing is not null)
                {
                    this._frameForDrawing.BackColor = this._frameBackgroundColor;
                    this.InvalidatePreviewRectangle();
                }
            }
        }
        private void clearBackgroundColorButton_Click(object sender, EventArgs e)
        {
            this._frameBackgroundColor = Color.Transparent;
            if (this._frameForDrawing is not null)
            {
                this._frameForDrawing.BackColor = this._frameBackgroundColor;
                this.InvalidatePreviewRectangle();
            }
        }

        /// <summary>
        /// True only while the Frame setter runs, so that changing SelectedIndex inside it does not
        /// rebuild the preview before the new colors are stored.
        /// </summary>
        private bool _settingFrame = false;

        /// <summary>
        /// Only the two color-picker buttons are enabled or disabled here; the clear buttons stay
        /// as they are.
        /// </summary>
        private void styleComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (this.styleComboBox.SelectedIndex == StyleIndexNone)
            {
                borderColorButton.Enabled = false;
                backgroundColorButton.Enabled = false;
            }
            else
            {
                borderColorButton.Enabled = true;
                backgroundColorButton.Enabled = true;
            }
            if (!this._settingFrame)
            {
                UpdateFrameForDrawing();
            }
        }

        /// <summary>
        /// These indexes must match the order in which InitializeStyleComboBox adds its items.
        /// </summary>
        private const int StyleIndexNone = 0;
        private const int StyleIndexRectangle = 1;
        private const int StyleIndexCircle = 2;
        private const int StyleIndexSquare = 3;
        private void InitializeStyleComboBox()
        {
            this.styleComboBox.BeginUpdate();
            this.styleComboBox.Items.Clear();
            this.styleComboBox.Items.Add("(None)");
            this.styleComboBox.Items.Add("Rectangle");
            this.styleComboBox.Items.Add("Circle");
            this.styleComboBox.Items.Add("Square");
            this.styleComboBox.SelectedIndex = (this.styleComboBox.Items.Count > 0) ? 0 : -1;
            this.styleComboBox.EndUpdate();
        }

        /// <summary>
        /// These attributes keep the property out of the designer's property grid and its generated
        /// code.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public EventListLabelFrame? Frame
        {
            get
            {
                // Index 0, and any index without a case, gives null. Each call returns a new
                // instance, so a caller's frame is separate from the preview frame. Opacity is
                // fixed at 255 because the setter folds any opacity into the color alpha.
                EventListLabelFrame? result = null;
                switch (this.styleComboBox.SelectedIndex)
                {
                    case StyleIndexRectangle:
                        result = new RectangleLabelFrame();
                        break;
                    case StyleIndexCircle:
                        result = new CircleLabelFrame();
                        break;
                    case StyleIndexSquare:
                        result = new SquareLabelFrame();
                        break;
                }

                if (result is not null)
                {
                    result.BackColor = this._frameBackgroundColor;
                    result.BorderColor = this._frameBorderColor;
                    result.Opacity = 255;
                }
                return result;
            }
            // A frame type that is not one of the three known types loads as (None), but its
            // colors are still read and the color buttons are still enabled.
            set
            {
                this._settingFrame = true;
                try
                {
                    if (value is null)
                    {
                        this.styleComboBox.SelectedIndex = StyleIndexNone;
                    }
                    else if (value is RectangleLabelFrame)
                    {
                        this.styleComboBox.SelectedIndex = StyleIndexRectangle;
                    }
                    else if (value is CircleLabelFrame)
                    {
                        this.styleComboBox.SelectedIndex = StyleIndexCircle;
                    }
                    else if (value is SquareLabelFrame)
                    {
                        this.styleComboBox.SelectedIndex = StyleIndexSquare;
                    }
                    else
                    {
                        this.styleComboBox.SelectedIndex = StyleIndexNone;
                    }

                    if (value is null)
                    {
                        this.borderColorButton.Enabled = false;
                        this.backgroundColorButton.Enabled = false;
                    }
                    else
                    {
                        var backColor = value.BackColor;
                        var borderColor = value.BorderColor;
                        if (value.Opacity < 255 && value.Opacity < 255)
                        {
                            // The opacity is scaled into each color's alpha. For example, an
                            // Opacity of 128 with an alpha of 255 gives 255*128/255 = 128.
                            backColor = Color.FromArgb(backColor.A * value.Opacity / 255, backColor);
                            borderColor = Color.FromArgb(borderColor.A * value.Opacity / 255, borderColor);
                        }
                        this.borderColorButton.Enabled = true;
                        this._frameBorderColor = borderColor;
                        this.backgroundColorButton.Enabled = true;
                        this._frameBackgroundColor = backColor;
                    }
                }
                finally
                {
                    this._settingFrame = false;
                }
                // This call runs after the flag is cleared and the colors are stored, so the
                // preview is rebuilt once using the new colors.
                UpdateFrameForDrawing();
            }
        }

        /// <summary>
        /// This is the frame the preview draws, and the color handlers edit it in place. It is null
        /// when the style is (None).
        /// </summary>
        private EventListLabelFrame? _frameForDrawing = null;
        /// <summary>
        /// The Frame getter rebuilds the preview frame from the current style and the stored
        /// colors.
        /// </summary>
        private void UpdateFrameForDrawing()
        {
            this._frameForDrawing = this.Frame;
            this.InvalidatePreviewRectangle();
        }

        #region Windows Form Designer generated code

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.Button backgroundColorButton;
        private System.Windows.Forms.Button borderColorButton;
        private System.Windows.Forms.ComboBox styleComboBox;
        private System.Windows.Forms.Label styleLabel;
        private System.Windows.Forms.Button clearBackgroundColorButton;
        private System.Windows.Forms.Button clearBorderColorButton;
        private System.Windows.Forms.Label previewLabel;

        /// <summary>
        /// The components container is disposed only when disposing is true, then the base form
        /// cleans up its controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The positions set here for groupBox1, previewLabel and okButton decide the bounds of
        /// PreviewRectangle.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FieldFrameDialog));
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.clearBackgroundColorButton = new System.Windows.Forms.Button();
            this.clearBorderColorButton = new System.Windows.Forms.Button();
            this.backgroundColorButton = new System.Windows.Forms.Button();
            this.borderColorButton = new System.Windows.Forms.Button();
            this.styleComboBox = new System.Windows.Forms.ComboBox();
            this.styleLabel = new System.Windows.Forms.Label();
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.previewLabel = new System.Windows.Forms.Label();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.groupBox1.Controls.Add(this.clearBackgroundColorButton);
            this.groupBox1.Controls.Add(this.clearBorderColorButton);
            this.groupBox1.Controls.Add(this.backgroundColorButton);
            this.groupBox1.Controls.Add(this.borderColorButton);
            this.groupBox1.Controls.Add(this.styleComboBox);
            this.groupBox1.Controls.Add(this.styleLabel);
            this.groupBox1.Location = new System.Drawing.Point(12, 13);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(274, 73);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            // 
            // clearBackgroundColorButton
            // 
            this.clearBackgroundColorButton.BackgroundImage = Resources.DeleteHS;
            this.clearBackgroundColorButton.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.clearBackgroundColorButton.Location = new System.Drawing.Point(248, 42);
            this.clearBackgroundColorButton.Margin = new System.Windows.Forms.Padding(2);
            this.clearBackgroundColorButton.Name = "clearBackgroundColorButton";
            this.clearBackgroundColorButton.Size = new System.Drawing.Size(21, 23);
            this.clearBackgroundColorButton.TabIndex = 5;
            this.clearBackgroundColorButton.UseVisualStyleBackColor = true;
            // 
            // clearBorderColorButton
            // 
            this.clearBorderColorButton.BackgroundImage = Resources.DeleteHS;
            this.clearBorderColorButton.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.clearBorderColorButton.Location = new System.Drawing.Point(105, 42);
            this.clearBorderColorButton.Margin = new System.Windows.Forms.Padding(2);
            this.clearBorderColorButton.Name = "clearBorderColorButton";
            this.clearBorderColorButton.Size = new System.Drawing.Size(21, 23);
            this.clearBorderColorButton.TabIndex = 3;
            this.clearBorderColorButton.UseVisualStyleBackColor = true;
            // 
            // backgroundColorButton
            // 
            this.backgroundColorButton.Location = new System.Drawing.Point(130, 42);
            this.backgroundColorButton.Margin = new System.Windows.Forms.Padding(2);
            this.backgroundColorButton.Name = "backgroundColorButton";
            this.backgroundColorButton.Size = new System.Drawing.Size(117, 23);
            this.backgroundColorButton.TabIndex = 4;
            this.backgroundColorButton.Text = "Ba&ckground Color...";
            this.backgroundColorButton.UseVisualStyleBackColor = true;
            // 
            // borderColorButton
            // 
            this.borderColorButton.Location = new System.Drawing.Point(8, 42);
            this.borderColorButton.Margin = new System.Windows.Forms.Padding(2);
            this.borderColorButton.Name = "borderColorButton";
            this.borderColorButton.Size = new System.Drawing.Size(98, 23);
            this.borderColorButton.TabIndex = 2;
            this.borderColorButton.Text = "&Border Color...";
            this.borderColorButton.UseVisualStyleBackColor = true;
            // 
            // styleComboBox
            // 
            this.styleComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.styleComboBox.FormattingEnabled = true;
            this.styleComboBox.Location = new System.Drawing.Point(42, 18);
            this.styleComboBox.Margin = new System.Windows.Forms.Padding(2);
            this.styleComboBox.Name = "styleComboBox";
            this.styleComboBox.Size = new System.Drawing.Size(186, 21);
            this.styleComboBox.TabIndex = 1;
            // 
            // styleLabel
            // 
            this.styleLabel.AutoSize = true;
            this.styleLabel.Location = new System.Drawing.Point(5, 20);
            this.styleLabel.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.styleLabel.Name = "styleLabel";
            this.styleLabel.Size = new System.Drawing.Size(33, 13);
            this.styleLabel.TabIndex = 0;
            this.styleLabel.Text = "&Style:";
            // 
            // okButton
            // 
            this.okButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.okButton.Location = new System.Drawing.Point(130, 210);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(75, 23);
            this.okButton.TabIndex = 1;
            this.okButton.Text = "OK";
            this.okButton.UseVisualStyleBackColor = true;
            // 
            // cancelButton
            // 
            this.cancelButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(212, 210);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 2;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            // 
            // previewLabel
            // 
            this.previewLabel.AutoSize = true;
            this.previewLabel.Location = new System.Drawing.Point(10, 89);
            this.previewLabel.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.previewLabel.Name = "previewLabel";
            this.previewLabel.Size = new System.Drawing.Size(48, 13);
            this.previewLabel.TabIndex = 9;
            this.previewLabel.Text = "Preview:";
            // 
            // FieldFrameDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(298, 245);
            this.Controls.Add(this.previewLabel);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.groupBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = Resources.ContentManagerClient;
            this.Name = "FieldFrameDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Frame Properties";
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}

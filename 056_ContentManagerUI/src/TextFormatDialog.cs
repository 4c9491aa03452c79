/*
 * Dialog for picking a text format by editing a live preview. The constructor connects the preview
 * control to the player context and turns on only its text-format menu items. It limits the size
 * choices to Scroll and Shrink. If the preview uses a text box editor, the editor becomes a
 * multi-line, word-wrapping box that fills the control. TextFormat reads a new format from the
 * preview on each get.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using ContentManager.UI.Controls;
using ContentManager.DataModel;
using ZalvaTro.Download.Context;
using Signage;

namespace ContentManager.UI
{
    public partial class TextFormatDialog : Form
    {
        public TextFormatDialog(IPlayerContext context)
        {
            InitializeComponent();

            this.previewTextControl.PlayerContext = context;
            this.previewTextControl.ShowOnlyTextFormatMenuItems();
            this.previewTextControl.CanSetSizeBehavior = true;
            this.previewTextControl.CanShowTextFormatMenuItems = true;
            this.AvailableSizeBehaviors = new TextSizeBehavior[] { TextSizeBehavior.Scroll, TextSizeBehavior.Shrink };

            // The as-cast yields null for any other editor type, and then the text box setup is
            // skipped.
            TextBoxFieldEditor textBoxEditor = this.previewTextControl.Editor as TextBoxFieldEditor;
            if (textBoxEditor != null)
            {
                textBoxEditor.TextBox.Multiline = true;
                // Fills the preview's current size, measured from its own top-left corner.
                textBoxEditor.TextBox.Bounds = new Rectangle(0, 0, previewTextControl.Width, previewTextControl.Height);
                textBoxEditor.TextBox.AcceptsReturn = true;
                textBoxEditor.TextBox.WordWrap = true;
            }
            this.previewTextControl.Text = "Preview text. Click to edit.\nClick upper-right button to change font, color, and alignment.";
        }

        /// <summary>
        /// Chains with a null player context.
        /// </summary>
        private TextFormatDialog() : this(null) { }

        public TextFormat TextFormat
        {
            get
            {
                return this.previewTextControl.CreateTextFormat();
            }
            // A null value is ignored, so the preview keeps whatever format it already has.
            set
            {
                if (value != null)
                {
                    this.previewTextControl.SetTextFormat(value);
                }
            }
        }

        /// <summary>
        /// Passes straight through to the preview control, which holds the list.
        /// </summary>
        public IEnumerable<TextSizeBehavior> AvailableSizeBehaviors
        {
            get
            {
                return this.previewTextControl.AvailableSizeBehaviors;
            }
            set
            {
                this.previewTextControl.AvailableSizeBehaviors = value;
            }
        }
    }
}

/*
 * Implements IFieldEditor with a borderless TextBox that fits its parent's width and sits centered
 * vertically. Return or loss of focus raises EditCommit, and Escape raises EditCancel.
 * SetTextFormat copies the font, text color and alignment from a TextFormat, and paints the
 * background as the RGB inverse of the text color. Two static helpers convert between
 * HorizontalAlignment and ContentAlignment.
 */
using System;

using System.Drawing;
using System.Windows.Forms;

using ZalvaTro.Base;
using ZalvaTro.Download.Context;
using ContentManager.DataModel;

using ContentAlignment = ZalvaTro.Base.ContentAlignment;

namespace ContentManager.UI.Forms.Controls
{
	/// <summary>
	/// Provides a TextBox editor with a simple Color Inversion scheme so that BackColor is the inverse of ForeColor.
	/// </summary>
	public class TextBoxFieldEditor : IFieldEditor
	{
		private TextBox _textBox;
		
		public TextBox TextBox => _textBox;

		public TextBoxFieldEditor()
		{
			_textBox = new TextBox
			{
				Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right,
				BorderStyle = BorderStyle.None
			};

			//Hookup event handlers for text box
			_textBox.LostFocus += TextBox_LostFocus;
			_textBox.Resize += TextBox_Resize;
			_textBox.PreviewKeyDown += TextBox_PreviewKeyDown;
		}

		protected virtual void TextBox_Resize(Object sender, EventArgs e)
		{
			CenterTextBox();
		}

        /// <summary>
        /// Matches exactly the two keys that TextBox_PreviewKeyDown acts on.
        /// </summary>
        public bool HandlesKeyCode(Keys keyCode)
        {
            return ((keyCode == Keys.Escape) || (keyCode == Keys.Return));
        }

        protected virtual void TextBox_PreviewKeyDown(Object sender, PreviewKeyDownEventArgs e)
		{
			if (e.KeyCode == Keys.Return)
			{
				OnEditCommit(EventArgs.Empty);
			}
			else if (e.KeyCode == Keys.Escape)
			{
				OnEditCancel(EventArgs.Empty);
			}
		}

		protected virtual void TextBox_LostFocus(Object sender, EventArgs e)
		{
			OnEditCommit(EventArgs.Empty);
		}

		/// <summary>
		/// For example, a parent with a client height of 30 and a text box 20 high gives a Top of
		/// 5. Without a parent, nothing moves.
		/// </summary>
		protected virtual void CenterTextBox()
		{
			if (_textBox.Parent != null)
			{
				_textBox.Top = (_textBox.Parent.ClientSize.Height - _textBox.Height) / 2;
			}
		}
	
		/// <summary>
		/// Each RGB channel is inverted and the result is always fully opaque, whatever the source
		/// alpha; for example, (255,0,0) becomes (0,255,255).
		/// </summary>
		protected static Color InverseColor(Color c)
		{
			return Color.FromArgb(255 - c.R, 255 - c.G, 255 - c.B);
		}

		#region IFieldEditor Members

		public void Show()
		{
			if (_textBox.Parent != null)
			{
				// Leaves a one-pixel margin on the left and right inside the parent's client area.
				_textBox.Width = _textBox.Parent.ClientSize.Width - 2;
				_textBox.Left = 1;
			}

			CenterTextBox();
			_textBox.Show();
		}

		public void Hide()
		{
			_textBox.Hide();
		}

		public String Value
		{
			get { return TextBox.Text; }
			set { TextBox.Text = value; }
		}

		public Control Control => TextBox;

        /// <summary>
        /// Always maps to the middle row. Converting back with
        /// HorizontalAlignmentFromContentAlignment keeps only the horizontal part.
        /// </summary>
        public static ContentAlignment ContentAlignmentFromHorizontalAlignment(HorizontalAlignment align)
        {
            ContentAlignment res = ContentAlignment.MiddleLeft;

            switch (align)
            {
                case HorizontalAlignment.Left:
                    res = ContentAlignment.MiddleLeft;
                    break;
                case HorizontalAlignment.Right:
                    res = ContentAlignment.MiddleRight;
                    break;
                case HorizontalAlignment.Center:
                    res = ContentAlignment.MiddleCenter;
                    break;
            }

            return res;
        }

        public static HorizontalAlignment HorizontalAlignmentFromContentAlignment(ContentAlignment align)
        {
            HorizontalAlignment res = HorizontalAlignment.Left;

            // Alignments in the top, middle and bottom rows collapse to their column. Any value
            // not listed stays Left.
            switch (align)
            {
                case ContentAlignment.BottomCenter:
                case ContentAlignment.MiddleCenter:
                case ContentAlignment.TopCenter:
                    res = HorizontalAlignment.Center;
                    break;

                case ContentAlignment.BottomLeft:
                case ContentAlignment.MiddleLeft:
                case ContentAlignment.TopLeft:
                    res = HorizontalAlignment.Left;
                    break;

                case ContentAlignment.BottomRight:
                case ContentAlignment.MiddleRight:
                case ContentAlignment.TopRight:
                    res = HorizontalAlignment.Right;
                    break;
            }

            return res;
        }

        public void SetTextFormat(ContentManager.DataModel.TextFormat textFormat, IPlayerContext context)
		{
			//Apply font
			TextBox.Font = UiUtil.FontFromTextFormat(textFormat);

			//Apply Forecolor
			TextBox.ForeColor = textFormat.ForeColor;
            // ForeColor must be assigned first, because the background is computed from it.
            TextBox.BackColor = InverseColor(TextBox.ForeColor);

            //Apply alignment
            TextBox.TextAlign = HorizontalAlignmentFromContentAlignment(textFormat.Alignment);
		}

		public event EventHandler EditCommit;

		protected virtual void OnEditCommit(EventArgs e)
		{
			EditCommit?.Invoke(this, e);
		}

		public event EventHandler EditCancel;

		protected virtual void OnEditCancel(EventArgs e)
		{
			EditCancel?.Invoke(this, e);
		}
		#endregion
	}
}

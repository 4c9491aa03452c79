/*
 * Provides an in-place text editor built on a borderless TextBox. Show sizes the box to its parent
 * and centers it vertically, and Resize keeps it centered. Return raises EditCommit, Escape raises
 * EditCancel, and losing focus also raises EditCommit. Value reads and writes the box's text, and
 * SetTextFormat copies font, colors and alignment from a text format.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ContentManager.DataModel;
using ContentManager.UI.Utilities;
using ZalvaTro.Base;
using ZalvaTro.Download.Context;

using ContentAlignment = ZalvaTro.Base.ContentAlignment;

namespace ContentManager.UI.Controls
{
	public class TextBoxFieldEditor : IFieldEditor
	{
		private TextBox _textBox;

		public TextBox TextBox
		{
			get { return _textBox; }
		}
		
		/// <summary>
		/// Anchoring left and right lets the box stretch with its parent's width.
		/// </summary>
		public TextBoxFieldEditor()
		{
			_textBox = new TextBox
						{
							Anchor = (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right),
							BorderStyle = BorderStyle.None
						};
			_textBox.LostFocus += TextBox_LostFocus;
			_textBox.Resize += TextBox_Resize;
			_textBox.PreviewKeyDown += TextBox_PreviewKeyDown;
		}

		protected virtual void TextBox_Resize(object sender, EventArgs e)
		{
			CenterTextBox();
		}

		/// <summary>
		/// Matches the two keys TextBox_PreviewKeyDown acts on; every other key returns false.
		/// </summary>
		public bool HandlesKeyCode(Keys keyCode)
		{
			return ((keyCode == Keys.Escape) || (keyCode == Keys.Return));
		}

		protected virtual void TextBox_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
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

		/// <summary>
		/// Any loss of focus commits, so clicking elsewhere applies the edit rather than discarding
		/// it.
		/// </summary>
		protected virtual void TextBox_LostFocus(object sender, EventArgs e)
		{
			OnEditCommit(EventArgs.Empty);
		}

		/// <summary>
		/// Integer division centers the box: a parent client height of 30 and a box height of 20
		/// give Top 5. With no parent nothing moves.
		/// </summary>
		protected virtual void CenterTextBox()
		{
			if (_textBox.Parent != null)
				_textBox.Top = (_textBox.Parent.ClientSize.Height - _textBox.Height) / 2;
		}

		/// <summary>
		/// Inverts each RGB channel and returns an opaque color, ignoring the input alpha; red
		/// (255,0,0) becomes cyan (0,255,255).
		/// </summary>
		protected static Color InverseColor(Color c)
		{
			return Color.FromArgb(255 - c.R, 255 - c.G, 255 - c.B);
		}

		/// <summary>
		/// Leaves a one-pixel margin on each side: a parent client width of 200 gives Width 198 at
		/// Left 1.
		/// </summary>
		public void Show()
		{
			if (_textBox.Parent != null)
			{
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

		public Control Control
		{
			get { return TextBox; }
		}

		public static ContentAlignment ContentAlignmentFromHorizontalAlignment(HorizontalAlignment align)
		{
			switch (align)
			{
				case HorizontalAlignment.Center:
					return ContentAlignment.MiddleCenter;
				case HorizontalAlignment.Right:
					return ContentAlignment.MiddleRight;
				default:
					return ContentAlignment.MiddleLeft;
			}
		}

		/// <summary>
		/// Only the horizontal column matters and the vertical part is dropped, so TopRight maps to
		/// Right, which maps back to MiddleRight.
		/// </summary>
		public static HorizontalAlignment HorizontalAlignmentFromContentAlignment(ContentAlignment align)
		{
			switch (align)
			{
				case ContentAlignment.TopCenter:
				case ContentAlignment.MiddleCenter:
				case ContentAlignment.BottomCenter:
					return HorizontalAlignment.Center;
				case ContentAlignment.TopRight:
				case ContentAlignment.MiddleRight:
				case ContentAlignment.BottomRight:
					return HorizontalAlignment.Right;
				default:
					return HorizontalAlignment.Left;
			}
		}

		/// <summary>
		/// The back color is derived by inverting the format's fore color rather than read from the
		/// format.
		/// </summary>
		public void SetTextFormat(TextFormat textFormat, IPlayerContext context)
		{
			TextBox.Font = Forms.UiUtil.FontFromTextFormat(textFormat);

			TextBox.ForeColor = textFormat.ForeColor;
			TextBox.BackColor = InverseColor(TextBox.ForeColor);
			TextBox.TextAlign = HorizontalAlignmentFromContentAlignment(textFormat.Alignment);
		}

		/// <summary>Occurs when editing is done and requested to be applied.</summary>
		public event EventHandler EditCommit;


		protected virtual void OnEditCommit(EventArgs e)
		{
			if (EditCommit != null)
				EditCommit(this, e);
		}

		/// <summary>Occurs when editing is done and requested to be canceled.</summary>
		public event EventHandler EditCancel;

		protected virtual void OnEditCancel(EventArgs e)
		{
			if (EditCancel != null)
				EditCancel(this, e);
		}
	}
}

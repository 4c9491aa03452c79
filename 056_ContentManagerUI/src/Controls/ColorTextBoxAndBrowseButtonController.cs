using System;
using System.Windows.Forms;
using System.Drawing;
using System.Text.RegularExpressions;

using ContentManager.UI.Settings;
using ContentManager.Util;
using ContentManager.UI.Utilities;


namespace ContentManager.UI.Controls;

/// <summary>
/// Binds a text box and a browse button to one colour value; typing hex or a colour name updates
/// it, and the button opens a colour dialog.
/// </summary>
internal class ColorTextBoxAndBrowseButtonController : IDisposable
{
	Color _color;
	bool _isChangingTextBoxProgrammatically;
	TextBox _textBox;
	Button _browseButton;


	public ColorTextBoxAndBrowseButtonController( TextBox textBox, Button browseButton )
	{
		_textBox = textBox;
		_textBox.TextChanged += this.TextBox_TextChanged;

		_browseButton = browseButton;
		_browseButton.Click += this.BrowseButton_Click;
	}


	public Color Color
	{
		get => _color;
		set
		{
			_color = value;
			// The flag stops TextBox_TextChanged from parsing the text we just wrote and
			// overwriting the colour we were given.
			_isChangingTextBoxProgrammatically = true;
			_textBox.Text = ContentManager.Util.Forms.ColorToText( value );
			_isChangingTextBoxProgrammatically = false;

			this.SetColorBoxColor( _color );
		}
	}

	private void BrowseButton_Click( object sender, EventArgs e )
	{
		Control? dialogParent = _textBox.FindForm();
		if ( dialogParent == null )
		{
			dialogParent = _textBox;
		}
		Color? newColor = UiUtil.ShowColorDialog( dialogParent, this.Color, new UserSettings(), "Background Color" );
		if ( newColor != null )
		{
			this.Color = newColor.Value;
		}
	}

	private void SetColorBoxColor( Color value )
	{
		// An alpha of zero means no background, so the box falls back to system colours instead of
		// showing the colour.
		if ( value.A < 1 )
		{
			// No background at all. Use the system defaults.
			// Back to the system colors.
			_textBox.BackColor = SystemColors.Control;
			_textBox.ForeColor = SystemColors.ControlText;
		}
		else
		{
			// The preview is drawn fully opaque, so a half-transparent colour still shows its hue.
			_textBox.BackColor = Color.FromArgb( 255, value );
			_textBox.ForeColor = UiUtil.InverseColor( value );
		}
	}

	private void TextBox_TextChanged( object sender, EventArgs e )
	{
		if ( _isChangingTextBoxProgrammatically )
		{
			return;
		}

		bool valueWasSet = false;

		// Get Hex color from text
		string text = _textBox.Text;

		// Empty or blank text means no colour and is stored as Transparent.
		if ( string.IsNullOrWhiteSpace( text ) )
		{
			Color newColor = Color.Transparent;
			_color = newColor;
			this.SetColorBoxColor( newColor );
			return;
		}

		string temp = text;
		if ( temp.StartsWith( "#" ) )
		{
			temp = temp.Substring( 1 );
		}
		// The check runs on the text without its leading '#', so "#ff0000" and "ff0000" are both
		// tried as hex.
		if ( Regex.IsMatch( temp, @"\A\b[0-9a-fA-F]+\b\Z" ) )
		{
			// Might be a hex value
			try
			{
				if ( !text.StartsWith( "#" ) )
				{
					text = "#" + text;
				}
				Color newColor = ContentManager.Util.Forms.ColorFromText( text );
				_color = newColor;
				this.SetColorBoxColor( newColor );
				valueWasSet = true;
			}
			catch { }
		}

		// If the hex parse fails or the text is not hex, the text is tried as a colour name; an
		// unknown name still produces a colour, it just isn't a known one.
		if ( !valueWasSet )
		{
			Color newColor = Color.FromName( text );
			_color = newColor;
			this.SetColorBoxColor( newColor );
		}
	}

	public bool IsDisposed { get; private set; }

	/// <summary>
	/// Releases unmanaged objects and finalizes this object.
	/// </summary>
	~ColorTextBoxAndBrowseButtonController() =>
		this.Dispose( false );
	/// <summary>
	/// Release resources for any objects owned by this instance.
	/// </summary>
	public void Dispose()
	{
		this.Dispose( true );
		GC.SuppressFinalize( this );
	}
	/// <summary>
	/// Release resources for any objects owned by this instance when <paramref name="disposing"/> is <see langword="true"/>.
	/// </summary>
	/// <remarks>
	/// When overriding this method, call the implementation in the ancestor class AFTER performing your actions.
	/// </remarks>
	protected virtual void Dispose( bool disposing )
	{
		if ( this.IsDisposed )
		{
			return;
		}

		if ( disposing )
		{
			// These are our objects to release.
			_textBox.TextChanged -= this.TextBox_TextChanged;
			_browseButton.Click -= this.BrowseButton_Click;
		}
		// else release unmanaged objects.
		// nothing to do

		this.IsDisposed = true;
	}
}

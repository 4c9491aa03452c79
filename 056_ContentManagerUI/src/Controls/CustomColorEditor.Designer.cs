using System;
using System.Drawing;
using System.Windows.Forms;

using ContentManager.UI.Utilities;
using ContentManager.UI.Settings;
using System.Windows.Forms.Design;
using System.ComponentModel;
using System.Drawing.Design;

namespace ContentManager.UI.Controls;


internal class CustomColorEditor : UITypeEditor
{
	#region Constructor

	public CustomColorEditor() : base()
	{
	}

	#endregion Constructor

	public override UITypeEditorEditStyle GetEditStyle( ITypeDescriptorContext? context )
	{
		return UITypeEditorEditStyle.Modal;
	}

	public override object? EditValue( ITypeDescriptorContext? context, IServiceProvider? provider, object? value )
	{
		if ( provider != null )
		{
			IWindowsFormsEditorService? editorService = ( IWindowsFormsEditorService? ) provider.GetService( typeof( IWindowsFormsEditorService ) );
			if ( editorService != null )
			{
				Control? editorControl = editorService as Control;
				if ( editorControl != null )
				{
					Color? outputValue = UiUtil.ShowColorDialog(
						owner: editorControl,
						selectedColor: value is Color spci ? spci : Color.Transparent,
						settings: new UserSettings(),
						title: "Select Color"
					);
					if ( outputValue != null )
					{
						value = outputValue.Value;
					}
				}
				else
				{
					global::Logging.Logger.Error( $"{nameof(CustomColorEditor)}.{nameof(EditValue)}: Needed EditorService to be a Control, but it was of type {editorService.GetType()?.ToString()}" );
				}
			}
			else
			{
				global::Logging.Logger.Error( $"{nameof(CustomColorEditor)}.{nameof(EditValue)}: EditorService is null." );
			}
		}
		return value;
	}

	public override bool GetPaintValueSupported( ITypeDescriptorContext? context )
	{
		return true;
	}

	public override void PaintValue( PaintValueEventArgs e )
	{
		object? value = e.Value;
		if ( value is Color color )
		{
			using ( SolidBrush solidBrush = new SolidBrush( color ) )
			{
				e.Graphics.FillRectangle( solidBrush, e.Bounds );
			}
		}
	}
}

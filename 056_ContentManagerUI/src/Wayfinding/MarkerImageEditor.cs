using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

using ContentManager.DataModel;
using ContentManager.DataModel.Wayfinding;

namespace ContentManager.UI.Wayfinding
{
	/// <summary>
	/// Class to edit an instance of a MarkerImage.
	/// </summary>
	/// <remarks>
	/// To use this, apply the following attribute to a property:
	/// <blockquote style="background-color:Beige; color:Black; padding: 10px; margin: 10px"><b>
	///	[<br>
	///		<font color=violet>EditorAttribute</font>(<br>
	///		<font color=purple size=+2>typeof</font>(MarkerImageEditor), <br>
	///		<font color=purple size=+2>typeof</font>(UITypeEditor))<br>
	///	]<br>
	///</font></i></p>
	/// </blockquote>
	/// 
	/// </remarks>
	internal class MarkerImageEditor : UITypeEditor
	{
		/// <summary>
		/// Edit a value.  This is called after the GetEditStyle method classifies the
		/// style of your control and has returned either Modal or the
		/// DropDown enumerations.
		/// </summary>
		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			if (provider != null)
			{
				object service = provider.GetService(typeof(IWindowsFormsEditorService));
				IWindowsFormsEditorService windowsFormsEditorService = service as IWindowsFormsEditorService;
				// A service of another type makes the cast null. The Control test then fails, and
				// the else branch logs its type.
				if (service != null)
				{
					// The dialog is shown with ShowDialog. The editor service is only checked, not
					// used to show it.
					if (windowsFormsEditorService is Control)
					{
						using (MarkerImageDialog dialog = new(PlayerContext(context)))
						{
							// A null or non-MarkerImage value opens the dialog with "Custom image"
							// unchecked.
							dialog.MarkerImage = value as MarkerImage;
							// Cancel keeps the old value. OK may return null, which clears the
							// property when the custom image is unchecked.
							if (dialog.ShowDialog() == DialogResult.OK)
								value = dialog.MarkerImage;
						}
					}
					else
					{
						Logging.Logger.Error("DynamicUrlTypeEditor.EditValue: Needed EditorService to be a Control, but it was "
												+ "of type " + service.GetType());
					}
				}
				else
				{
					Logging.Logger.Error("DynamicUrlTypeEditor.EditValue: EditorService is null.");
				}
			}

			// With a null provider the value is returned unchanged.
			return value;
		}

		/// <summary>
		/// Edit value using a Dialog box.
		/// </summary>
		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			return UITypeEditorEditStyle.Modal;
		}
		
		private ZalvaTro.Download.Context.IPlayerContext PlayerContext(ITypeDescriptorContext context)
		{
            // context must be non-null. An Instance that is not IPlayerContextual gives a null
            // player context.
            Shared.IPlayerContextual contextual = context.Instance as Shared.IPlayerContextual;
            return contextual?.PlayerContext;
		}
	}
}

using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

using ContentManager.DataModel;
using ContentManager.DataModel.Wayfinding;
using static Logging;

namespace ContentManager.UI.Wayfinding
{
	/// <summary>
	/// Class to edit an instance of a YouAreHereMarkerProperties.
	/// </summary>
	/// <remarks>
	/// To use this, apply the following attribute to a property:
	/// <blockquote style="background-color:Beige; color:Black; padding: 10px; margin: 10px"><b>
	///	[<br>
	///		<font color=violet>EditorAttribute</font>(<br>
	///		<font color=purple size=+2>typeof</font>(MarkerPropertiesEditor), <br>
	///		<font color=purple size=+2>typeof</font>(UITypeEditor))<br>
	///	]<br>
	///</font></i></p>
	/// </blockquote>
	/// 
	/// </remarks>
	internal class MarkerPropertiesEditor : UITypeEditor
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
				if (service != null)
				{
					if (windowsFormsEditorService is Control)
					{
						using (YouAreHereMarkerPropertiesDialog dialog = new(PlayerContext(context)))
						{
							// A null value, or one of another type, is passed to the dialog as
							// null.
							dialog.MarkerProperties = value as YouAreHereMarkerProperties;
							// Cancel returns the original value unchanged. OK replaces it with
							// whatever the dialog reports.
							if (dialog.ShowDialog() == DialogResult.OK)
								value = dialog.MarkerProperties;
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

			// This is reached on every path. Without a provider, a usable service or an OK result,
			// the caller gets back the value it passed in.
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
            Shared.IPlayerContextual contextual = context.Instance as Shared.IPlayerContextual;
            // context.Instance is null or not IPlayerContextual here. The dialog then gets a null
            // player context; context itself must not be null.
            if (contextual == null)
                return null;

            return contextual.PlayerContext;
        }
    }
}

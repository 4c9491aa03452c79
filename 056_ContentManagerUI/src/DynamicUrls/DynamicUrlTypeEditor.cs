/*
 * Lets a PropertyGrid edit a DynamicUrl property through the WPF UrlBrowseDialog. GetEditStyle
 * reports Modal, so the grid calls EditValue, which gets the editor service and requires it to be
 * a WinForms Control that can own the dialog. The UrlBrowseViewModel is built from the edited
 * object's player context and from the property's DynamicUrlPropertiesAttribute, which supplies
 * content types, caption and file extensions, and it is seeded with the current value. The new URL
 * is returned only when the dialog reports true. In every other case the incoming value comes back
 * unchanged, and an error is logged when the service is missing or is not a Control.
 */
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms.Design;
using ContentManager.DataModel;
using ContentManager.UI.Settings;
using ContentManager.UI.Shared;
using ContentManager.UI.ViewModels.DynamicUrls;
using ContentManager.UI.Wpf.DynamicUrls;
using ZalvaTro.Download.Context;
using static Logging;

namespace ContentManager.UI.DynamicUrls;

/// <summary>
/// Allows PropertyGrid to edit a DynamicUrl Property.
/// </summary>
internal class DynamicUrlTypeEditor : UITypeEditor
{
    /// <summary>
    /// Edit the DynamicUrl using UrlBrowseDialog.
    /// </summary>
    public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
    {
        // With no provider, the value is returned unchanged and nothing is logged.
        if (provider != null)
        {
            IWindowsFormsEditorService svc = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));

            if (svc != null)
            {
                // The dialog needs a WinForms owner, and the service object itself is used as that
                // owner.
                if (svc is System.Windows.Forms.Control ctrl)
                {
                    DynamicUrlPropertiesAttribute? propsAttr = Attributes(context);

                    // The player context is null when the edited object is not IPlayerContextual,
                    // and the content types are null when the property has no
                    // DynamicUrlPropertiesAttribute.
                    UrlBrowseViewModel urlViewModel = new UrlBrowseViewModel(PlayerContext(context), ContentTypes(propsAttr), ContentManager.UI.Utilities.UiUtil.GetZalvatroCloudUrl(), MainFormControllerHost.HostedController);

                    // A caption that is null, empty or whitespace leaves the view model's default
                    // caption in place.
                    if (!string.IsNullOrWhiteSpace(EditorCaption(propsAttr)))
                    {
                        urlViewModel.DialogCaption = EditorCaption(propsAttr);
                    }

                    if (propsAttr?.ContentTypes?.Any() == true)
                    {
                        // Only the first content type supplies extensions; an attribute with no
                        // ContentTypes leaves ValidExtensions unset.
                        urlViewModel.ValidExtensions = ContentDescriptor.ValidFileExtensions(propsAttr.ContentTypes.FirstOrDefault()!);
                    }
                    // The as-cast yields null when the current value isn't a DynamicUrl, for
                    // example an unset property, so the dialog starts with no URL.
                    urlViewModel.SetDynamicUrl(value as DynamicUrl);

                    Wpf.DynamicUrls.UrlBrowseDialog dlg = new Wpf.DynamicUrls.UrlBrowseDialog(urlViewModel, new UserSettings());

                    bool? response = dlg.ShowFromWinForms(ctrl);

                    // A null result and a false result both keep the original value.
                    if (response != null && response!.Value)
                    {
                        value = urlViewModel!.DynamicUrl;
                    }
                }
                else
                {
                    Logging.Logger.Error("DynamicUrlTypeEditor.EditValue: Needed EditorService to be a Control, but it was of type " + svc.GetType());
                }
            }
            else
            {
                Logging.Logger.Error("DynamicUrlTypeEditor.EditValue: EditorService is null.");
            }
        }
        return value;
    }

    private IPlayerContext PlayerContext(ITypeDescriptorContext context)
    {
        // Yields null when the object being edited does not implement IPlayerContextual.
        return (context.Instance as IPlayerContextual)?.PlayerContext;
    }

    private DynamicUrlPropertiesAttribute? Attributes(ITypeDescriptorContext context)
    {
        DynamicUrlPropertiesAttribute? result = null;

        if (context.PropertyDescriptor != null)
        {
            // When several DynamicUrlPropertiesAttribute instances are present, only the first is
            // used; with no PropertyDescriptor the result is null.
            result = context.PropertyDescriptor.Attributes.OfType<DynamicUrlPropertiesAttribute>().FirstOrDefault();
        }

        return result;
    }
    
    private IEnumerable<Type>? ContentTypes(DynamicUrlPropertiesAttribute? propsAttr)
    {
        return propsAttr?.ContentTypes;
    }

    private string? EditorCaption(DynamicUrlPropertiesAttribute? propsAttr)
    {
        return propsAttr?.EditorCaption;
    }


    public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
    {
        // indicate that [...] button should be presented in the PropertyGrid
        return UITypeEditorEditStyle.Modal;
    }
}

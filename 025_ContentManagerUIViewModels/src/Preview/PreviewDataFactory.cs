/*
 * Builds PreviewData for content and app previews. Content previews go straight to PreviewUtil.
 * App previews first resolve the URL parameters declared in the app manifest into a copy of the
 * configured parameters, then build the preview object from that copy.
 */
using ZalvaTro.Deploy.Apps;
using System.Collections.Generic;
using ContentManager.DataModel;
using ContentManager.UI.ViewModels.Apps;

namespace ContentManager.UI.ViewModels.Preview;

/// <summary>
/// Creates the playlist and player context used to preview content and apps.
/// </summary>
public class PreviewDataFactory : IPreviewDataFactory
{
    public PreviewData CreatePlaylistAndContextForContentPreview(Content content, System.Drawing.Size templateSize, IDataLookupHelper cmDataHelper, ScheduledContent? cmScheduledContent)
    {
        return PreviewUtil.CreatePlaylistAndContextForContentPreview(content, templateSize, cmDataHelper, cmScheduledContent);
    }

    public PreviewData CreatePreviewDataForAppPreview(ZalvaTro.Download.Context.IPlayerContext context, Machine? previewMachine, AppConfigurationViewModel configItem)
    {
        UrlDialogParameterInfo urlDialogParameters = AppDeploymentUtils.CollectUrlDialogParameters(configItem.Manifest);
        // ResolveContentUrlParameters writes into this copy, so configItem.Parameters is never
        // changed by a preview.
        var appliedParameters = new Dictionary<string, string>(configItem.Parameters);
        AppDeploymentUtils.ResolveContentUrlParameters(context, urlDialogParameters, appliedParameters);
        return PreviewUtil.CreatePlaylistAndContextForAppPreview(configItem.CreatePreviewObject(appliedParameters), previewMachine, context.DataHelper);
    }
}

/*
 * Builds PreviewData in two ways: for one content item, sized to a template and tied to scheduled
 * content, or for an app configuration on a given machine and player context.
 */
using ContentManager.DataModel;
using ContentManager.UI.ViewModels.Apps;
using ZalvaTro.Download.Context;
using System.Drawing;

namespace ContentManager.UI.ViewModels.Preview;

public interface IPreviewDataFactory
{
  PreviewData CreatePlaylistAndContextForContentPreview(
    Content content,
    Size templateSize,
    IDataLookupHelper cmDataHelper,
    ScheduledContent cmScheduledContent
  );

  PreviewData CreatePreviewDataForAppPreview(IPlayerContext context, Machine previewMachine, AppConfigurationViewModel configItem);
}

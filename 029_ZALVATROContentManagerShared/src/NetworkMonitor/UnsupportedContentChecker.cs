/*
 * Collects content that a machine's player cannot show. Unless exporting, an app-unaware machine
 * contributes every configurable sign app scheduled under a parent content item. The player's
 * status, read synchronously over the LAN, lists unsupported content types matched against every
 * content item by runtime type name. A set holds the results, so an item found both ways appears
 * once.
 */
using System.Collections.Generic;
using System.Linq;
using ContentManager.DataModel;
using ContentManager.DataModel.Apps;
using ContentManager.Services;

namespace ZALVATRO.ContentManagerShared.NetworkMonitor
{
    public class UnsupportedContentChecker : IUnsupportedContentChecker
    {
        public ISet<Content> Check(Machine machine, IDataLookupHelper dataHelper, bool isExporting)
        {
            LanStatusDataRetriever statusRetriever = new LanStatusDataRetriever();
            var requests = new List<MachineStatusDataRequest> { new MachineStatusDataRequest(machine) };
            // Only Status is requested, for this one machine, with no connection properties.
            var statusData = statusRetriever.FetchStatusData(StatusDataItems.Status, null, requests);
            ISet<Content> unsupportedItems = new HashSet<Content>();

            if (!isExporting && !machine.IsAppAware(dataHelper))
            {
                machine.Playlist.IterateScheduledContent(delegate (ScheduledContent schItem, out bool keepGoing)
                {
                    // Iteration never stops early; every scheduled item is checked.
                    keepGoing = true;

                    if (schItem is ScheduledSignApp
                        && (((ScheduledSignApp)schItem).Parent as ScheduledContent) != null
                        && ((ScheduledSignApp)schItem).App.IsConfigurable)
                    {
                        unsupportedItems.Add(schItem.Content);
                    }
                });
            }

            if (statusData.Any())
            {
                // Only the first result is read, matching the single request above.
                PlayerStatusData playerStatusData = new PlayerStatusData(statusData.First());

                if (playerStatusData?.UnsupportedContent != null && playerStatusData.UnsupportedContent.Length > 0)
                {
                    foreach (var content in dataHelper.FindContentItems())
                    {
                        foreach (var unsupportedContent in playerStatusData.UnsupportedContent)
                        {
                            // Matches the reported type name against the content's runtime class
                            // name, for example "PowerPointContent".
                            if (unsupportedContent.ContentType == content.GetType().Name)
                            {
                                // A PowerPoint item hosted in Internet Explorer is left out even
                                // when its type is reported.
                                if (content is PowerPointContent && (((PowerPointContent)content).Host == PowerPointHost.InternetExplorer))
                                    break;

                                unsupportedItems.Add(content);
                                break;
                            }
                        }
                    }
                }
            }

            return unsupportedItems;
        }
    }
}

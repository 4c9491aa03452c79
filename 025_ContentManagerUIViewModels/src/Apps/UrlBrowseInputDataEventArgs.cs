/*
 * Event data carrying a server URL and a content creator for URL browsing.
 */
using System;
using ContentManager.UI.Shared;

namespace ContentManager.UI.ViewModels.Apps;

public class UrlBrowseInputDataEventArgs : EventArgs
{
   public string? ZalvatroCloudServerUrl { get; set; }

   public IContentCreator? ContentCreator { get; set; }
}

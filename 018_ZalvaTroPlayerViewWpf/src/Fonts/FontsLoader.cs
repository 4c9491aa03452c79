using System;
using System.Collections.Generic;
using System.Threading;
using ContentManager.DataModel;
using ZalvaTro.Download.Context;
using ZalvaTro.UtilWpf.ViewModels.Fonts;
using static Logging;

namespace ZalvaTro.PlayerViewWpf
{
    /// <summary>
    /// Fetches an app's custom fonts when its player asks for them, so text in the app can use
    /// them: nothing happens when every font is already local; otherwise the fonts are downloaded
    /// in the background through the player's download service, and failures are logged.
    /// </summary>
    public static class FontsLoader
    {
        public static async void LoadFonts(Channel channel, IPlayerContext context)
        {
            if (!FontUtil.NeedDownloadFonts(context))
                return;

            try
            {
                await FontUtil.AddCustomFontFamilies(new List<FontFamilyExtended>(), context,
                    Signage.Settings.DownloadService, new Progress<int>(), CancellationToken.None);
            }
            catch (Exception ex)
            {
                Logger.Error("FontsLoader: Error loading the custom fonts of channel \"" + channel?.Name + "\".", ex);
            }
        }
    }
}

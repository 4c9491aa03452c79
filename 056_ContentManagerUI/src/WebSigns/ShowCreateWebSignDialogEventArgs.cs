/*
 * Two-way payload for the create-sign request: the raiser supplies taken aliases, selectable
 * players and a data helper; the handler sets WebSign, Player and Result for the raiser to read
 * afterwards.
 */
using System;
using System.Collections.Generic;
using ContentManager.DataModel;
using ContentManager.Services;

namespace ContentManager.UI.WebSigns
{
    public class ShowCreateWebSignDialogEventArgs : EventArgs
    {
        public ShowCreateWebSignDialogEventArgs(List<string> aliases, List<Channel> players, IDataProviderService dataHelper)
        {
            Aliases = aliases;
            Players = players;
            DataHelper = dataHelper;
        }

        public List<string> Aliases { get; }

        public List<Channel> Players { get; }

        public IDataLookupHelper DataHelper { get; }

        public WebSign WebSign { get; set; }

        public Channel Player { get; set; }

        public bool Result { get; set; }
    }
}

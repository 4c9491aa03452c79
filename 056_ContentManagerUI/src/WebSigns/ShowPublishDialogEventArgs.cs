/*
 * Payload for the publish request: the player, data provider and deployment options, all read-only
 * and all required, since the constructor throws ArgumentNullException for any null argument.
 */
using System;
using ContentManager.DataModel;
using ContentManager.Services;
using ZalvaTro.Deploy;

namespace ContentManager.UI.WebSigns
{
    public class ShowPublishDialogEventArgs : EventArgs
    {
        public ShowPublishDialogEventArgs(Channel player, IDataProviderService dataHelper, DeploymentOptions options)
        {
            Player = player ?? throw new ArgumentNullException(nameof(player));
            DataHelper = dataHelper ?? throw new ArgumentNullException(nameof(dataHelper));
            Options = options ?? throw new ArgumentNullException(nameof(options));
        }

        public IDataProviderService DataHelper { get; }
        public Channel Player { get; }
        public DeploymentOptions Options { get; }
    }
}

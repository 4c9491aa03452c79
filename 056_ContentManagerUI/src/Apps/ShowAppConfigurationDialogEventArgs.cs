/*
 * Carries a request to show an app configuration dialog, with the channel, scheduled app and
 * read-only flag fixed at construction. The handler writes ConfigurationDialogResult back for the
 * raiser to read.
 */
using System;
using ContentManager.DataModel;
using ContentManager.DataModel.Apps;

namespace ContentManager.UI.Apps
{
    public class ShowAppConfigurationDialogEventArgs : EventArgs
    {
        public ShowAppConfigurationDialogEventArgs(Channel channel,
            ScheduledSignApp schApp,
            bool isReadOnly)
        {
            OwnerChannel = channel;
            SchedSignApp = schApp;
            IsReadOnly = isReadOnly;
        }

        public Channel OwnerChannel { get; private set; }
        public ScheduledSignApp SchedSignApp { get; private set; }
        public bool IsReadOnly { get; private set; }
        public ConfigurationDialogResult ConfigurationDialogResult { get; set; }
    }

    
}

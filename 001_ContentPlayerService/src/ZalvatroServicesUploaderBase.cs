/*
 * Base for uploaders. It routes messages, clean requests, registration and connection properties
 * through the shared upload manager, gives each uploader its own lock object, and builds the
 * player web API client from connection properties.
 */
using ContentManager.DataModel;
using ZalvaTro.WebServicesClient;
using ZalvaTro.WebServicesShared;
using System;

namespace ContentPlayerService
{
    internal abstract class ZalvatroServicesUploaderBase
    {
        private readonly ZalvatroServicesUploadManager _zalvatroServicesManager;
        private readonly object _lock = new object();

        public ZalvatroServicesUploaderBase(ZalvatroServicesUploadManager zalvatroServicesManager)
        {
            _zalvatroServicesManager = zalvatroServicesManager;
        }

        protected void BroadcastMessage(string messageType, string message, Exception error, bool isError)
        {
            _zalvatroServicesManager.BroadcastMessage(messageType, message, error, isError);
        }

        protected void CleanDevice(bool notify)
        {
            _zalvatroServicesManager.CleanDevice(notify);
        }

        protected ZalvaTro.WebServicesShared.PlayerProfile EnsurePlayerRegistered(PlayerWebApiClient playerClient, SftpConnectionProperties zalvatroServicesConnectionProps)
        {
            return _zalvatroServicesManager.EnsurePlayerRegistered(playerClient, zalvatroServicesConnectionProps);
        }

        protected SftpConnectionProperties ConnectionProperties
        {
            get { return _zalvatroServicesManager.ZalvatroServicesConnectionProperties; }
        }

        protected ZalvatroServicesUploadManager ZalvatroServicesManager
        {
            get { return _zalvatroServicesManager; }
        }

        protected object Lock
        {
            // One lock per uploader instance, separate from the manager's registration lock.
            get { return _lock; }
        }

        #region HTTP Clients
        protected PlayerWebApiClient CreateZalvaTroServicesPlayerClient(SftpConnectionProperties props)
        {
            if (null == props)
            {
                throw new ArgumentNullException("props");
            }

            // props.Hostname must parse as an absolute URI. The port is taken from it, falling
            // back to the scheme's default, for example 443 for https, while the full Hostname
            // string is passed to the client unchanged.
            Uri uri = new Uri(props.Hostname);
            return new PlayerWebApiClient(props.Hostname, uri.Port, props.Username, props.Password);
        }
        #endregion
    }
}

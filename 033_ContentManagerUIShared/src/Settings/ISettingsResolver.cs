/*
 * Declares read-only access to connection settings: a content store toggle, server and
 * credentials, Zalvatro cloud and drive URLs and credentials, and two SFTP connection property
 * sets for services and uploads.
 */
using ContentManager.DataModel;

namespace ContentManager.UI.Shared.Settings
{
    public interface ISettingsResolver
    {
        bool ContentStoreIntegrationEnabled { get; }
        string ContentStorePassword { get; }
        string ContentStoreServer { get; }
        string ContentStoreUserName { get; }
        string ZalvatroCloudServerUrl { get; }
        string ZalvatroDrivePassword { get; }
        string ZalvatroDriveServerUrl { get; }
        string ZalvatroDriveUserName { get; }
        SftpConnectionProperties ZalvatroServicesConnectionProperties { get; }
        SftpConnectionProperties UploadConnectionProps { get; }
    }
}

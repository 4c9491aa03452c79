using System;
using ZalvaTro.Contracts;

namespace ZalvaTro.PlayerManagerLink
{
    /// <summary>
    /// Provides access to an <see cref="IFileEncryptor"/> instance so that
    /// encrypted deployments can be used to create channels.
    /// </summary>
    public interface IChannelExporter2 : IChannelExporter, IDisposable
    {
        /// <summary>Creates a ds-file in the specified location.
        /// </summary>
        /// <param name="outputFilePath">The full local file system path and file name of the channel
        /// to create.
        /// </param>
        /// <param name="deploymentFolderPath">The local file system folder path, including all channel
        /// resources, to be included. The export will recursively include all content in the specified directory.
        /// </param>
        /// <param name="fileEncryptor">An object that conforms to the <see cref="IFileEncryptor"/>
        /// <see langword="interface" />, where the file will be decrypted and appended to the archive;
        /// only files with matching names are decrypted, for instance "Deployment.bin" will be decrypted
        /// to "Deployment.xml", "DeploymentLite.bin" will be decrypted
        /// to "DeploymentLite.xml", all other files are just added to the archive;
        /// given a directory with the 3 following files: "channel.xml", "Deployment.xml", "Deployment.bin",
        /// the deployment bin will take precedence over deployment xml and channel xml; specify null,
        /// and the encrypted files are skipped.
        /// </param>
        /// <remarks>
        /// <para>
        /// Supports new encrypted deployment format.
        /// </para>
        /// </remarks>
        void CreateDsFile(string outputFilePath, string deploymentFolderPath, IFileEncryptor fileEncryptor);
    }
}

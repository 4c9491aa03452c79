using System;
using System.IO;
using System.IO.Compression;
using ContentManager.Util;

namespace ZalvaTro.PlayerManagerLink
{
    /// <summary>
    /// Creates .ds channel files.
    /// </summary>
    /// <remarks>
    /// <para>
    /// Not thread safe.
    /// </para>
    /// </remarks>
    public class ChannelExporter : IChannelExporter2
    {
        /// <summary>
        /// Creates a <see cref="ChannelExporter"/> instance.
        /// </summary>
        public ChannelExporter()
        {
        }

        /// <summary>
        /// Set by CreateDsFile and cleared by Close or Dispose; while it is non-null the exporter
        /// is busy and a second CreateDsFile call throws.
        /// </summary>
        private ZipArchive? _archive;
        private bool _isDisposed;


        private void AssertNotDisposed()
        {
            if (_isDisposed)
                throw new ObjectDisposedException(nameof(ChannelExporter));
        }

        private void AssertNotInUse()
        {
            if (_archive != null)
                throw new InvalidOperationException("Archive already in use.");
        }

        /// <summary>
        /// Creates a Player Manager .ds file.
        /// </summary>
        /// <param name="outputFilePath">The file to create.</param>
        /// <param name="deploymentFolderPath">The deployment folder.</param>
        public void CreateDsFile(string outputFilePath, string deploymentFolderPath)
        {
            CreateDsFile(outputFilePath, deploymentFolderPath, null);
        }

        /// <summary>
        /// <para>
        /// Creates a Player Manager .ds file.
        /// </para>
        /// <para>
        /// Optionally, using an encrypted deployment and decrypting it for the export.
        /// This supports keeping a decrypted deployment setup locally and using
        /// encrypted deployments in cloud services as a security measure.
        /// </para>
        /// </summary>
        /// <param name="outputFilePath">Full path of file to export</param>
        /// <param name="deploymentFolderPath">Full path of the deployment folder.</param>
        /// <param name="fileEncryptor">Defines an implementation of <see cref="IFileEncryptor"/> to use.</param>
        public void CreateDsFile(string outputFilePath, string deploymentFolderPath, IFileEncryptor? fileEncryptor)
        {
            AssertNotDisposed();
            AssertNotInUse();
            // File.Create overwrites an existing file. The archive owns the file stream, so
            // disposing the archive flushes the zip directory and closes the file; until Close or
            // Dispose runs, the .ds file is incomplete.
            _archive = new ZipArchive(File.Create(outputFilePath), ZipArchiveMode.Create);
            // The empty prefix puts the deployment folder's own files at the zip root. Only this
            // top level gets the decryptor.
            AddDirectoryContents(new DirectoryInfo(deploymentFolderPath), string.Empty, fileEncryptor);
        }

        /// <summary>
        /// Writes the contents of a stream to the .zip file.
        /// </summary>
        /// <param name="stream">The source stream.</param>
        /// <param name="destPath">The path of the entry to create.</param>
        public void WriteStream(Stream stream, string destPath)
        {
            AssertCreated();
            using Stream destStream = _archive!.CreateEntry(PathToEntryName(destPath)).Open();
            stream.CopyTo(destStream);
        }

        /// <summary>
        /// Serializes an object as xml and writes it to the .zip file.
        /// </summary>
        /// <typeparam name="T">Type of value to serialize.</typeparam>
        /// <param name="data">The object to serialize.</param>
        /// <param name="destPath">The path of the entry to create.</param>
        public void WriteData<T>(T data, string destPath)
        {
            AssertCreated();
            using Stream stream = _archive!.CreateEntry(PathToEntryName(destPath)).Open();
            XmlSerializer<T> serializer = new();
            serializer.ToStream(data, stream);
        }

        private void AssertCreated()
        {
            if (_archive == null)
                throw new InvalidOperationException($"{nameof(CreateDsFile)} must be called first.");
        }

        private static string PathToEntryName(string path)
        {
            // Zip entry names use forward slashes, so Windows separators in caller paths are
            // converted.
            return path.Replace('\\', '/');
        }

        /// <summary>
        /// PlayerManager deployment file has file name deployment.xml (channel.xml has same content). For the device,
        /// upon loading Channel.ds, the last modified compares channel.xml to deployment.xml. Whichever is newer or if
        /// there is no deployment.xml, it uses the channel.xml.
        /// </summary>
        private void AddDirectoryContents(DirectoryInfo directory, string zipPathPrefix, IFileEncryptor? fileEncryptor)
        {
            foreach (DirectoryInfo subDirectory in directory.GetDirectories())
            {
                // Subfolders are passed a null decryptor, so a Deployment.bin below the top level
                // is treated as having no decryptor and is left out of the archive.
                AddDirectoryContents(subDirectory, zipPathPrefix + subDirectory.Name + '/', null);
            }

            //-- also supports encrypted Player.ds files
            foreach (FileInfo fileInfo in directory.GetFiles())
            {
                //-- check for encrypted prod deployment.xml, note "channel.xml" contains the same content and does not
                //-- need encryption, the player ds-file contains unencrypted channel.xml as well as deployment.xml
                var (decryptedFile, handled) = HandleEncryptedDeploymentFile(fileInfo, "Deployment.bin", "Deployment.xml", fileEncryptor);
                // Here handled is true only when Deployment.bin was found with no decryptor, and
                // then the file is skipped. When a decryptor is present, handled stays false and
                // decryptedFile holds the plaintext Deployment.xml.
                if (!handled)
                {
                    //-- check for lite test deployment.xml, note "channel.xml" contains the same content and does not
                    //-- need encryption, the player ds-file contains unencrypted channel.xml as well as deployment.xml
                    if (decryptedFile == null)
                    {
                        (decryptedFile, handled) = HandleEncryptedDeploymentFile(fileInfo, "DeploymentLite.bin", "DeploymentLite.xml", fileEncryptor);
                        // A DeploymentLite.bin with no decryptor is skipped in the same way.
                        if (handled) continue;
                    }

                    //-- use decrypted file, if any (deployment.xml), otherwise original file (channel.xml)
                    FileInfo? sourceFileInfo = decryptedFile ?? fileInfo;
                    // The entry name uses the decrypted file's name, so Deployment.bin goes into
                    // the archive as Deployment.xml. Path.Combine with an empty prefix gives just
                    // the name. A file with the same name in the folder is overwritten by the
                    // decryption.
                    _ = _archive!.CreateEntryFromFile(sourceFileInfo.FullName, Path.Combine(zipPathPrefix, sourceFileInfo.Name));
                    //-- clean up temporary decrypted file, there was a decrypted file, that we will add to the ds
                    if (decryptedFile != null)
                        try
                        {
                            // The plaintext copy was written next to the encrypted file in the
                            // deployment folder, so it is removed once archived. A failure to
                            // delete is logged rather than stopping the export.
                            decryptedFile.Delete();
                        }
                        catch (Exception ex)
                        {
                            Logging.Logger.Warn("Unable to delete unencrypted deployment file.", ex);
                        }
                }
            }
        }

        /// <summary>
        /// Returns (null, false) for any file whose name does not match, (decrypted file, false)
        /// when it was decrypted, and (null, true) when it must be skipped. The name match is case
        /// sensitive.
        /// </summary>
        private static (FileInfo? decryptedFile, bool handled) HandleEncryptedDeploymentFile(FileInfo file, string encryptedFileName,
            string decryptedFileName, IFileEncryptor? fileEncryptor)
        {
            FileInfo? decryptedFile = null;
            bool handled = false;
            if (file.Name == encryptedFileName)
            {
                if (fileEncryptor != null)
                {
                    //-- add temp file to system, it will be removed below after processing
                    string tempPath = Path.Combine(Path.GetDirectoryName(file.FullName)!, decryptedFileName);
                    fileEncryptor.DecryptFile(file.FullName, tempPath);
                    //-- use unencrypted file path for processing
                    decryptedFile = new FileInfo(tempPath);
                }
                else
                {
                    //-- an encrypted file detected, but no decryptor provided, skip this file
                    handled = true;
                }
            }

            return (decryptedFile, handled);
        }

        public void Close()
        {
            // Close only disposes the archive, which finishes the file; the instance stays usable
            // for another CreateDsFile.
            DisposeStream();
        }

        /// <summary>Finalizes an instance of the <see cref="ChannelExporter"/> class.</summary>
        ~ChannelExporter()
        {
            // The finalizer path leaves the archive alone, since it is a managed object.
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                if (disposing)
                    DisposeStream();
                _isDisposed = true;
            }
        }

        private void DisposeStream()
        {
            // The field is cleared before Dispose runs, so a throwing Dispose still leaves the
            // exporter no longer in use, and a second call does nothing.
            ZipArchive? a = _archive;
            _archive = null;

            a?.Dispose();
        }
    }
}
